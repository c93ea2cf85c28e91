/*
 * Holds one pan, tilt and zoom view of a dewarped stream; only the constructor sets the values,
 * because the properties have no setters.
 */
using Telvonex.MediaEngine.Utility;

namespace Telvonex.MediaEngine.Dewarp.Data
{
    /// <summary>
    /// The view of a dewarped stream: pan, tilt and zoom.
    /// </summary>
    public class DewarpPtzState
    {
        /// <summary>
        /// No range check is made, so any double, NaN included, is kept as given.
        /// </summary>
        public DewarpPtzState(double pan, double tilt, double zoom)
        {
            this.Pan = pan;
            this.Tilt = tilt;
            this.Zoom = zoom;
        }

        public double Pan { get; }

        public double Tilt { get; }

        public double Zoom { get; }

        public override string ToString()
        {
            return Txt.Invariant($"Dewarp PTZ: pan {this.Pan}, tilt {this.Tilt}, zoom {this.Zoom}");
        }
    }
}
