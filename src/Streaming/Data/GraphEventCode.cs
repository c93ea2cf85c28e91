namespace Telvonex.MediaEngine.Streaming.Data
{
    /// <summary>
    /// Graph event codes: DirectShow's EC_ values, and the media engine's own from EC_USER (0x8000)
    /// on.
    /// </summary>
    public enum GraphEventCode
    {
        Complete = 0x01,
        UserAbort = 0x02,
        ErrorAbort = 0x03,
        StreamErrorStopped = 0x06,
        StreamErrorStillPlaying = 0x07,
        ErrorStillPlaying = 0x08,
        QualityChange = 0x0B,
        BufferingData = 0x11,
        StepComplete = 0x24,
        StateChange = 0x32,
        VideoMixingRendererReconnectionFailed = 0x55,
        SoundDeviceOutError = 0x201,
        CameraStationNoConnection = 0x8000,
        DeviceReinitializationFailed = 0x8001,
        EventHandlingFailed = 0x8002
    }
}
