using System;
using System.Windows.Threading;

using Telvonex.Core.Logging;

using Telvonex.MediaEngine.Streaming.Data;

namespace Telvonex.MediaEngine.Streaming.Events
{
    /// <summary>
    /// Maps native graph event codes to the callbacks given at construction. Callbacks run only on
    /// the dispatcher thread this object was created on. Any callback may be null, and its event is
    /// then dropped.
    /// </summary>
    internal class GraphEventPropagator : DispatcherObject, IGraphEventPropagator
    {
        public GraphEventPropagator(Action<bool> onBufferingChanged,
            Action<GraphEventCode, int> onGraphError,
            Action onMediaEnded,
            Action onQualityChanged,
            Action onSourceFilterReconnectionFailed,
            Action onDeviceReinitializationFailed,
            Action<FilterGraphState> onGraphStateChanged,
            Action<bool> onStepCompleted)
        {
            this.OnBufferingChanged                 = onBufferingChanged;
            this.OnGraphError                       = onGraphError;
            this.OnMediaEnded                       = onMediaEnded;
            this.OnQualityChanged                   = onQualityChanged;
            this.OnSourceFilterReconnectionFailed   = onSourceFilterReconnectionFailed;
            this.OnDeviceReinitializationFailed     = onDeviceReinitializationFailed;
            this.OnGraphStateChanged                = onGraphStateChanged;
            this.OnStepCompleted                    = onStepCompleted;
        }

        /// <summary>
        /// Gets called when the streams buffering state changes
        /// </summary>
        public Action<bool> OnBufferingChanged { get; }
        /// <summary>
        /// Gets triggered when an error occurs during playback. Required for the UI to show a suitable error
        /// </summary>
        public Action<GraphEventCode, int> OnGraphError { get; }
        /// <summary>
        /// Gets triggered when end of stream is reached and this surface is in a state to receive Media Ended events
        /// and has media playing
        /// </summary>
        public Action OnMediaEnded { get; }
        /// <summary>
        /// Gets triggered when the currently playing media has a quality change
        /// </summary>
        public Action OnQualityChanged { get; }
        /// <summary>
        /// Gets triggered when the source filter cannot connect to the camera station to pull video 
        /// </summary>
        public Action OnSourceFilterReconnectionFailed { get; }
        /// <summary>
        /// Gets triggered when the renderer fails to reinitialize after its device was lost.
        /// </summary>
        public Action OnDeviceReinitializationFailed { get; }
        /// <summary>
        /// Gets triggered when the graph transitions from one state to the next
        /// </summary>
        public Action<FilterGraphState> OnGraphStateChanged { get; }
        /// <summary>
        /// Gets called when the playing stream is in pause mode and the ongoing step operation has been completed.
        /// The boolean indicates whether the completion was an explicit cancel event or not. If this bool is false, it means that the step operation ran to its completion
        /// </summary>
        public Action<bool> OnStepCompleted { get; }

        /// <summary>
        /// Passes a graph event on to the matching callback on the dispatcher thread
        /// </summary>
        public void GraphEvent(Int32 eventCode, Int32 param1, Int32 param2)
        {
            // Calls from other threads are queued with BeginInvoke and return at once, so
            // callbacks run later and in queue order. The queued call passes this check and
            // continues below.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                {
                    this.GraphEvent(eventCode, param1, param2);
                }));
                return;
            }

            // Dispatch the event code.
            var eventInfo = (GraphEventCode)eventCode;
            Log.Trace($"GraphEvent - evCode={eventInfo}, param1=0x{param1:X}");
            switch (eventInfo)
            {
                // Stream Error Events
                case GraphEventCode.ErrorAbort:
                case GraphEventCode.StreamErrorStopped:
                case GraphEventCode.StreamErrorStillPlaying:
                case GraphEventCode.ErrorStillPlaying:
                case GraphEventCode.VideoMixingRendererReconnectionFailed:
                    // For these events param1 carries the error code handed to the client.
                    OnGraphError?.Invoke(eventInfo, param1);
                    break;

                case GraphEventCode.Complete:
                    OnMediaEnded?.Invoke();
                    break;

                case GraphEventCode.QualityChange:
                    OnQualityChanged?.Invoke();
                    break;

                case GraphEventCode.StepComplete:
                    // A nonzero param1 means the step was cancelled rather than run to completion.
                    OnStepCompleted?.Invoke(param1 != 0);
                    break;

                case GraphEventCode.BufferingData:
                    // A nonzero param1 means buffering started; zero means it stopped.
                    OnBufferingChanged?.Invoke(param1 != 0);
                    break;

                case GraphEventCode.StateChange:
                    // param1 is cast straight to FilterGraphState without a range check.
                    OnGraphStateChanged?.Invoke((FilterGraphState)param1);
                    break;

                case GraphEventCode.CameraStationNoConnection:
                    Log.Debug("ACSNoConnection Received");
                    OnSourceFilterReconnectionFailed?.Invoke();
                    break;

                case GraphEventCode.DeviceReinitializationFailed:
                    Log.Warn("Telvonex Video Renderer failed to reinitialize after a device was lost.");
                    OnDeviceReinitializationFailed?.Invoke();
                    break;

                case GraphEventCode.UserAbort:
                case GraphEventCode.EventHandlingFailed:
                    // These events carry no error code, so 0 is passed on.
                    OnGraphError?.Invoke(eventInfo, 0);
                    break;
                case GraphEventCode.SoundDeviceOutError:
                    OnGraphError?.Invoke(eventInfo, 0);
                    break;

                // Codes not listed here only appear in the trace log above.
                default:
                    // There may be other events that is of interest that can be added later
                    // when those arises
                    break;
            }
        }
    }
}
