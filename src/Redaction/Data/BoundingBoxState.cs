/*
 * Plain data for one bounding box of a RedactionState; KeyFrameStates starts as an empty list, not
 * null.
 */
using System.Collections.Generic;

namespace Telvonex.MediaEngine.Redaction.Data
{
    public class BoundingBoxState
    {
        public int Id { get; set; }

        public MaskingEffect MaskingEffect { get; set; }

        public bool HasEndPoint { get; set; }

        public List<KeyFrameState> KeyFrameStates { get; set; } = new List<KeyFrameState>();
    }
}
