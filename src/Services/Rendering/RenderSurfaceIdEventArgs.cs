using System;

namespace Telvonex.MediaEngine.Services.Rendering
{
    /// <summary>
    /// Provides the render surface Id as event arguement
    /// </summary>
    public class RenderSurfaceIdEventArgs : EventArgs
    {
        /// <summary>
        /// Base for per-surface events, so handlers can tell which surface raised them.
        /// </summary>
        public RenderSurfaceIdEventArgs(RenderSurfaceId id)
        {
            this.RenderSurfaceId = id;
        }

        public RenderSurfaceId RenderSurfaceId { get; private set; }
    }
}
