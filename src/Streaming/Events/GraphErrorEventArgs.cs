using Telvonex.MediaEngine.Streaming.Data;

namespace Telvonex.MediaEngine.Streaming.Events
{
    /// <summary>
    /// Captures generic error messages of any type from the platform
    /// </summary>
    public class GraphErrorEventArgs : System.EventArgs
    {
        /// <summary>
        /// EventCode names the graph event that reported the failure. ErrorCode is 0 for events
        /// that carry no code, such as UserAbort.
        /// </summary>
        public GraphErrorEventArgs(GraphEventCode eventCode, int errorCode)
        {
            this.EventCode = eventCode;
            this.ErrorCode = errorCode;
        }

        public GraphEventCode EventCode { get; }

        /// <summary>
        /// Gets the HRESULT error code associated with this error
        /// </summary>
        public int ErrorCode { get; }
    }
}
