using Telvonex.MediaEngine.Services.Rendering;

namespace Telvonex.MediaEngine.Streaming.Events
{
    /// <summary>
    /// Gets raised when a play back surface has reached the end of media content
    /// </summary>
    public class MediaEndedEventArgs : RenderSurfaceIdEventArgs
    {
        /// <summary>
        /// Carries only the surface id; end of media has no other data.
        /// </summary>
        public MediaEndedEventArgs(RenderSurfaceId id) : base(id)
        {
        }
    }
}
