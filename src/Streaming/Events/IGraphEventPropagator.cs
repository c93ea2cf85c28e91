namespace Telvonex.MediaEngine.Streaming.Events
{
    /// <summary>
    /// Receives the graph's native events.
    /// </summary>
    internal interface IGraphEventPropagator
    {
        void GraphEvent(int eventCode, int param1, int param2);
    }
}
