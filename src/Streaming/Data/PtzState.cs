/*
 * Holds either a digital PTZ state or a dewarp PTZ state. Each constructor sets only one of them
 * and leaves the other null.
 */
using Telvonex.MediaEngine.Dewarp.Data;

namespace Telvonex.MediaEngine.Streaming.Data
{
    /// <summary>
    /// Holds information for the current digital PTZ state and/or dewarp ptz state
    /// </summary>
    public class PtzState
    {
        public PtzState(DigitalPtzState digitalPtzState)
        {
            this.DigitalPtzState = digitalPtzState;
        }

        public PtzState(DewarpPtzState dewarpPtzState)
        {
            this.DewarpPtzState = dewarpPtzState;
        }

        public DigitalPtzState DigitalPtzState { get; private set; }
        public DewarpPtzState DewarpPtzState { get; private set; }

        public override string ToString()
        {
            // Returns the digital state's text first, then the dewarp state's, and the fallback
            // text when both are null.
            return this.DigitalPtzState?.ToString() ?? this.DewarpPtzState?.ToString() ?? "Invalid PTZ state";
        }
    }
}
