using System;

namespace Telvonex.MediaEngine.Streaming.Events
{
    /// <summary>
    /// This event is fired when the play back stream start/stop buffering
    /// </summary>
    public class BufferingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// IsBuffering is true when buffering starts and false once it stops.
        /// </summary>
        public BufferingChangedEventArgs(bool isBuffering)
        {
            IsBuffering = isBuffering;
        }

        public bool IsBuffering { get; }
    }
}
