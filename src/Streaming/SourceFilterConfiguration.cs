namespace Telvonex.MediaEngine.Streaming
{
    public class SourceFilterConfiguration
    {
        public SourceFilterConfiguration(string source)
        {
            this.Source = source;
        }

        /// <summary>
        /// The URI the stream is read from.
        /// </summary>
        public string Source { get; }
    }
}
