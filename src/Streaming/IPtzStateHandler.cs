using Telvonex.MediaEngine.Streaming.Data;

namespace Telvonex.MediaEngine.Streaming
{
    /// <summary>
    /// Reads and sets the PTZ state of a stream, digital or dewarped.
    /// </summary>
    public interface IPtzStateHandler
    {
        PtzState PtzState { get; set; }
    }
}
