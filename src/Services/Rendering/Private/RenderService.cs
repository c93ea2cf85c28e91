using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Telvonex.Core;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaEngine.Streaming;
using Telvonex.MediaEngine.Utility;
using MediaEngine_Intermediate_WindowHandling;

namespace Telvonex.MediaEngine.Services.Rendering.Private
{
    /// <summary>
    /// Owns every surface it creates. Each is kept by id until RemoveRenderSurface or Dispose
    /// disposes it. Single adds, lookups and removals on the concurrent dictionary are atomic, but
    /// a lookup followed by a remove is not.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1821:RemoveEmptyFinalizers")]
    internal class RenderService : IRenderService
    {
        //Native Window that all native windows are childs to. Legacy code from the gfx device wrapper
        private readonly RenderSurfaceInterface renderSurfaceInterface;
        //List that keep track of created render surfaces
        private readonly IDictionary<RenderSurfaceId, RenderSurface> renderSurfaceCollection;

        //The render window background color
        private readonly SolidColorBrush renderWindowBackgroundColor;
        private bool disposed;

        public RenderService(RenderWindowId renderWindow, SolidColorBrush renderWindowBackgroundColor)
        {
            Parameter.RequiresNotNull(renderWindowBackgroundColor);

            // renderWindow carries the native parent window handle as an int. A null id throws at
            // the cast below.
            this.renderWindowBackgroundColor = renderWindowBackgroundColor;

            //Creates an API interface over unmanaged code to create a window to create child windows with
            this.renderSurfaceInterface = new RenderSurfaceInterface((IntPtr)(int)renderWindow, renderWindowBackgroundColor);
            this.renderSurfaceCollection = new ConcurrentDictionary<RenderSurfaceId, RenderSurface>();
        }

        ~RenderService()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Repeated calls do nothing. Surfaces are disposed before the parent window interface,
            // so child windows go before their parent. The loop runs over a snapshot, which lets
            // entries be removed inside it.
            if (!disposed)
            {
                foreach (var item in this.renderSurfaceCollection.ToList())
                {
                    item.Value.Dispose();
                    this.renderSurfaceCollection.Remove(item);
                }

                this.renderSurfaceInterface.Dispose();
            }

            disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates a render surface with a given geometry and returns an id for the surface
        /// </summary>
        public RenderSurfaceId CreateRenderSurface(Point position, Size size)
        {
            var renderSurface = new RenderSurface(this.CreateChildWindow(position, size));
            var renderSurfaceId = renderSurface.ID;

            // The id comes from the new RenderSurface. IDictionary.Add throws ArgumentException if
            // that id is already present.
            this.renderSurfaceCollection.Add(renderSurfaceId, renderSurface);
            return renderSurfaceId;
        }

        /// <summary>
        /// Changes the size of the native window if it exists
        /// </summary>
        public void SetRenderSurfaceGeometry(RenderSurfaceId id, Point newPosition, Size newSize)
        {
            Parameter.RequiresNotNull(id);

            RenderSurface controlledSurface;
            // An unknown id is ignored without logging.
            if (!this.renderSurfaceCollection.TryGetValue(id, out controlledSurface))
                return;

            //Move and resize native window
            RenderSurfaceInterface.SetClientRectangle(controlledSurface.WindowHandle, newPosition, newSize);

            //Notify renderer
            controlledSurface.StreamRuntimeControl.UpdateRenderSurfaceGeometry();
        }

