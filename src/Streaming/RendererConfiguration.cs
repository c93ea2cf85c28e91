using System.Windows.Media;

namespace Telvonex.MediaEngine.Streaming
{
    public class RendererConfiguration
    {
        /// <summary>
        /// The colour around the video; null takes the render window's background.
        /// </summary>
        public SolidColorBrush ClearColor { get; set; }
    }
}
