namespace Telvonex.MediaEngine.Streaming.Data
{
    /// <summary>
    /// How the video fills its render surface.
    /// </summary>
    public enum FillMode
    {
        Fit,
        Stretch,
        Fill
    }
}