        /// <summary>
        /// Opens a media stream for a given surface
        /// </summary>
        public async Task<IStreamController> OpenStreamAsync(RenderSurfaceId id, StreamConfiguration configuration, CancellationToken ct)
        {
            Parameter.RequiresNotNull(id);
            Parameter.RequiresNotNull(configuration);

            // A null ClearColor defaults to the render window background. This writes into the
            // caller's configuration object.
            if (configuration.RendererConfiguration.ClearColor == null)
            {
                configuration.RendererConfiguration.ClearColor = this.renderWindowBackgroundColor;
            }

            RenderSurface renderSurface;
            // An unknown id logs an error and returns null instead of throwing, so callers must
            // check for null.
            if (!this.renderSurfaceCollection.TryGetValue(id, out renderSurface))
            {
                Log.Error(Txt.Invariant($"Failed to open stream. ",
                    $"{nameof(this.renderSurfaceCollection)} did not contain the provided key"));
                return null;
            }

            try
            {
                // Cancellation is checked before and after the open, and the token is also passed
                // to BeginOpen.
                ct.ThrowIfCancellationRequested();
                // The FromAsync state argument is unused; the lambda passes ct as BeginOpen's
                // third argument. ConfigureAwait(true) resumes on the captured context, so the
                // StreamController is built there.
                var streamRuntimeControl = await Task.Factory.FromAsync(
                        (configArgs, callback, obj) => renderSurface.BeginOpen(configArgs, callback, ct),
                        renderSurface.EndOpen,
                        configuration, null)
                    .ConfigureAwait(true);
                ct.ThrowIfCancellationRequested();

                return new StreamController(streamRuntimeControl, id, configuration);
            }
            catch (AggregateException e)
            {
                Log.Warn("Aggregate exception occured when opening stream.");
                // Only the first MediaStreamException among the flattened inner exceptions is
                // surfaced. Without one, the original AggregateException is rethrown unchanged.
                var exception = e.Flatten().InnerExceptions.FirstOrDefault(ex => ex is MediaStreamException);

                // If we did not find any MediaStreamException, throw the original exception.
                if (exception == null)
                {
                    throw;
                }

                // Re-throw the MediaStreamException.
                exception.Rethrow();
                return null;
            }
        }

        /// <summary>
        /// Removes a render surface from the collection
        /// </summary>
        public void RemoveRenderSurface(RenderSurfaceId id)
        {
            Parameter.RequiresNotNull(id);

            RenderSurface renderSurface;
            if (!this.renderSurfaceCollection.TryGetValue(id, out renderSurface))
                return;

            // The entry is removed before disposal, so a lookup no longer finds a surface that is
            // being disposed.
            this.renderSurfaceCollection.Remove(id);
            renderSurface.Dispose();
        }

        /// <summary>
        /// Returns the visiblity state of the given surface but will only return true if the window
        /// is visible AND that the _graph is running. This will prevent a state where a surface is
        /// visible but with an undefined backgound. Will also return false if the ID is not found.
        /// </summary>
        public bool IsSurfaceVisible(RenderSurfaceId id)
        {
            Parameter.RequiresNotNull(id);

            RenderSurface renderSurface;
            // Returns false for an unknown id.
            return this.renderSurfaceCollection.TryGetValue(id, out renderSurface) && renderSurface.IsVisible;
        }

        /// <summary>
        /// Sets visible and hidden states on the given render surface
        /// </summary>
        public void SetSurfaceVisibility(RenderSurfaceId id, bool value)
        {
            Parameter.RequiresNotNull(id);

            RenderSurface renderSurface;
            if (!this.renderSurfaceCollection.TryGetValue(id, out renderSurface))
                return;

            // No-op when the surface is already in the requested state.
            if (renderSurface.IsVisible == value)
                return;

            if (value)
            {
                RenderSurfaceInterface.ShowWindow(renderSurface.WindowHandle);

                // When the graph is paused, the current frame is repainted so the newly shown
                // window is not left without video.
                if (renderSurface.StreamRuntimeControl.GraphState == Streaming.Data.FilterGraphState.Paused)
                    renderSurface.StreamRuntimeControl.RepaintVideo();
            }
            else
            {
                RenderSurfaceInterface.HideWindow(renderSurface.WindowHandle);
            }
        }

        /// <summary>
        /// Creates a native child window with the given geometry
        /// </summary>
        private IntPtr CreateChildWindow(Point position, Size size)
        {
            // Coordinates are truncated to whole pixels, and a fractional X or Y widens the window
            // by one pixel to cover the lost fraction. Example: position (10.5, 20.0) and size
            // (100, 50) give x=10, y=20, width 101 and height 50. Fractions in the size itself are
            // dropped.
            var x = (int)position.X;
            var y = (int)position.Y;
            var width = (int)size.Width;
            var height = (int)size.Height;
            var fractionX = position.X - x;
            var fractionY = position.Y - y;

            if (fractionX > 0)
            {
                width++;
            }

            if (fractionY > 0)
            {
                height++;
            }

            return this.renderSurfaceInterface.CreateChildWindow(x, y, width, height);
        }
    }
}
