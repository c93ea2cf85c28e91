using System;

namespace Telvonex.MediaEngine.Redaction.Data
{
    /// <summary>
    /// Where a bounding box stands at one moment.
    /// </summary>
    public class KeyFrameState
    {
        public DateTime TimeStamp { get; set; }

        public double PositionX { get; set; }

        public double PositionY { get; set; }

        public double SizeX { get; set; }

        public double SizeY { get; set; }
    }
}
