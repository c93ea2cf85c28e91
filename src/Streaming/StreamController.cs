/*
 * Adapts a stream runtime control to IStreamController: most members forward straight to it, while
 * the class adds the surface ID and configuration it was built with and turns the control's graph
 * callbacks into .NET events. The constructor wires a GraphEventPropagator with one delegate per
 * event kind and installs it as the control's GraphEventCallback, so each native notification
 * reaches an On handler that raises the matching event. Pan, tilt and zoom state goes through the
 * dewarp controller when the stream has one, otherwise through the control itself.
 */
using Telvonex.Core.Contracts;
using Telvonex.MediaEngine.Dewarp;
using Telvonex.MediaEngine.Redaction;
using Telvonex.MediaEngine.Services.Rendering;
using Telvonex.MediaEngine.Streaming.Data;
using Telvonex.MediaEngine.Streaming.Events;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Telvonex.MediaEngine.Streaming
{
    internal class StreamController : IStreamController
    {
        private readonly IStreamRuntimeControl streamRuntimeControl;
        private readonly IPtzStateHandler ptzStateHandler;

        public StreamController(IStreamRuntimeControl streamRuntimeControl, RenderSurfaceId id, StreamConfiguration configuration)
        {
            Parameter.RequiresNotNull(streamRuntimeControl);
            Parameter.RequiresNotNull(id);
            Parameter.RequiresNotNull(configuration);

            this.SurfaceId = id;
            this.streamRuntimeControl = streamRuntimeControl;
            // DewarpController reads streamRuntimeControl, so this must follow the assignment
            // above. The choice is made once; without a dewarp control the explicit cast throws
            // InvalidCastException if the control does not implement IPtzStateHandler.
            this.ptzStateHandler = this.DewarpController != null ? this.DewarpController : (IPtzStateHandler)streamRuntimeControl;
            this.Configuration = configuration;
            // Goes through the PlaybackRate setter, so the initial rate is applied to the runtime
            // control itself.
            this.PlaybackRate = configuration.InitialPlaybackRate;

            // The lambdas look up the event fields only when a notification arrives, so
            // subscribers added after construction still receive events.
            var eventPropagator = new GraphEventPropagator(
                isBuffering => this.OnBufferingChanged(isBuffering),
                (eventCode, errorCode) => this.OnGraphError(eventCode, errorCode),
                () => this.OnMediaEnded(),
                () => this.OnQualityChanged(),
                () => this.OnSourceFilterReconnectionFailed(),
                () => this.OnDeviceReinitializationFailed(),
                graphState => this.OnGraphStateChanged(graphState),
                isCanceled => this.OnFrameStepCompleted(isCanceled));

            // Installed last, after every field the handlers read has been set.
            streamRuntimeControl.GraphEventCallback = eventPropagator.GraphEvent;
        }

        public event EventHandler<BufferingChangedEventArgs> BufferingChanged;

        public event EventHandler<FrameStepCompletedEventArgs> FrameStepCompleted;

        public event EventHandler<GraphErrorEventArgs> GraphError;

        public event EventHandler<MediaEndedEventArgs> MediaEnded;

        public event EventHandler<EventArgs> QualityChanged;

        public event EventHandler<EventArgs> SourceFilterReconnectionFailed;

        public event EventHandler<EventArgs> DeviceReinitializationFailed;

        public event EventHandler<GraphStateChangedEventArgs> StateChanged;

        public StreamConfiguration Configuration { get; }

        public StreamMetrics Metrics
        {
            get
            {
                return streamRuntimeControl.Metrics;
            }
        }

        public IDewarpController DewarpController { get { return streamRuntimeControl.DewarpRuntimeControl; } }

        public IRedactionController RedactionController { get { return streamRuntimeControl.RedactionRuntimeControl; } }

        public bool HasAudio { get { return streamRuntimeControl.HasAudio; } }

        public bool HasVideo { get { return streamRuntimeControl.HasVideo; } }

        public bool IsMuted
        {
            get
            {
                return streamRuntimeControl.IsMuted;
            }

            set
            {
                streamRuntimeControl.IsMuted = value;
            }
        }

        public Size DecodedVideoSize { get { return streamRuntimeControl.DecodedVideoSize; } }

        public Size RenderedVideoSize { get { return streamRuntimeControl.RenderedVideoSize; } }

        public Rect DestinationRectangle { get { return streamRuntimeControl.DestinationRectangle; } }

        public Rect SourceRectangle { get { return streamRuntimeControl.SourceRectangle; } }

        public FilterGraphState GraphState { get { return streamRuntimeControl.GraphState; } }

        public TimeSpan Position
        {
            get
            {
                return streamRuntimeControl.Position;
            }

            set
            {
                streamRuntimeControl.Position = value;
            }
        }

        public DateTime? CurrentUtcPositionFromRenderer
        {
            get
            {
                return streamRuntimeControl.CurrentUtcPositionFromRenderer;
            }
        }

        public DateTime UtcPosition
        {
            get
            {
                // Valid only for streams configured with an initial UTC position; otherwise
                // Parameter.Requires rejects both reads and writes.
                Parameter.Requires(this.Configuration.InitialUtcPosition != null);
                return this.streamRuntimeControl.UtcPosition;
            }

            set
            {
                Parameter.Requires(this.Configuration.InitialUtcPosition != null);
                this.streamRuntimeControl.UtcPosition = value;
            }
        }

        public double PlaybackRate
        {
            get
            {
                return streamRuntimeControl.PlaybackRate;
            }

            set
            {
                streamRuntimeControl.PlaybackRate = value;
            }
        }

        public FillMode FillMode
        {
            get
            {
                return streamRuntimeControl.FillMode;
            }

            set
            {
                streamRuntimeControl.FillMode = value;
            }
        }

        public RenderSurfaceId SurfaceId { get; }

        public Size SurfaceSize { get { return streamRuntimeControl.RenderSurfaceSize; } }

        public int Volume
        {
            get
            {
                return streamRuntimeControl.Volume;
            }

            set
            {
                streamRuntimeControl.Volume = value;
            }
        }

        public double ZoomLevel { get { return streamRuntimeControl.ZoomLevel; } }

        public string Source { get { return Configuration.SourceFilterConfiguration.Source; } }

        public PtzState PtzState
        {
            get
            {
                // Routed to whichever handler the constructor picked, the dewarp controller or the
                // runtime control.
                return this.ptzStateHandler.PtzState;
            }

            set
            {
                this.ptzStateHandler.PtzState = value;
            }
        }

        public bool IsBuffering { get { return streamRuntimeControl.IsBuffering; } }

        public void Close()
        {
            streamRuntimeControl.Close();
        }

        public void ForcePause()
        {
            streamRuntimeControl.ForcePause();
        }

        public Point GetImageCoordinates(Point windowCoordinates)
        {
            return streamRuntimeControl.GetImageCoordinates(windowCoordinates);
        }

        public BitmapSource GetSnapshot()
        {
            return streamRuntimeControl.GetSnapshot();
        }

        public void Pause(bool synchronizePosition = false)
        {
            this.streamRuntimeControl.Pause(synchronizePosition);
        }

        public void Play()
        {
            this.streamRuntimeControl.Play();
        }

        public void RepaintVideo()
        {
            streamRuntimeControl.RepaintVideo();
        }

        public void SetCenterPoint(Point p)
        {
            streamRuntimeControl.SetCenterPoint(p);
        }

        public void Step(uint frames)
        {
            streamRuntimeControl.Step(frames);
        }

        public void Stop()
        {
            streamRuntimeControl.Stop();
        }

        public void Zoom(Point mousePosition, double zoomLevel)
        {
            // Differs from CenterZoom only in passing the given point and true, rather than a
            // default (0,0) point and false.
            streamRuntimeControl.Zoom(mousePosition, zoomLevel, true);
        }

        public void CenterZoom(double zoomLevel)
        {
            streamRuntimeControl.Zoom(new Point(), zoomLevel, false);
        }

        private void OnGraphStateChanged(FilterGraphState filterGraphState)
        {
            // Handlers run on the thread that calls the graph event callback; the null-conditional
            // Invoke reads the delegate once, so a concurrent unsubscribe cannot cause a null
            // reference.
            this.StateChanged?.Invoke(this, new GraphStateChangedEventArgs(this.SurfaceId, filterGraphState));
        }

        private void OnMediaEnded()
        {
            this.MediaEnded?.Invoke(this, new MediaEndedEventArgs(this.SurfaceId));
        }

        private void OnSourceFilterReconnectionFailed()
        {
            this.SourceFilterReconnectionFailed?.Invoke(this, EventArgs.Empty);
        }

        private void OnDeviceReinitializationFailed()
        {
            this.DeviceReinitializationFailed?.Invoke(this, EventArgs.Empty);
        }

        private void OnFrameStepCompleted(bool isCanceled)
        {
            this.FrameStepCompleted?.Invoke(this, new FrameStepCompletedEventArgs(this.SurfaceId, isCanceled));
        }

        private void OnBufferingChanged(bool isBuffering)
        {
            // Unlike the graph-state, media-end and frame-step events, these arguments carry no
            // surface ID, so subscribers identify the stream by the sender.
            this.BufferingChanged?.Invoke(this, new BufferingChangedEventArgs(isBuffering));
        }

        private void OnGraphError(GraphEventCode eventCode, int errorCode)
        {
            // Event code and raw error code pass through unchanged for subscribers to interpret.
            this.GraphError?.Invoke(this, new GraphErrorEventArgs(eventCode, errorCode));
        }

        private void OnQualityChanged()
        {
            this.QualityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
