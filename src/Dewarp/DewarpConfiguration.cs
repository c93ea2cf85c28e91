using Telvonex.MediaEngine.Dewarp.Data;

namespace Telvonex.MediaEngine.Dewarp
{
    /// <summary>
    /// Asks for a stream to be dewarped; NoDewarp, compared by reference, asks for none.
    /// </summary>
    public class DewarpConfiguration
    {
        public static readonly DewarpConfiguration NoDewarp = new DewarpConfiguration(TiltOrientation.Unknown);

        public DewarpConfiguration(TiltOrientation tiltOrientation)
        {
            this.TiltOrientation = tiltOrientation;
        }

        public TiltOrientation TiltOrientation { get; }
    }
}
