/*
 * Pairs a dewarp configuration with a redaction configuration, both required to be non-null;
 * StreamConfiguration starts with NoVideoTransform. A new instance built from equal-looking values
 * is a different object, so it does not match the static sentinel in a comparison by reference.
 */
using Telvonex.Core.Contracts;
using Telvonex.MediaEngine.Dewarp;
using Telvonex.MediaEngine.Redaction;

namespace Telvonex.MediaEngine.Streaming
{
    /// <summary>
    /// The dewarp and redaction a stream is opened with. MediaStream compares against the static
    /// instances by reference.
    /// </summary>
    public class VideoTransformConfiguration
    {
        /// <summary>
        /// Its parts are the NoDewarp and NoRedaction sentinels themselves, so by-reference checks
        /// on either part still match for this instance.
        /// </summary>
        public static readonly VideoTransformConfiguration NoVideoTransform = new VideoTransformConfiguration(DewarpConfiguration.NoDewarp, RedactionConfiguration.NoRedaction);

        public VideoTransformConfiguration(DewarpConfiguration dewarpConfiguration, RedactionConfiguration redactionConfiguration)
        {
            Parameter.RequiresNotNull(dewarpConfiguration, nameof(dewarpConfiguration));
            Parameter.RequiresNotNull(redactionConfiguration, nameof(redactionConfiguration));

            this.DewarpConfiguration = dewarpConfiguration;
            this.RedactionConfiguration = redactionConfiguration;
        }

        public DewarpConfiguration DewarpConfiguration { get; }

        public RedactionConfiguration RedactionConfiguration { get; }
    }
}
