/*
 * Event data carrying a zoom factor that is fixed at construction and read-only to handlers.
 */
using System;

namespace Telvonex.MediaEngine.Dewarp
{
    public class DewarpZoomEventArgs : EventArgs
    {
        public DewarpZoomEventArgs(double zoomFactor)
        {
            ZoomFactor = zoomFactor;
        }

        public double ZoomFactor { get; private set; }
    }
}
