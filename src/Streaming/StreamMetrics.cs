/*
 * Immutable snapshot of a stream's playback and decoding statistics: frame rates, dropped and
 * missing frame counts, render margins, jitter and timestamp figures, bitrate, encodings, startup
 * timings and the decoding device. Each value is supplied once through the constructor and exposed
 * as a read-only property. The class does no computation or validation, so units, ranges and null
 * strings are whatever the producer passes.
 */
namespace Telvonex.MediaEngine.Streaming
{
    public class StreamMetrics
    {
        /// <summary>
        /// Nineteen positional arguments, many sharing a type, so swapped arguments still compile;
        /// named arguments guard against that. jitterBufferDuration is sixth here, matching the
        /// property order, even though it is assigned last.
        /// </summary>
        public StreamMetrics(double renderFrameRate, double receivedFrameRate, double targetFrameRate, int numberOfDroppedFrames, bool isHardwareDecodingActive, int jitterBufferDuration, int numberOfMissingFrames, int renderMargin, int renderMarginMin, string videoEncoding, string audioEncoding, double timestampAdjustment, double timestampAdjustmentSpan, double videoBitrate, double captureJitter, double graphTime, double timeToHttpConnection, double timeToFirstNonPreroll, string decodingDeviceDescription)
        {
            this.RenderFrameRate = renderFrameRate;
            this.ReceivedFrameRate = receivedFrameRate;
            this.TargetFrameRate = targetFrameRate;
            this.NumberOfDroppedFrames = numberOfDroppedFrames;
            this.IsHardwareDecodingActive = isHardwareDecodingActive;
            this.NumberOfMissingFrames = numberOfMissingFrames;
            this.RenderMargin = renderMargin;
            this.RenderMarginMin = renderMarginMin;
            this.VideoEncoding = videoEncoding;
            this.AudioEncoding = audioEncoding;
            this.TimestampAdjustment = timestampAdjustment;
            this.TimestampAdjustmentSpan = timestampAdjustmentSpan;
            this.VideoBitrate = videoBitrate;
            this.CaptureJitter = captureJitter;
            this.GraphTime = graphTime;
            this.TimeToHttpConnection = timeToHttpConnection;
            this.TimeToFirstNonPreroll = timeToFirstNonPreroll;
            this.DecodingDeviceDescription = decodingDeviceDescription;
            // Out of parameter order, but each parameter is still assigned exactly once.
            this.JitterBufferDuration = jitterBufferDuration;
        }

        public double RenderFrameRate { get; }

        public double ReceivedFrameRate { get; }

        public double TargetFrameRate { get; }

        public int NumberOfDroppedFrames { get; }

        public bool IsHardwareDecodingActive { get; }

        /// <summary>
        /// An int, unlike the double-typed timing figures below.
        /// </summary>
        public int JitterBufferDuration { get; }

        public int NumberOfMissingFrames { get; }

        public int RenderMargin { get; }

        public int RenderMarginMin { get; }

        public string VideoEncoding { get; }

        public string AudioEncoding { get; }

        public double TimestampAdjustment { get; }

        public double TimestampAdjustmentSpan { get; }

        public double VideoBitrate { get; }

        public double CaptureJitter { get; }

        public double GraphTime { get; }

        public double TimeToHttpConnection { get; }

        public double TimeToFirstNonPreroll { get; }

        /// <summary>
        /// Stored as given; may be null or empty.
        /// </summary>
        public string DecodingDeviceDescription { get; }
    }
}
