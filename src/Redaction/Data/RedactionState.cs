using System.Collections.Generic;

namespace Telvonex.MediaEngine.Redaction.Data
{
    /// <summary>
    /// The whole redaction of a stream, as the controller mirrors it.
    /// </summary>
    public class RedactionState
    {
        public MaskingEffect BackgroundMaskingEffect { get; set; }

        /// <summary>
        /// Set by every change; a reader clears it once it has read the state.
        /// </summary>
        public bool IsUpdatedSinceLastRead { get; set; }

        public List<BoundingBoxState> BoundingBoxStates { get; set; } = new List<BoundingBoxState>();
    }
}
