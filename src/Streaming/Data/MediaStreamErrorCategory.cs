namespace Telvonex.MediaEngine.Streaming.Data
{
    /// <summary>
    /// What kind of failure a MediaStreamException reports; the values match the native layer's.
    /// </summary>
    public enum MediaStreamErrorCategory
    {
        Undefined = 0,
        InvalidSource = 1,
        RenderSurface = 2
    }
}
