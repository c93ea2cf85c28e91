/*
 * Ties a native window handle to the MediaStream that renders into it and exposes that stream's
 * runtime control. Opening is split into BeginOpen and EndOpen around the stream's asynchronous
 * open, with an object lock held from one to the other so opens on one surface are serialised. The
 * configuration handed to BeginOpen is kept and supplies the decoder device information.
 */
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaEngine.Services.DisplayAdapter;
using Telvonex.MediaEngine.Services.Rendering;
using Telvonex.MediaEngine.Streaming.Private;
using MediaEngine_Intermediate_Utility;
using System;
using System.Threading;

namespace Telvonex.MediaEngine.Streaming
{
    internal class RenderSurface : IDisposable
    {
        private readonly MediaStream mediaStream;
        private readonly object sync = new object();

        public RenderSurface(IntPtr hwnd)
        {
            Parameter.Requires(hwnd != IntPtr.Zero);

            this.WindowHandle = hwnd;
            // The ID is the handle's numeric value; in a 64-bit process ToInt32 throws
            // OverflowException for a handle outside the int range.
            this.ID = (RenderSurfaceId)this.WindowHandle.ToInt32();
            this.mediaStream = new MediaStream(this.WindowHandle);
        }

        public IStreamRuntimeControl StreamRuntimeControl => this.mediaStream;

        public RenderSurfaceId ID { get; }

        public IntPtr WindowHandle { get; }

        public bool IsVisible => Win32Utility.IsWindowVisible(this.WindowHandle);

        public DisplayAdapterInformation DecoderDeviceInformation
        {
            get
            {
                // Null until BeginOpen has stored a configuration.
                return this.StreamConfiguration?.DecoderConfiguration.DecoderDeviceInformation;
            }
        }

        public StreamConfiguration StreamConfiguration { get; private set; }

        public IAsyncResult BeginOpen(StreamConfiguration streamConfiguration, AsyncCallback callback, CancellationToken ct)
        {
            // The lock stays held after this method returns and is released only in EndOpen. Each
            // BeginOpen that returns must therefore be paired with EndOpen; one that throws
            // releases it here.
            Monitor.Enter(this.sync);
            try
            {
                ct.ThrowIfCancellationRequested();

                // Stored before the open starts, so it stays set even if the open later fails.
                this.StreamConfiguration = streamConfiguration;
                return this.mediaStream.BeginOpen(streamConfiguration, callback);
            }
            catch
            {
                Monitor.Exit(this.sync);
                throw;
            }
        }

        public IStreamRuntimeControl EndOpen(IAsyncResult ar)
        {
            try
            {
                Log.Debug("EndOpen called");
                // Surfaces any error from the asynchronous open to the caller.
                AsyncDispatcher.EndWorkItem<IAsyncResult>(ar);
                return this.mediaStream;
            }
            finally
            {
                // Monitor.Exit must run on the thread that entered, else it throws
                // SynchronizationLockException, so EndOpen belongs on BeginOpen's thread. Monitor
                // is reentrant, so that same thread is not blocked from starting a second open
                // first.
                Monitor.Exit(this.sync);
            }
        }

        public void UpdateRenderSurfaceGeometry()
        {
            this.mediaStream.UpdateRenderSurfaceGeometry();
        }

        public void Dispose()
        {
            this.mediaStream.Dispose();
        }
    }
}
