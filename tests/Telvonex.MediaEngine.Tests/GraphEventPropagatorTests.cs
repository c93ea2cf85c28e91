/*
 * Tests that GraphEventPropagator sends each graph event code to one of its eight callbacks, and
 * with what argument. Each callback adds a formatted line to the shared calls list, so one
 * assertion checks both which callback ran and what it received. The codes and their expected
 * lines come from the theory data. The last test calls from another thread and shows that the call
 * is not run there. Instead it is queued to the dispatcher of the thread that built the
 * propagator, and runs only once that dispatcher is pumped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Telvonex.MediaEngine.Streaming.Data;
using Telvonex.MediaEngine.Streaming.Events;
using Xunit;

namespace Telvonex.MediaEngine.Tests
{
    public class GraphEventPropagatorTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this list starts empty in every test and
        /// holds only that test's calls.
        /// </summary>
        private readonly List<string> calls = new List<string>();
        private readonly GraphEventPropagator propagator;

        public GraphEventPropagatorTests()
        {
            // StreamController creates the propagator on a UI thread, which has a dispatcher; under
            // Mono a DispatcherObject finds its thread's dispatcher only if it already exists.
            Assert.NotNull(Dispatcher.CurrentDispatcher);
            // Each lambda writes its arguments into the text it records, so a value mapped to the
            // wrong callback or argument shows up as a mismatched string.
            propagator = new GraphEventPropagator(
                isBuffering => calls.Add($"buffering {isBuffering}"),
                (eventCode, errorCode) => calls.Add($"error {eventCode} {errorCode}"),
                () => calls.Add("media ended"),
                () => calls.Add("quality changed"),
                () => calls.Add("reconnection failed"),
                () => calls.Add("device reinitialization failed"),
                graphState => calls.Add($"state {graphState}"),
                isCanceled => calls.Add($"step canceled {isCanceled}"));
        }

        /// <summary>
        /// For the first five codes, param1 0x123 (291) passes through as the error code. For
        /// UserAbort, EventHandlingFailed and SoundDeviceOutError the error is reported as 0. For
        /// StepComplete and BufferingData, param1 0 becomes False and 1 becomes True, and
        /// StateChange with 2 gives Running.
        /// </summary>
        [Theory]
        [InlineData(GraphEventCode.ErrorAbort, 0x123, "error ErrorAbort 291")]
        [InlineData(GraphEventCode.StreamErrorStopped, 0x123, "error StreamErrorStopped 291")]
        [InlineData(GraphEventCode.StreamErrorStillPlaying, 0x123, "error StreamErrorStillPlaying 291")]
        [InlineData(GraphEventCode.ErrorStillPlaying, 0x123, "error ErrorStillPlaying 291")]
        [InlineData(GraphEventCode.VideoMixingRendererReconnectionFailed, 0x123, "error VideoMixingRendererReconnectionFailed 291")]
        [InlineData(GraphEventCode.UserAbort, 0x123, "error UserAbort 0")]
        [InlineData(GraphEventCode.EventHandlingFailed, 0x123, "error EventHandlingFailed 0")]
        [InlineData(GraphEventCode.SoundDeviceOutError, 0x123, "error SoundDeviceOutError 0")]
        [InlineData(GraphEventCode.Complete, 0, "media ended")]
        [InlineData(GraphEventCode.QualityChange, 0, "quality changed")]
        [InlineData(GraphEventCode.CameraStationNoConnection, 0, "reconnection failed")]
        [InlineData(GraphEventCode.DeviceReinitializationFailed, 0, "device reinitialization failed")]
        [InlineData(GraphEventCode.StepComplete, 0, "step canceled False")]
        [InlineData(GraphEventCode.StepComplete, 1, "step canceled True")]
        [InlineData(GraphEventCode.BufferingData, 0, "buffering False")]
        [InlineData(GraphEventCode.BufferingData, 1, "buffering True")]
        [InlineData(GraphEventCode.StateChange, 2, "state Running")]
        public void EachCode_ReachesItsCallbackWithItsArgument(GraphEventCode eventCode, int param1, string expected)
        {
            propagator.GraphEvent((int)eventCode, param1, 0);

            Assert.Equal(new[] { expected }, calls);
        }

        [Fact]
        public void AnUnknownCode_ReachesNoCallback()
        {
            // 0x7FFF is not one of the codes above; the call must return without reaching any
            // callback.
            propagator.GraphEvent(0x7FFF, 1, 1);

            Assert.Empty(calls);
        }

        [Fact]
        public void ACallFromAnotherThread_IsQueuedToTheCreatingThreadsDispatcher()
        {
            var caller = new Thread(() => propagator.GraphEvent((int)GraphEventCode.Complete, 0, 0));
            caller.Start();
            // Join makes sure the other thread's call has fully returned, so an empty list below
            // proves the callback was queued rather than run on that thread.
            caller.Join();

            Assert.Empty(calls);

            // PushFrame pumps the test thread's dispatcher until the Background-priority item
            // clears Continue; the queued callback has to run during that pump for the final
            // assertion to hold.
            var frame = new DispatcherFrame();
            propagator.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);

            Assert.Equal(new[] { "media ended" }, calls);
        }
    }
}
