/*
 * Holds the display adapter that decodes a stream; StreamConfiguration builds it from its own
 * checked, non-null adapter argument.
 */
using Telvonex.MediaEngine.Services.DisplayAdapter;

namespace Telvonex.MediaEngine.Streaming
{
    public class DecoderConfiguration
    {
        public DecoderConfiguration(DisplayAdapterInformation decoderDeviceInformation)
        {
            this.DecoderDeviceInformation = decoderDeviceInformation;
        }

        public DisplayAdapterInformation DecoderDeviceInformation { get; }
    }
}
