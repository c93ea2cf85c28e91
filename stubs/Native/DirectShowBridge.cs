// Stand-in for the native DirectShow graph of the media engine (a renderer, not available here). It
// keeps the graph's state, position, audio, zoom, dewarp view and geometry, and queues the graph
// events that its own state changes cause; it neither decodes nor draws, so its frame is black and
// the figures that only decoding could tell are zero. Its frame has the render window's client
// size at Open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32.SafeHandles;
using MediaEngine_Intermediate_Utility;
using Telvonex.MediaEngine.Dewarp.Data;
using Telvonex.MediaEngine.Streaming;
using Telvonex.MediaEngine.Streaming.Data;

namespace MediaEngine_Intermediate_DirectShow
{
    internal delegate void GraphEventDelegate(int eventCode, int param1, int param2);

    /// <summary>
    /// Same values as MediaStreamErrorCategory.
    /// </summary>
    internal enum DirectShowErrorCategory
    {
        Undefined = 0,
        InvalidSource = 1,
        RenderSurface = 2
    }

    internal class DirectShowErrorInfo
    {
        public DirectShowErrorInfo(string message, Exception exception, int hResult, DirectShowErrorCategory category)
        {
            this.Message = message;
            this.Exception = exception;
            this.HResult = hResult;
            this.Category = category;
        }

        public string Message { get; }

        public Exception Exception { get; }

        public int HResult { get; }

        public DirectShowErrorCategory Category { get; }
    }

    internal class DirectShowBridge : IDisposable
    {
        private const uint WaitTimeout = 258;
        private const int WaitMilliseconds = 100;
        private const int StateStopped = 0;
        private const int StatePaused = 1;
        private const int StateRunning = 2;
        private const int EInvalidArg = unchecked((int)0x80070057);
        private const int EHandle = unchecked((int)0x80070006);
        private static int lastLogId;

        private readonly GraphEventDelegate graphEventDelegate;
        private readonly Queue<int[]> pendingEvents = new Queue<int[]>();
        private readonly ManualResetEvent eventsPending = new ManualResetEvent(false);
        private readonly object viewLock = new object();
        private readonly RedactionControlProxyBridge redactionControl = new RedactionControlProxyBridge();
        private readonly int logId = Interlocked.Increment(ref lastLogId);

        private bool isDisposed;
        private DirectShowErrorInfo lastError = new DirectShowErrorInfo(string.Empty, null, 0, DirectShowErrorCategory.Undefined);
        private IntPtr renderWindow;
        private Size frameSize;
        private bool isUsingNewRecordingApi;
        private long position;
        private double playbackRate = 1.0;
        private FillMode fillMode;
        private double zoomLevel = 1.0;
        private Point center = new Point(0.5, 0.5);
        private int dewarpTiltOrientation;
        private DewarpPtzState dewarpPtzState = new DewarpPtzState(0, 0, 1);

        public DirectShowBridge(GraphEventDelegate graphEventDelegate)
        {
            this.graphEventDelegate = graphEventDelegate;
        }

        public int Volume { get; private set; }

        public int GraphState { get; private set; } = StateStopped;

        public bool Open(StreamConfiguration configuration, IntPtr window)
        {
            if (!Uri.TryCreate(configuration.SourceFilterConfiguration.Source, UriKind.Absolute, out _))
            {
                return this.Fail("The source is not an absolute URI", EInvalidArg, DirectShowErrorCategory.InvalidSource);
            }

            var size = new Size();
            if (!Win32Utility.GetClientSurfaceSize(window, ref size))
            {
                return this.Fail("The render window does not exist", EHandle, DirectShowErrorCategory.RenderSurface);
            }

            this.renderWindow = window;
            this.frameSize = size;
            this.isUsingNewRecordingApi = configuration.IsUsingNewRecordingApi;
            this.position = configuration.InitialUtcPosition?.Ticks ?? configuration.InitialPosition.Ticks;
            this.GraphState = StateStopped;
            return true;
        }

        public DirectShowErrorInfo GetLastError() => this.lastError;

        public int GetLogId() => this.logId;

        public RedactionControlProxyBridge GetRedactionControlProxyBridge() => this.redactionControl;

        /// <summary>
        /// Waits for the event behind the raw handle or for a queued graph event, at most about
        /// 100 ms; gives 258 (WAIT_TIMEOUT) when neither came, else 0.
        /// </summary>
        public uint WaitForEvents(IntPtr handle)
        {
            using (var workItemEvent = new RawWaitHandle(handle))
            {
                return WaitHandle.WaitAny(new WaitHandle[] { workItemEvent, this.eventsPending }, WaitMilliseconds) == WaitHandle.WaitTimeout ? WaitTimeout : 0u;
            }
        }

