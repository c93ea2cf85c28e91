namespace Telvonex.MediaEngine.Streaming.Data
{
    /// <summary>
    /// The state of a stream's graph. The first three are the values a StateChange event carries in
    /// param1.
    /// </summary>
    public enum FilterGraphState
    {
        Stopped = 0,
        Paused = 1,
        Running = 2,
        Closed,
        Opening
    }
}
