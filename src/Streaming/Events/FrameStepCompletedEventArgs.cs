using Telvonex.MediaEngine.Services.Rendering;

namespace Telvonex.MediaEngine.Streaming.Events
{
    /// <summary>
    /// Raised when a step forward operation from the play back surface is completed
    /// </summary>
    public class FrameStepCompletedEventArgs : RenderSurfaceIdEventArgs
    {
        /// <summary>
        /// IsCanceled is true when the step was cancelled, and false when it ran to completion.
        /// </summary>
        public FrameStepCompletedEventArgs(RenderSurfaceId id, bool canceled) : base(id)
        {
            this.IsCanceled = canceled;
        }

        public bool IsCanceled { get; }
    }
}
