/*
 * Captures the digital zoom state and the destination and source rectangles from a
 * DirectShowBridge once, at construction; the values are never refreshed, so later changes in the
 * bridge are not reflected here.
 */
using Telvonex.Core.Contracts;
using Telvonex.MediaEngine.Streaming.Data;
using MediaEngine_Intermediate_DirectShow;
using System.Windows;

namespace Telvonex.MediaEngine.Streaming.Private
{
    internal class MediaStreamDataCache
    {
        public MediaStreamDataCache(DirectShowBridge directShowBridge)
        {
            Parameter.RequiresNotNull(directShowBridge);

            this.PtzState = new PtzState(directShowBridge.GetDigitalZoomState());
            this.DestinationRectangle = directShowBridge.GetDestinationRectangle();
            this.SourceRectangle = directShowBridge.GetSourceRectangle();
        }

        public PtzState PtzState { get; }

        public Rect DestinationRectangle { get; }

        public Rect SourceRectangle { get; }
    }
}
