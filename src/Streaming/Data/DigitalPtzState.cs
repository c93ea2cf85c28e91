using System.Windows;
using Telvonex.MediaEngine.Utility;

namespace Telvonex.MediaEngine.Streaming.Data
{
    /// <summary>
    /// Digital zoom of a stream: the zoom level and the centre of the part shown, relative to the
    /// frame (0 to 1 on each axis).
    /// </summary>
    public class DigitalPtzState
    {
        public static readonly DigitalPtzState DefaultState = new DigitalPtzState(1.0, new Point(0.5, 0.5));

        public DigitalPtzState(double zoomLevel, Point center)
        {
            this.ZoomLevel = zoomLevel;
            this.Center = center;
        }

        public double ZoomLevel { get; }

        public Point Center { get; }

        public override string ToString()
        {
            return Txt.Invariant($"Digital PTZ: zoom {this.ZoomLevel}, centre ({this.Center.X}, {this.Center.Y})");
        }
    }
}