        /// <summary>
        /// Hands the queued graph events to the delegate, in order, on the calling thread.
        /// </summary>
        public void PumpPendingEvents()
        {
            while (true)
            {
                int[] graphEvent;
                lock (this.pendingEvents)
                {
                    if (this.pendingEvents.Count == 0)
                    {
                        if (!this.isDisposed)
                        {
                            this.eventsPending.Reset();
                        }

                        return;
                    }

                    graphEvent = this.pendingEvents.Dequeue();
                }

                this.graphEventDelegate?.Invoke(graphEvent[0], graphEvent[1], graphEvent[2]);
            }
        }

        public void Run() => this.SetState(StateRunning);

        public bool Pause()
        {
            this.SetState(StatePaused);
            return true;
        }

        public void Stop() => this.SetState(StateStopped);

        public void Step(uint frames) => this.QueueEvent(GraphEventCode.StepComplete, 0);

        /// <summary>
        /// Nothing is drawn, so there is nothing to repaint.
        /// </summary>
        public void RepaintVideo()
        {
        }

        public long GetPosition() => this.position;

        public void SetPosition(long ticks) => this.position = ticks;

        public long? GetCurrentUtcPositionFromRenderer() => this.isUsingNewRecordingApi ? this.position : null;

        public double GetPlaybackRate() => this.playbackRate;

        public void SetPlaybackRate(double rate) => this.playbackRate = rate;

        public void SetVolume(int volume) => this.Volume = volume;

        public FillMode GetFillMode() => this.fillMode;

        public void SetFillMode(FillMode mode) => this.fillMode = mode;

        public bool HasAudio() => false;

        public bool IsBuffering() => false;

        public bool GetHWDecodingStatus() => false;

        public double GetZoomLevel() => this.zoomLevel;

        public DigitalPtzState GetDigitalZoomState()
        {
            lock (this.viewLock)
            {
                return new DigitalPtzState(this.zoomLevel, this.center);
            }
        }

        public void SetDigitalZoomState(DigitalPtzState state)
        {
            lock (this.viewLock)
            {
                this.SetView(state.ZoomLevel, state.Center);
            }
        }

        /// <summary>
        /// Zooms to the level; towards the cursor, the image point under the window point (x, y)
        /// stays under it.
        /// </summary>
        public void SetZoom(int x, int y, double level, bool zoomTowardsMouseCursor)
        {
            lock (this.viewLock)
            {
                var newZoomLevel = Math.Max(1.0, level);
                var newCenter = this.center;
                var destination = this.GetDestinationRectangle();
                if (zoomTowardsMouseCursor && this.frameSize.Width > 0 && this.frameSize.Height > 0 && destination.Width > 0 && destination.Height > 0)
                {
                    var image = this.GetImageCoords(new Point(x, y));
                    var cursorX = (x - destination.X) / destination.Width;
                    var cursorY = (y - destination.Y) / destination.Height;
                    newCenter = new Point(
                        (image.X / this.frameSize.Width) + ((0.5 - cursorX) / newZoomLevel),
                        (image.Y / this.frameSize.Height) + ((0.5 - cursorY) / newZoomLevel));
                }

                this.SetView(newZoomLevel, newCenter);
            }
        }

        /// <summary>
        /// Centres the part shown on the image point under the window point (x, y).
        /// </summary>
        public void SetCenterPoint(double x, double y)
        {
            lock (this.viewLock)
            {
                if (this.frameSize.Width > 0 && this.frameSize.Height > 0)
                {
                    var image = this.GetImageCoords(new Point(x, y));
                    this.SetView(this.zoomLevel, new Point(image.X / this.frameSize.Width, image.Y / this.frameSize.Height));
                }
            }
        }

        public Size GetDecodedVideoSize() => this.frameSize;

        /// <summary>
        /// The part of the frame shown at the current zoom and centre.
        /// </summary>
        public Rect GetSourceRectangle()
        {
            lock (this.viewLock)
            {
                var width = this.frameSize.Width / this.zoomLevel;
                var height = this.frameSize.Height / this.zoomLevel;
                return new Rect((this.center.X * this.frameSize.Width) - (width / 2), (this.center.Y * this.frameSize.Height) - (height / 2), width, height);
            }
        }

        public Size GetRenderedVideoSize() => this.GetDestinationRectangle().Size;

