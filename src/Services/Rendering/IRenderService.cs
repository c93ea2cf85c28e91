/*
 * Defines surface-based rendering. A caller creates a surface in render window coordinates, gets
 * back its RenderSurfaceId, and passes that id to every other member, including OpenStreamAsync,
 * which yields the controller of the stream played on that surface.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Telvonex.MediaEngine.Streaming;

namespace Telvonex.MediaEngine.Services.Rendering
{
    /// <summary>
    /// Creates render surfaces in a render window and opens streams on them.
    /// </summary>
    public interface IRenderService : IDisposable
    {
        RenderSurfaceId CreateRenderSurface(Point position, Size size);

        void SetRenderSurfaceGeometry(RenderSurfaceId id, Point newPosition, Size newSize);

        Task<IStreamController> OpenStreamAsync(RenderSurfaceId id, StreamConfiguration configuration, CancellationToken ct);

        void RemoveRenderSurface(RenderSurfaceId id);

        bool IsSurfaceVisible(RenderSurfaceId id);

        void SetSurfaceVisibility(RenderSurfaceId id, bool value);
    }
}
