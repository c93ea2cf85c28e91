namespace Telvonex.MediaEngine.Redaction
{
    /// <summary>
    /// Asks for a stream to be redacted; NoRedaction, compared by reference, asks for none.
    /// </summary>
    public class RedactionConfiguration
    {
        public static readonly RedactionConfiguration NoRedaction = new RedactionConfiguration();
    }
}
