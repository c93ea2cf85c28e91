/*
 * Defines the internal stream members that sit under IStreamController, most of them named alike.
 * It declares no events. Graph events come through the settable GraphEventCallback instead, a
 * native GraphEventDelegate carrying an event code and two integers, which GraphEventCode and, for
 * StateChange, FilterGraphState in param1 describe. The dewarp and redaction controllers appear
 * here as DewarpRuntimeControl and RedactionRuntimeControl.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using MediaEngine_Intermediate_DirectShow;
using Telvonex.MediaEngine.Dewarp;
using Telvonex.MediaEngine.Redaction;
using Telvonex.MediaEngine.Streaming.Data;

namespace Telvonex.MediaEngine.Streaming
{
    /// <summary>
    /// The stream behind a render surface, as StreamController and RenderService drive it.
    /// </summary>
    internal interface IStreamRuntimeControl
    {
        GraphEventDelegate GraphEventCallback { get; set; }

        StreamMetrics Metrics { get; }

        IDewarpController DewarpRuntimeControl { get; }

        IRedactionController RedactionRuntimeControl { get; }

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

        DateTime UtcPosition { get; set; }

        double PlaybackRate { get; set; }

        FillMode FillMode { get; set; }

        Size RenderSurfaceSize { get; }

        int Volume { get; set; }

        double ZoomLevel { get; }

        bool IsBuffering { get; }

        void Close();

        void ForcePause();

        Point GetImageCoordinates(Point windowPoint);

        BitmapSource GetSnapshot();

        /// <summary>
        /// No default for synchronizePosition here, unlike the public Pause.
        /// </summary>
        void Pause(bool synchronizePosition);

        void Play();

        void RepaintVideo();

        void SetCenterPoint(Point point);

        void Step(uint frames);

        void Stop();

        /// <summary>
        /// Carries a zoomTowardsMouseCursor flag that the public Zoom lacks.
        /// </summary>
        void Zoom(Point p, double level, bool zoomTowardsMouseCursor);

        /// <summary>
        /// Has no counterpart in IStreamController.
        /// </summary>
        void UpdateRenderSurfaceGeometry();
    }
}
