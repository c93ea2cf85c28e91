/*
 * Translates the public TiltOrientation enum to the integer codes 0 to 3 and back, so Wall,
 * Ceiling and Desk each survive a round trip, for example Ceiling becomes 2 and 2 becomes Ceiling
 * again.
 */
using Telvonex.MediaEngine.Dewarp.Data;

namespace Telvonex.MediaEngine.Dewarp
{
    public static class Converters
    {
        /// <summary>
        /// These four codes are the only values the two methods exchange, so the switch cases below
        /// must stay in step with them.
        /// </summary>
        private const int InternalTiltOrientationUnknown = 0;
        private const int InternalTiltOrientationWall = 1;
        private const int InternalTiltOrientationCeiling = 2;
        private const int InternalTiltOrientationDesk = 3;

        public static int ToInternalTiltOrientation(TiltOrientation tiltOrientation)
        {
            switch (tiltOrientation)
            {
                case TiltOrientation.Wall:
                    return InternalTiltOrientationWall;

                case TiltOrientation.Ceiling:
                    return InternalTiltOrientationCeiling;

                case TiltOrientation.Desk:
                    return InternalTiltOrientationDesk;

                // Any enum value without its own case, including Unknown, becomes code 0.
                default:
                    return InternalTiltOrientationUnknown;
            }
        }

        public static TiltOrientation FromInternalTiltOrientation(int internalTiltOrientation)
        {
            switch (internalTiltOrientation)
            {
                case InternalTiltOrientationWall:
                    return TiltOrientation.Wall;

                case InternalTiltOrientationCeiling:
                    return TiltOrientation.Ceiling;

                case InternalTiltOrientationDesk:
                    return TiltOrientation.Desk;

                // Codes outside 1 to 3, such as 0 or 7, map back to Unknown instead of failing.
                default:
                    return TiltOrientation.Unknown;
            }
        }
    }
}
