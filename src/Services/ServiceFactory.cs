/*
 * Constructs the concrete services behind the public interfaces, so callers never name the private
 * types. The render window service needs an owner window. The render service takes a
 * RenderWindowId, so a render window service has to exist before the render service that draws
 * into it.
 */
using System.Windows;
using System.Windows.Media;
using Telvonex.MediaEngine.Services.DisplayAdapter;
using Telvonex.MediaEngine.Services.DisplayAdapter.Private;
using Telvonex.MediaEngine.Services.Rendering;
using Telvonex.MediaEngine.Services.Rendering.Private;

namespace Telvonex.MediaEngine.Services
{
    /// <summary>
    /// The library's start: creates its services.
    /// </summary>
    public static class ServiceFactory
    {
        public static IDisplayAdapterService CreateDisplayAdapterService()
        {
            return new DisplayAdapterService();
        }

        public static IRenderWindowService CreateRenderWindowService(Point position, Size size, Window ownerWindow, SolidColorBrush background)
        {
            return new RenderWindowService(position, size, ownerWindow, background);
        }

        public static IRenderService CreateRenderService(RenderWindowId renderWindow, SolidColorBrush renderWindowBackgroundColor)
        {
            return new RenderService(renderWindow, renderWindowBackgroundColor);
        }
    }
}
