/*
 * Builds a WPF window and, once it has loaded, creates the media engine's services on it and plays
 * the stream named by the first argument; closing the window tears them down in the reverse order.
 * The four service variables start as null and are set only inside the Loaded handler. The Closing
 * handler therefore uses null-conditional calls, so it also copes with a window closed before
 * loading finished or with an open that failed part way.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telvonex.MediaEngine.Services;
using Telvonex.MediaEngine.Services.DisplayAdapter;
using Telvonex.MediaEngine.Services.Rendering;
using Telvonex.MediaEngine.Streaming;

namespace Player
{
    /// <summary>
    /// Plays the stream given as the first argument in a window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var content = new Grid();
            var window = new Window { Title = "Player", Width = 800, Height = 600, Content = content };
            IDisplayAdapterService displayAdapterService = null;
            IRenderWindowService renderWindowService = null;
            IRenderService renderService = null;
            IStreamController streamController = null;

            // Loaded comes once the window has its handle and its client area is laid out.
            window.Loaded += async (sender, e) =>
            {
                // The grid's laid-out size is the area that both the render window and the render
                // surface cover, each placed at the origin.
                var clientSize = new Size(content.ActualWidth, content.ActualHeight);
                displayAdapterService = ServiceFactory.CreateDisplayAdapterService();
                renderWindowService = ServiceFactory.CreateRenderWindowService(new Point(), clientSize, window, Brushes.Black);
                renderWindowService.Show();
                renderWindowService.ForceZOrder();
                renderService = ServiceFactory.CreateRenderService(renderWindowService.RenderWindowId, Brushes.Black);

                var surface = renderService.CreateRenderSurface(new Point(), clientSize);
                // The first adapter listed decodes the stream; LINQ's First throws if the service
                // lists none.
                var configuration = new StreamConfiguration(args[0], displayAdapterService.GetDisplayAdapterInformation().First());
                streamController = await renderService.OpenStreamAsync(surface, configuration, CancellationToken.None);
                streamController.Play();
            };

            window.Closing += (sender, e) =>
            {
                streamController?.Close();
                renderService?.Dispose();
                renderWindowService?.Dispose();
                displayAdapterService?.Dispose();
            };

            // Run blocks this STA thread until the window closes, pumping the messages that raise
            // Loaded and Closing.
            new Application().Run(window);
        }
    }
}
