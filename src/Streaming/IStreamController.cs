/*
 * Defines the public control of one stream opened by IRenderService.OpenStreamAsync: playback,
 * position, view, audio, snapshots and metrics, plus events for what the graph reports. Most
 * members match IStreamRuntimeControl by name. This interface adds Configuration, SurfaceId,
 * Source, PtzState, CenterZoom and the events, and its Zoom has no flag for zooming towards the
 * cursor.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Telvonex.MediaEngine.Dewarp;
using Telvonex.MediaEngine.Redaction;
using Telvonex.MediaEngine.Services.Rendering;
using Telvonex.MediaEngine.Streaming.Data;
using Telvonex.MediaEngine.Streaming.Events;

namespace Telvonex.MediaEngine.Streaming
{
    /// <summary>
    /// Controls one open stream and raises its graph events.
    /// </summary>
    public interface IStreamController
    {
        event EventHandler<BufferingChangedEventArgs> BufferingChanged;

        event EventHandler<FrameStepCompletedEventArgs> FrameStepCompleted;

        event EventHandler<GraphErrorEventArgs> GraphError;

        event EventHandler<MediaEndedEventArgs> MediaEnded;

        event EventHandler<EventArgs> QualityChanged;

        event EventHandler<EventArgs> SourceFilterReconnectionFailed;

        event EventHandler<EventArgs> DeviceReinitializationFailed;

        event EventHandler<GraphStateChangedEventArgs> StateChanged;

        StreamConfiguration Configuration { get; }

        StreamMetrics Metrics { get; }

        IDewarpController DewarpController { get; }

        IRedactionController RedactionController { get; }

        bool HasAudio { get; }

        bool HasVideo { get; }

        bool IsMuted { get; set; }

        Size DecodedVideoSize { get; }

        Size RenderedVideoSize { get; }

        Rect DestinationRectangle { get; }

        Rect SourceRectangle { get; }

        FilterGraphState GraphState { get; }

        TimeSpan Position { get; set; }

        DateTime? CurrentUtcPositionFromRenderer { get; }

        /// <summary>
        /// Kept beside Position; StreamConfiguration's IsUsingNewRecordingApi is what marks
        /// positions as absolute UTC times.
        /// </summary>
        DateTime UtcPosition { get; set; }

        double PlaybackRate { get; set; }

        FillMode FillMode { get; set; }

        RenderSurfaceId SurfaceId { get; }

        Size SurfaceSize { get; }

        int Volume { get; set; }

        double ZoomLevel { get; }

        string Source { get; }

        PtzState PtzState { get; set; }

        bool IsBuffering { get; }

        void Close();

        void ForcePause();

        Point GetImageCoordinates(Point windowCoordinates);

        BitmapSource GetSnapshot();

        /// <summary>
        /// synchronizePosition defaults to false here; the runtime interface's Pause has no
        /// default.
        /// </summary>
        void Pause(bool synchronizePosition = false);

        void Play();

        void RepaintVideo();

        void SetCenterPoint(Point p);

        void Step(uint frames);

        void Stop();

        /// <summary>
        /// Zoom takes the mouse position, while CenterZoom below takes only a level.
        /// </summary>
        void Zoom(Point mousePosition, double zoomLevel);

        void CenterZoom(double zoomLevel);
    }
}
