using System;
using Telvonex.MediaEngine.Streaming;

namespace Telvonex.MediaEngine.Dewarp
{
    /// <summary>
    /// Steers the view of a dewarped stream.
    /// </summary>
    public interface IDewarpController : IPtzStateHandler
    {
        /// <summary>
        /// Raised when a PtzState set on the controller changes the dewarp zoom.
        /// </summary>
        event EventHandler<DewarpZoomEventArgs> ZoomChanged;
    }
}
