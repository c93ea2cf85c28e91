/*
 * Wraps the native bridge's dewarp view for one stream. The constructor passes the camera mounting
 * once, and PtzState then reads and writes the bridge's PTZ values. Dispose only sets a flag: the
 * bridge itself is left undisposed, later reads give null and later writes are dropped. Setting a
 * state whose zoom differs from the stored one raises ZoomChanged once the lock is released.
 */
using System;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaEngine.Streaming.Data;
using MediaEngine_Intermediate_DirectShow;

namespace Telvonex.MediaEngine.Dewarp
{
    /// <summary>
    /// Hands the dewarp engine the mounting of the camera and its view; every call runs under one
    /// lock and does nothing after disposal.
    /// </summary>
    internal class DewarpController : IDewarpController, IDisposable
    {
        private readonly DirectShowBridge dewarpEngine;
        private readonly object dewarpLock = new object();
        private bool isDisposed;

        public DewarpController(DirectShowBridge directShowBridge, DewarpConfiguration dewarpConfiguration)
        {
            Parameter.RequiresNotNull(directShowBridge, nameof(directShowBridge));
            Parameter.RequiresNotNull(dewarpConfiguration, nameof(dewarpConfiguration));

            dewarpEngine = directShowBridge;
            // The mounting is set here once; the controller has no member to change it later.
            dewarpEngine.SetDewarpTiltOrientation(Converters.ToInternalTiltOrientation(dewarpConfiguration.TiltOrientation));
        }

        public event EventHandler<DewarpZoomEventArgs> ZoomChanged;

        public PtzState PtzState
        {
            get
            {
                lock (dewarpLock)
                {
                    return isDisposed ? null : new PtzState(dewarpEngine.GetDewarpPtzState());
                }
            }

            set
            {
                // Both the state and its inner DewarpPtzState must be non-null; this check runs
                // even after disposal.
                Parameter.RequiresNotNull(value?.DewarpPtzState, nameof(PtzState));

                bool isZoomChanged;
                lock (dewarpLock)
                {
                    if (isDisposed)
                    {
                        return;
                    }

                    // Only the zoom is compared, so a change of pan or tilt alone raises no event;
                    // a stored zoom of 1 and a new zoom of 2 give true.
                    isZoomChanged = dewarpEngine.GetDewarpPtzState().Zoom != value.DewarpPtzState.Zoom;
                    dewarpEngine.SetDewarpPtzState(value.DewarpPtzState);
                }

                // Raised outside the lock, so a handler may read or set the state again.
                if (isZoomChanged)
                {
                    ZoomChanged?.Invoke(this, new DewarpZoomEventArgs(value.DewarpPtzState.Zoom));
                }
            }
        }

        public void Dispose()
        {
            Log.Debug("Disposing");

            lock (dewarpLock)
            {
                isDisposed = true;
            }
        }
    }
}
