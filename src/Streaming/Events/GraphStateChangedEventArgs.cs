using Telvonex.MediaEngine.Services.Rendering;
using Telvonex.MediaEngine.Streaming.Data;

namespace Telvonex.MediaEngine.Streaming.Events
{
    /// <summary>
    /// This event is fired when the graph transitions from one state to another
    /// </summary>
    public class GraphStateChangedEventArgs : RenderSurfaceIdEventArgs
    {
        /// <summary>
        /// Pairs the new graph state with the id of the surface whose graph changed.
        /// </summary>
        public GraphStateChangedEventArgs(RenderSurfaceId id, FilterGraphState state)
            : base(id)
        {
            State = state;
        }

        public FilterGraphState State { get; }
    }
}
