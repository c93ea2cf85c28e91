/*
 * Wraps a DirectShowBridge video pipeline that renders into a native window handle, and offers
 * callers on any thread playback, positioning, volume, zoom, snapshot and metrics controls. Most
 * bridge calls run as work items on one AsyncDispatcher. Getters use DoWorkItem to obtain a value,
 * while setters and commands use EnqueueWorkItem and return without waiting. Opening and closing
 * run there as OpenInternal and CloseInternal; isClosing, guarded by isClosingLock, drops commands
 * issued during a close and holds an open issued during a close in postponedOpenOperation until
 * teardown finishes. Volume and mute are kept in managed fields, so values set before a graph
 * exists are applied when it opens.
 */
namespace Telvonex.MediaEngine.Streaming.Private
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.MediaEngine.Dewarp;
    using Telvonex.MediaEngine.Redaction;
    using Telvonex.MediaEngine.Streaming.Data;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using MediaEngine_Intermediate_DirectShow;
    using MediaEngine_Intermediate_Utility;
    using MediaEngine_Intermediate_WindowHandling;
    using Utility;

    internal class MediaStream : IStreamRuntimeControl, IDisposable, IPtzStateHandler
    {
        /// <summary>
        /// The DirectShow volume for silence, used directly while muted;
        /// ConvertToDirectShowVolume(0) yields the same value.
        /// </summary>
        private const int MinVolume = -10000;

        private readonly IntPtr renderSurfaceHandle;
        private readonly AsyncDispatcher directShowDispatcher;

        private DirectShowBridge directShowBridge;
        private DewarpController dewarpRuntimeControl;
        private RedactionController redactionRuntimeControl;
        private MediaStreamDataCache dataCache;
        private bool isMuted;
        private bool isClosing;
        private int currentVolume;
        /// <summary>
        /// Holds a requested position until the matching work item completes; while set, Position
        /// and UtcPosition report it instead of positionInTicks.
        /// </summary>
        private long? pendingPositionInTicks;
        private long positionInTicks;
        /// <summary>
        /// At most one open can wait here; a later BeginOpen during the same close replaces it, and
        /// Close clears it.
        /// </summary>
        private WorkItem postponedOpenOperation;

        /// <summary>
        /// Guards isClosing and postponedOpenOperation, and serializes bridge teardown in
        /// DeleteUnmanagedResources with the checks in BeginOpen, Close and WhenNotClosing.
        /// </summary>
        private readonly object isClosingLock = new object();

        /// <summary>
        /// Set only on the non-postponed path of BeginOpen; it is passed through unchanged as the
        /// last StreamMetrics argument.
        /// </summary>
        private string decodingDeviceDescription;

        public MediaStream(IntPtr renderSurfaceHandle)
        {
            this.renderSurfaceHandle = renderSurfaceHandle;
            // SynchronizePosition is handed to the dispatcher as its callback; the dispatcher
            // decides when to invoke it.
            this.directShowDispatcher = new AsyncDispatcher(this.SynchronizePosition);
        }

        public Rect DestinationRectangle
        {
            get
            {
                // After Close, the bridge is gone, so the snapshot taken into dataCache answers;
                // with neither, Rect.Empty is returned. OpenInternal clears dataCache, so a new
                // graph always answers from the live bridge.
                return this.directShowDispatcher.DoWorkItem<Rect>(() => (this.directShowBridge?.GetDestinationRectangle()) ?? (this.dataCache?.DestinationRectangle) ?? Rect.Empty);
            }
        }

        public Rect SourceRectangle
        {
            get
            {
                return this.directShowDispatcher.DoWorkItem<Rect>(() => (this.directShowBridge?.GetSourceRectangle()) ?? (this.dataCache?.SourceRectangle) ?? Rect.Empty);
            }
        }

        public IDewarpController DewarpRuntimeControl
        {
            get { return this.dewarpRuntimeControl; }
        }

        public IRedactionController RedactionRuntimeControl
        {
            get { return this.redactionRuntimeControl; }
        }

        public FillMode FillMode
        {
            get
            {
                // Without a bridge, this returns default(FillMode), and the setter's queued call
                // does nothing.
                return this.directShowDispatcher.DoWorkItem<FillMode>(() => this.directShowBridge?.GetFillMode() ?? default(FillMode));
            }

            set
            {
                this.directShowDispatcher.EnqueueWorkItem(() => this.directShowBridge?.SetFillMode(value));
            }
        }

        public bool IsHardwareDecodingActive
        {
            get
            {
                return this.directShowDispatcher.DoWorkItem<bool>(() => this.directShowBridge?.GetHWDecodingStatus() ?? false);
            }
        }

        public bool HasAudio { get; private set; }

        /// <summary>
        /// Constant regardless of the opened source, unlike HasAudio, which OpenInternal reads from
        /// the bridge.
        /// </summary>
        public bool HasVideo => true;

        public bool IsMuted
        {
            get
            {
                return this.isMuted;
            }

            set
            {
                this.isMuted = value;

                // With no graph yet, only the flag is stored; OpenInternal reads isMuted and
                // applies MinVolume or the converted currentVolume.
                if (this.directShowBridge == null)
                {
                    return;
                }

                if (this.isMuted)
                {
                    this.directShowDispatcher.EnqueueWorkItem(() => this.directShowBridge?.SetVolume(MinVolume));
                }
                else
                {
                    // Unmuting goes through the Volume setter, which queues the converted stored
                    // volume now that isMuted is false.
                    this.Volume = this.currentVolume;
                }
            }
        }

        public Size DecodedVideoSize
        {
            get
            {
                return this.directShowDispatcher.DoWorkItem<Size>(() => this.directShowBridge?.GetDecodedVideoSize() ?? new Size());
            }
        }

        public Size RenderedVideoSize
        {
            get
            {
                return this.directShowDispatcher.DoWorkItem<Size>(() => this.directShowBridge?.GetRenderedVideoSize() ?? new Size());
            }
        }

        public GraphEventDelegate GraphEventCallback { get; set; }

        /// <summary>
        /// Returns null when the dispatcher is null or GetMetrics finds no bridge.
        /// </summary>
        public StreamMetrics Metrics => this.directShowDispatcher?.DoWorkItem<StreamMetrics>(this.GetMetrics);

        public TimeSpan Position
        {
            get
            {
                // Reads managed fields only, so it does not wait on the dispatcher; a requested
                // but not yet applied position is returned as if already reached.
                return TimeSpan.FromTicks(this.pendingPositionInTicks ?? this.positionInTicks);
            }

            set
            {
                this.EnqueuePositionChange(value.Ticks);
            }
        }

        public DateTime UtcPosition
        {
            get
            {
                return new DateTime(this.pendingPositionInTicks ?? this.positionInTicks, DateTimeKind.Utc);
            }

            set
            {
                // Only UTC values with non-negative ticks are accepted; the ticks then go through
                // the same pending-position path as Position.
                Parameter.Requires(value.Kind == DateTimeKind.Utc, nameof(this.UtcPosition));
                Parameter.Requires(value.Ticks > -1, nameof(this.UtcPosition));

                this.EnqueuePositionChange(value.Ticks);
            }
        }

        public DateTime? CurrentUtcPositionFromRenderer
        {
            get
            {
                long? utcTicks = this.directShowDispatcher.DoWorkItem<long?>(() => this.directShowBridge?.GetCurrentUtcPositionFromRenderer());
                // Null when there is no bridge or when the renderer itself reports no UTC
                // position.
                return utcTicks.HasValue ? new DateTime(utcTicks.Value, DateTimeKind.Utc) : null;
            }
        }

        public double PlaybackRate
        {
            get
            {
                return this.directShowDispatcher.DoWorkItem<double>(() => this.directShowBridge?.GetPlaybackRate() ?? 1.0);
            }

            set
            {
                this.directShowDispatcher.EnqueueWorkItem(() => this.directShowBridge?.SetPlaybackRate(value));
            }
        }

        public Size RenderSurfaceSize
        {
            get
            {
                var renderSurfaceSize = Size.Empty;

                // Queried on the calling thread, not through the dispatcher; on failure, a 0 by 0
                // size is returned instead of the Size.Empty start value.
                if (!Win32Utility.GetClientSurfaceSize(this.renderSurfaceHandle, ref renderSurfaceSize))
                {
                    return new Size(0, 0);
                }

                return renderSurfaceSize;
            }
        }

        public int Volume
        {
            get
            {
                return this.currentVolume;
            }

            set
            {
                this.currentVolume = value;

                // While muted, the value is only remembered; the IsMuted setter or OpenInternal
                // applies it later.
                if (this.isMuted)
                {
                    return;
                }

                // Conversion happens on the calling thread so the queued delegate captures the
                // final DirectShow value.
                var convertedVolume = ConvertToDirectShowVolume(value);

                this.directShowDispatcher.EnqueueWorkItem(() => this.directShowBridge?.SetVolume(convertedVolume));
            }
        }

        public double ZoomLevel
        {
            get
            {
                return this.directShowDispatcher.DoWorkItem<double>(() => this.directShowBridge?.GetZoomLevel() ?? 1.0);
            }
        }

        public PtzState PtzState
        {
            get
            {
                // The fallback chain is the live digital zoom state, then the state cached by
                // Close, then a default state.
                return this.directShowDispatcher.DoWorkItem<PtzState>(this.GetPtzState) ?? this.dataCache?.PtzState ?? new PtzState(DigitalPtzState.DefaultState);
            }

            set
            {
                // A null PtzState resets digital zoom to the default state rather than being
                // ignored.
                this.directShowDispatcher.EnqueueWorkItem(() => this.directShowBridge?.SetDigitalZoomState(value?.DigitalPtzState ?? DigitalPtzState.DefaultState));
            }
        }

        public bool IsBuffering
        {
            get
            {
                return this.directShowDispatcher.DoWorkItem<bool>(() => this.directShowBridge?.IsBuffering() ?? false);
            }
        }

        public FilterGraphState GraphState { get; private set; } = FilterGraphState.Closed;

        public IAsyncResult QueueWorkItem(WorkItem workItem)
        {
            return this.directShowDispatcher.EnqueueWorkItem(workItem);
        }

        public IAsyncResult BeginOpen(StreamConfiguration streamConfiguration, AsyncCallback callback)
        {
            lock (this.isClosingLock)
            {
                // Inside the lock, so CloseInternal cannot clear isClosing between this check and
                // storing the postponed item. The returned work item completes only after
                // CloseInternal re-enqueues it.
                if (this.isClosing)
                {
                    Log.Debug("Closing in progress, postponing the open operation.");
                    this.postponedOpenOperation = CreateOpenWorkItem(streamConfiguration, callback);
                    return this.postponedOpenOperation;
                }

                this.decodingDeviceDescription = streamConfiguration.DecoderConfiguration.DecoderDeviceInformation.DeviceDescription;

                return this.Open(streamConfiguration, callback);
            }
        }

        public IAsyncResult Open(StreamConfiguration streamConfiguration, AsyncCallback callback)
        {
            // This path does not check isClosing or record the decoder description, unlike
            // BeginOpen; the callback runs when the queued OpenInternal finishes.
            return this.directShowDispatcher.EnqueueWorkItem(() => this.OpenInternal(this.directShowDispatcher, streamConfiguration), callback);
        }

        public void SetCenterPoint(Point point)
        {
            this.directShowDispatcher.EnqueueWorkItem(() => this.directShowBridge?.SetCenterPoint(point.X, point.Y));
        }

        public void Close()
        {
            lock (this.isClosingLock)
            {
                // Snapshots rectangles and PTZ state before teardown, so the getters still have
                // values after the bridge is disposed.
                if (this.directShowBridge != null)
                {
                    this.dataCache = new MediaStreamDataCache(this.directShowBridge);
                }

                // Cancels any open that was waiting for an earlier close, so a Close always wins
                // over an older BeginOpen.
                this.postponedOpenOperation = null;

                this.isClosing = true;

                // isClosing stays true until CloseInternal runs on the dispatcher, so commands
                // sent through WhenNotClosing are dropped in the meantime.
                this.directShowDispatcher.EnqueueWorkItemAfterClear(this.CloseInternal);
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Workitem to dispose is enqueued. Only suppressed because code analysis tool is confused with nested call to Dispose.")]
        public WorkItem CreateOpenWorkItem(StreamConfiguration streamConfiguration, AsyncCallback callback)
        {
            // Wraps OpenInternal with the caller's callback without queuing it; CloseInternal
            // queues it once teardown is done.
            return AsyncDispatcher.CreateWorkItem(
                () => this.OpenInternal(this.directShowDispatcher, streamConfiguration),
                callback,
                false,
                "Postponed Open WorkItem");
        }

        public void Dispose()
        {
            Log.Debug("Disposing");

            // Cleared first so no graph events reach the owner while the graph is torn down.
            this.GraphEventCallback = null;
            this.Close();
            // Queued after the close work item, so the window is destroyed only after the graph
            // that renders into it has been released.
            this.directShowDispatcher.EnqueueWorkItem(() => RenderSurfaceInterface.DestroyWindow(this.renderSurfaceHandle));
            this.directShowDispatcher.Dispose();
        }

        public void ForcePause()
        {
            // Runs on the calling thread, bypassing both the dispatcher and the isClosing check.
            this.directShowBridge?.Pause();
        }

        public BitmapSource GetSnapshot()
        {
            // The dispatcher waits for GetSnapshotInternal and returns its frozen bitmap, or null
            // when no graph is open.
            return this.directShowDispatcher.DoWorkItem<BitmapSource>(this.GetSnapshotInternal);
        }

        public Point GetImageCoordinates(Point windowPoint)
        {
            return this.directShowDispatcher.DoWorkItem<Point>(() => this.directShowBridge?.GetImageCoords(windowPoint) ?? new Point());
        }

        public void Pause(bool synchronizePosition)
        {
            IAsyncResult synchronousPause = null;
            this.WhenNotClosing(desc =>
            {
                if (synchronizePosition)
                {
                    // This is only queued under isClosingLock and waited for below, outside it,
                    // because the worker takes that lock while it opens or closes.
                    synchronousPause = this.directShowDispatcher.EnqueueWorkItem(() =>
                    {
                        this.directShowBridge?.Pause();
                        this.SynchronizePosition();
                    }, null, true, desc);
                }
                else
                {
                    this.EnqueueWorkItem(() => this.directShowBridge?.Pause(), desc);
                }
            });

            // The wait makes positionInTicks already reflect the paused frame when Pause returns.
            synchronousPause?.AsyncWaitHandle.WaitOne();
            AsyncDispatcher.EndWorkItem<object>(synchronousPause);
        }

        public void Play()
        {
            // Through WhenNotClosing, the command is dropped while closing, and the work item is
            // labelled with this method's name.
            this.WhenNotClosing(desc => this.EnqueueWorkItem(() => this.directShowBridge?.Run(), desc));
        }

        public void RepaintVideo()
        {
            this.WhenNotClosing(desc => this.EnqueueWorkItem(() => this.directShowBridge?.RepaintVideo(), desc));
        }

        public void Step(uint frames)
        {
            this.WhenNotClosing(desc => this.EnqueueWorkItem(() => this.directShowBridge?.Step(frames), desc));
        }

        public void Stop()
        {
            this.WhenNotClosing(desc => this.EnqueueWorkItem(() => this.directShowBridge?.Stop(), desc));
        }

        public void UpdateRenderSurfaceGeometry()
        {
            this.directShowDispatcher.EnqueueWorkItem(() =>
            {
                if (this.directShowBridge == null)
                {
                    return;
                }

                // A geometry failure is only logged; the stream stays open.
                if (!this.directShowBridge.UpdateRenderSurfaceGeometry())
                {
                    Log.Error(this.directShowBridge.GetLastError().Message);
                }
            });
        }

        public void Zoom(Point p, double level, bool zoomTowardsMouseCursor)
        {
            // Coordinates are truncated to int before reaching the bridge; for example, 10.7
            // becomes 10.
            this.directShowDispatcher.EnqueueWorkItem(() => this.directShowBridge?.SetZoom((int)p.X, (int)p.Y, level, zoomTowardsMouseCursor));
        }

        private void DeleteUnmanagedResources()
        {
            lock (this.isClosingLock)
            {
                // Nothing to release; a second close, or an open on a fresh stream, ends here.
                if (this.directShowBridge == null)
                {
                    return;
                }

                // The controllers are built on the bridge, so they are disposed before it.
                this.dewarpRuntimeControl?.Dispose();
                this.dewarpRuntimeControl = null;
                this.redactionRuntimeControl?.Dispose();
                this.redactionRuntimeControl = null;

                Log.Debug("Deallocating graph manager");

                try
                {
                    // The dispatcher is detached from the bridge before the bridge is disposed.
                    this.directShowDispatcher.SetDirectShowGraphManager(null);
                    this.GraphState = FilterGraphState.Closed;
                    this.directShowBridge?.Dispose();
                    this.directShowBridge = null;
                }
                catch (Exception e) when (e.IsNotFatal())
                {
                    // Logged and rethrown, so the failure still reaches the work item that called
                    // this.
                    Log.Error(e);
                    throw;
                }
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Workitem to dispose is enqueued. Only suppressed because code analysis tool is confused with nested call to Dispose.")]
        private void CloseInternal()
        {
            // Teardown takes isClosingLock on its own; the flag is reset in a separate locked
            // block afterwards.
            this.DeleteUnmanagedResources();

            lock (this.isClosingLock)
            {
                // Cleared together with taking the postponed open under one lock, so a BeginOpen
                // arriving now either sees isClosing false and opens directly, or was already
                // stored and is picked up below.
                this.isClosing = false;

                var workItem = this.postponedOpenOperation;
                this.postponedOpenOperation = null;

                if (workItem == null)
                {
                    return;
                }

                Log.Debug("Enqueueing the postponed open operation on worker thread");

                // The postponed open runs as a new work item after this close, and its callback
                // fires when it completes.
                this.directShowDispatcher.EnqueueWorkItem(workItem);
            }
        }

        private void OpenInternal(AsyncDispatcher dispatcher, StreamConfiguration streamConfiguration)
        {
            // Releases any graph from an earlier open, so calling Open twice replaces the first
            // graph.
            this.DeleteUnmanagedResources();
            // Dropping the cache makes the rectangle and PTZ getters use the new bridge instead of
            // values from the previous stream.
            this.dataCache = null;
            this.GraphState = FilterGraphState.Opening;

            this.directShowBridge = new DirectShowBridge(this.InternalGraphEventCallback);

            ReportMediaStreamStartUp(streamConfiguration);

            // On failure, CloseAndThrowException tears the graph down and throws, so the steps
            // below run only on a successfully opened graph.
            if (!this.directShowBridge.Open(streamConfiguration, this.renderSurfaceHandle))
            {
                this.CloseAndThrowException(streamConfiguration, "Failed to open stream");
            }

            if (this.TryInitializeVideoTransform(streamConfiguration.VideoTransformConfiguration))
            {
                Log.Debug("Video transform successfully initialized");
            }

            // The initial transition is to paused, not running; playback starts only when Play is
            // called.
            if (!this.directShowBridge.Pause())
            {
                this.CloseAndThrowException(streamConfiguration, "Initial pause state transition timed out or failed");
            }

            this.directShowBridge.UpdateRenderSurfaceGeometry();

            // The dispatcher is given the bridge only after the graph has opened and paused; a
            // failed open never registers it.
            dispatcher.SetDirectShowGraphManager(this.directShowBridge);

            Log.Info("Stream opened. Filter graph identifier: {0}", this.directShowBridge.GetLogId());

            if (streamConfiguration.IsUsingNewRecordingApi)
            {
                Log.Debug("Using absolute UTC positioning");
            }

            // Applies the volume or mute state stored before the graph existed; for example,
            // volume 80 unmuted gives -2000.
            var directShowVolume = this.isMuted ? MinVolume : ConvertToDirectShowVolume(this.currentVolume);

            this.directShowBridge.SetVolume(directShowVolume);
            this.HasAudio = this.directShowBridge.HasAudio();

            lock (this.isClosingLock)
            {
                // Only logged; the opened graph is left for the queued CloseInternal to release.
                if (this.isClosing)
                {
                    Log.Debug("Open succeeded while closing");
                }
            }
        }

        private void InternalGraphEventCallback(int eventCode, int param1, int param2)
        {
            switch ((GraphEventCode)eventCode)
            {
                case GraphEventCode.StateChange:
                    // For state changes, param1 carries the new graph state and is stored as
                    // GraphState.
                    this.GraphState = (FilterGraphState)param1;
                    break;
                case GraphEventCode.Complete:
                    // On completion, positionInTicks is refreshed from the graph.
                    this.SynchronizePosition();
                    break;
            }

            // Every event is forwarded after local handling, including codes not matched above.
            this.GraphEventCallback?.Invoke(eventCode, param1, param2);
        }

        private void CloseAndThrowException(StreamConfiguration configuration, string managedContext)
        {
            // For example, a source containing "x=1&token=abc&y=2" contributes "token=abc" to the
            // warning below.
            var token = ExtractTokenFromSource(configuration.SourceFilterConfiguration.Source);
            var containsVideoTransformConfiguration = configuration.VideoTransformConfiguration != VideoTransformConfiguration.NoVideoTransform;
            var directShowError = this.directShowBridge.GetLastError();
            var error = directShowError.Message + "/" + managedContext;

            Log.Warn(Txt.Invariant($"Tearing down client-side media streaming pipeline for camera ",
                $"'{configuration.CameraName}' with error: '{error}'. ",
                $"Dumping configuration: ",
                $"{nameof(configuration.IsUsingNewRecordingApi)}={configuration.IsUsingNewRecordingApi} ",
                $"{nameof(containsVideoTransformConfiguration)}={containsVideoTransformConfiguration} ",
                $"{nameof(configuration.InitialPosition)}={configuration.InitialPosition} ",
                $"{nameof(configuration.InitialUtcPosition)}={configuration.InitialUtcPosition} ",
                $"{nameof(configuration.InitialPlaybackRate)}={configuration.InitialPlaybackRate} ",
                $"{token}"));

            // CloseInternal also resets isClosing and queues any postponed open, just as a normal
            // close does.
            this.CloseInternal();

            // The exception propagates out of OpenInternal, so the open work item fails with the
            // bridge's last error.
            throw new MediaStreamException(directShowError);
        }

        private void SynchronizePosition()
        {
            if (this.directShowBridge != null)
            {
                // Without a bridge, the last known position is kept.
                this.positionInTicks = this.directShowBridge.GetPosition();
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1507:Use nameof in place of string", Justification = "Does not work on this kind of delegates.")]
        private void EnqueuePositionChange(long ticks)
        {
            // Set before queuing, so a newer request overwrites this value and the older work item
            // sees the mismatch.
            this.pendingPositionInTicks = ticks;
            this.directShowDispatcher.EnqueueWorkItem(
                () =>
                {
                    if (this.pendingPositionInTicks != ticks)
                    {
                        // Superseded: for example, after requests for 100 then 200, the first item
                        // sees 200 and returns -1 without seeking, and only the 200 seek is
                        // applied.
                        return -1;
                    }

                    this.directShowBridge?.SetPosition(ticks);
                    return ticks;
                },
                this.PositionChangedCallback,
                true);
        }

        private void PositionChangedCallback(IAsyncResult ar)
        {
            var workItem = ar as WorkItem;
            // Commits only when the result equals the still-pending value, so a superseded -1
            // result, or a request overtaken after it ran, leaves the pending value for the newer
            // callback.
            if (workItem?.Result is long ticks && this.pendingPositionInTicks.HasValue && this.pendingPositionInTicks.Value == ticks)
            {
                this.positionInTicks = this.pendingPositionInTicks.Value;
                this.pendingPositionInTicks = null;
            }
        }

        private bool TryInitializeVideoTransform(VideoTransformConfiguration videoTransformConfiguration)
        {
            // Without a transform, neither controller is created and their properties stay null.
            if (videoTransformConfiguration == VideoTransformConfiguration.NoVideoTransform)
            {
                return false;
            }

            var dewarpConfiguration = videoTransformConfiguration.DewarpConfiguration;

            if (dewarpConfiguration != DewarpConfiguration.NoDewarp)
            {
                this.dewarpRuntimeControl = new DewarpController(this.directShowBridge, dewarpConfiguration);
            }

            if (videoTransformConfiguration.RedactionConfiguration != RedactionConfiguration.NoRedaction)
            {
                this.redactionRuntimeControl = new RedactionController(this.directShowBridge?.GetRedactionControlProxyBridge());
            }

            // True whenever a transform configuration is given, even if both dewarp and redaction
            // are disabled in it.
            return true;
        }

        /// <summary>
        /// Maps a percentage to DirectShow units: 100 gives 0, 50 gives -5000, and 0 gives -10000.
        /// </summary>
        private static int ConvertToDirectShowVolume(int volume)
        {
            // DirectShow accepts values from 0 to -10000. 0 means 100 % volume, -10000 means 0 % volume
            return -100 * (100 - volume);
        }

        private void WhenNotClosing(Action<string> action, [CallerMemberName] string description = "")
        {
            lock (this.isClosingLock)
            {
                // Commands issued during a close are silently dropped, not queued for after it.
                if (this.isClosing)
                {
                    return;
                }

                action(description);
            }
        }

        private PtzState GetPtzState()
        {
            if (this.directShowBridge != null)
            {
                return new PtzState(this.directShowBridge.GetDigitalZoomState());
            }

            return null;
        }

        private void EnqueueWorkItem(Action action, [CallerMemberName] string description = "")
        {
            // The false argument differs from the true used by synchronous Pause and position
            // changes; the description labels the work item with the caller's name.
            this.directShowDispatcher.EnqueueWorkItem(action, null, false, description);
        }

        private BitmapSource GetSnapshotInternal()
        {
            var bitmapSource = this.directShowBridge?.GetCurrentImage();

            // Freezing makes the WPF bitmap usable from threads other than the dispatcher's.
            bitmapSource?.Freeze();

            return bitmapSource;
        }

        private StreamMetrics GetMetrics()
        {
            if (this.directShowBridge == null)
            {
                // Without a graph there are no metrics, and Metrics passes this null through.
                return null;
            }

            return new StreamMetrics(
                this.directShowBridge.GetRenderFrameRate(),
                this.directShowBridge.GetReceivedFrameRate(),
                this.directShowBridge.GetTargetFrameRate(),
                this.directShowBridge.GetDroppedFrames(),
                this.directShowBridge.GetHWDecodingStatus(),
                this.directShowBridge.GetJitterBufferDuration(),
                this.directShowBridge.GetMissingFrames(),
                this.directShowBridge.GetRenderMargin(),
                this.directShowBridge.GetRenderMarginMin(),
                this.directShowBridge.GetVideoCodecName(),
                this.directShowBridge.GetAudioCodecName(),
                this.directShowBridge.GetTimestampAdjustment(),
                this.directShowBridge.GetTimestampAdjustmentSpan(),
                this.directShowBridge.GetVideoBitrate(),
                this.directShowBridge.GetCaptureJitter(),
                this.directShowBridge.GetGraphTime(),
                this.directShowBridge.GetTimeToHttpConnection(),
                this.directShowBridge.GetTimeToFirstNonPreroll(),
                this.decodingDeviceDescription);
        }

        private static void ReportMediaStreamStartUp(StreamConfiguration configuration)
        {
            var source = configuration.SourceFilterConfiguration.Source;
            // The source is cut at the first "key=" and fixed text is appended, so nothing after
            // "key=" is logged; without "key=", the whole source is logged with that suffix.
            var index = source.IndexOf("key=", StringComparison.Ordinal);
            var cameraName = configuration.CameraName;

            Log.Info(Txt.Invariant($"Opening stream from camera '{cameraName}' with source ",
                                   $"'{(index == -1 ? source : source.Remove(index))}key=nonce='"));
        }

        private static string ExtractTokenFromSource(string source)
        {
            // The result is empty when "token" does not occur; otherwise it runs from the first
            // "token" up to, but not including, the next '&', or to the end of the string.
            var token = string.Empty;
            var tokenIndex = source.IndexOf("token", StringComparison.Ordinal);

            if (tokenIndex != -1)
            {
                var tokenSlice = source.Substring(tokenIndex);
                var ampersandIndex = tokenSlice.IndexOf('&');
                token = ampersandIndex == -1 ? tokenSlice : tokenSlice.Substring(0, ampersandIndex);
            }

            return token;
        }
    }
}
