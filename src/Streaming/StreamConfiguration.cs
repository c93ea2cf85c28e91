using System;
using Telvonex.Core.Contracts;
using Telvonex.MediaEngine.Services.DisplayAdapter;

namespace Telvonex.MediaEngine.Streaming
{
    /// <summary>
    /// What a stream is opened with: its source, the adapter that decodes it, how it is rendered and
    /// transformed, and where playback starts.
    /// </summary>
    public class StreamConfiguration
    {
        public StreamConfiguration(string source, DisplayAdapterInformation decoderDeviceInformation)
        {
            Parameter.RequiresNotNull(source, nameof(source));
            Parameter.RequiresNotNull(decoderDeviceInformation, nameof(decoderDeviceInformation));

            this.SourceFilterConfiguration = new SourceFilterConfiguration(source);
            this.DecoderConfiguration = new DecoderConfiguration(decoderDeviceInformation);
        }

        public SourceFilterConfiguration SourceFilterConfiguration { get; }

        public DecoderConfiguration DecoderConfiguration { get; }

        public RendererConfiguration RendererConfiguration { get; } = new RendererConfiguration();

        public VideoTransformConfiguration VideoTransformConfiguration { get; set; } = VideoTransformConfiguration.NoVideoTransform;

        /// <summary>
        /// With the new recording API positions are absolute UTC times.
        /// </summary>
        public bool IsUsingNewRecordingApi { get; set; }

        public string CameraName { get; set; }

        public TimeSpan InitialPosition { get; set; }

        public DateTime? InitialUtcPosition { get; set; }

        public double InitialPlaybackRate { get; set; } = 1.0;
    }
}