        /// <summary>
        /// The render window's client area as it is now.
        /// </summary>
        public Rect GetDestinationRectangle()
        {
            var size = new Size();
            return Win32Utility.GetClientSurfaceSize(this.renderWindow, ref size) ? new Rect(size) : new Rect();
        }

        public Point GetImageCoords(Point windowPoint)
        {
            var source = this.GetSourceRectangle();
            var destination = this.GetDestinationRectangle();
            if (destination.Width <= 0 || destination.Height <= 0)
            {
                return new Point();
            }

            return new Point(
                source.X + ((windowPoint.X - destination.X) * source.Width / destination.Width),
                source.Y + ((windowPoint.Y - destination.Y) * source.Height / destination.Height));
        }

        /// <summary>
        /// A frame of the decoded size as a DIB: a 40-byte BITMAPINFOHEADER and 32-bit pixels.
        /// </summary>
        public BitmapSource GetCurrentImage()
        {
            int width = (int)this.frameSize.Width;
            int height = (int)this.frameSize.Height;
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            var dib = new byte[40 + (width * height * 4)];
            using (var writer = new BinaryWriter(new MemoryStream(dib)))
            {
                writer.Write(40);
                writer.Write(width);
                writer.Write(height);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(0);
                writer.Write(width * height * 4);
            }

            return BitmapUtility.BitmapSourceFromByteArray(dib);
        }

        public bool UpdateRenderSurfaceGeometry()
        {
            var size = new Size();
            return Win32Utility.GetClientSurfaceSize(this.renderWindow, ref size)
                || this.Fail("The render window does not exist", EHandle, DirectShowErrorCategory.RenderSurface);
        }

        public void SetDewarpTiltOrientation(int tiltOrientation) => this.dewarpTiltOrientation = tiltOrientation;

        public int GetDewarpTiltOrientation() => this.dewarpTiltOrientation;

        public DewarpPtzState GetDewarpPtzState() => this.dewarpPtzState;

        public void SetDewarpPtzState(DewarpPtzState state) => this.dewarpPtzState = state;

        public double GetRenderFrameRate() => 0;

        public double GetReceivedFrameRate() => 0;

        public double GetTargetFrameRate() => 0;

        public int GetDroppedFrames() => 0;

        public int GetJitterBufferDuration() => 0;

        public int GetMissingFrames() => 0;

        public int GetRenderMargin() => 0;

        public int GetRenderMarginMin() => 0;

        public string GetVideoCodecName() => string.Empty;

        public string GetAudioCodecName() => string.Empty;

        public double GetTimestampAdjustment() => 0;

        public double GetTimestampAdjustmentSpan() => 0;

        public double GetVideoBitrate() => 0;

        public double GetCaptureJitter() => 0;

        public double GetGraphTime() => 0;

        public double GetTimeToHttpConnection() => 0;

        public double GetTimeToFirstNonPreroll() => 0;

        public void Dispose()
        {
            lock (this.pendingEvents)
            {
                if (!this.isDisposed)
                {
                    this.isDisposed = true;
                    this.pendingEvents.Clear();
                    this.eventsPending.Dispose();
                }
            }
        }

        private void SetState(int state)
        {
            this.GraphState = state;
            this.QueueEvent(GraphEventCode.StateChange, state);
        }

        private void QueueEvent(GraphEventCode eventCode, int param1)
        {
            lock (this.pendingEvents)
            {
                if (!this.isDisposed)
                {
                    this.pendingEvents.Enqueue(new[] { (int)eventCode, param1, 0 });
                    this.eventsPending.Set();
                }
            }
        }

        private bool Fail(string message, int hResult, DirectShowErrorCategory category)
        {
            this.lastError = new DirectShowErrorInfo(message, null, hResult, category);
            return false;
        }

        /// <summary>
        /// Keeps the centre where the part shown stays inside the frame.
        /// </summary>
        private void SetView(double level, Point newCenter)
        {
            this.zoomLevel = Math.Max(1.0, level);
            var half = 0.5 / this.zoomLevel;
            this.center = new Point(Math.Min(Math.Max(newCenter.X, half), 1 - half), Math.Min(Math.Max(newCenter.Y, half), 1 - half));
        }

        /// <summary>
        /// A wait handle over a raw handle that someone else owns.
        /// </summary>
        private class RawWaitHandle : WaitHandle
        {
            public RawWaitHandle(IntPtr handle)
            {
                this.SafeWaitHandle = new SafeWaitHandle(handle, false);
            }
        }
    }
}
