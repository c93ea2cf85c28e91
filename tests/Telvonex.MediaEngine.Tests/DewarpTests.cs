/*
 * Tests for DewarpController driving a DirectShowBridge as its dewarp engine, each with a fresh
 * controller configured for ceiling tilt. They check the tilt code the engine receives, that a set
 * PTZ state reads back, that ZoomChanged fires only when the zoom changes, that sets after
 * disposal are ignored, and that Converters maps each TiltOrientation to a code 0 to 3 and back.
 */
using System.Collections.Generic;
using MediaEngine_Intermediate_DirectShow;
using Telvonex.MediaEngine.Dewarp;
using Telvonex.MediaEngine.Dewarp.Data;
using Telvonex.MediaEngine.Streaming.Data;
using Xunit;

namespace Telvonex.MediaEngine.Tests
{
    public class DewarpTests
    {
        private readonly DirectShowBridge dewarpEngine = new DirectShowBridge(null);
        private readonly DewarpController controller;
        /// <summary>
        /// Collects each ZoomFactor the event reports, in order.
        /// </summary>
        private readonly List<double> zoomChanges = new List<double>();

        public DewarpTests()
        {
            // As MediaStream creates it for a stream with a dewarp configuration.
            controller = new DewarpController(dewarpEngine, new DewarpConfiguration(TiltOrientation.Ceiling));
            controller.ZoomChanged += (sender, e) => zoomChanges.Add(e.ZoomFactor);
        }

        [Fact]
        public void TheEngineGetsTheTiltOrientationCode_AndASetPtzStateReadsBack()
        {
            controller.PtzState = new PtzState(new DewarpPtzState(30, -10, 2));

            // Ceiling maps to code 2, as the Theory below also checks.
            Assert.Equal(2, dewarpEngine.GetDewarpTiltOrientation());
            var state = controller.PtzState.DewarpPtzState;
            Assert.Equal(new[] { 30.0, -10.0, 2.0 }, new[] { state.Pan, state.Tilt, state.Zoom });
        }

        [Fact]
        public void ZoomChanged_IsRaisedWithTheNewFactor_OnlyWhenTheZoomChanges()
        {
            controller.PtzState = new PtzState(new DewarpPtzState(0, 0, 3));
            // Only pan and tilt change here, so the zoom of 3 should raise exactly one event, from
            // the first set.
            controller.PtzState = new PtzState(new DewarpPtzState(45, 20, 3));

            Assert.Equal(new[] { 3.0 }, zoomChanges);
        }

        [Fact]
        public void AfterDispose_SetsAreIgnored()
        {
            var before = dewarpEngine.GetDewarpPtzState();

            controller.Dispose();
            controller.PtzState = new PtzState(new DewarpPtzState(10, 10, 4));

            // Same instance means the engine stored no new state after disposal.
            Assert.Same(before, dewarpEngine.GetDewarpPtzState());
            Assert.Empty(zoomChanges);
            Assert.Null(controller.PtzState);
        }

        [Theory]
        [InlineData(TiltOrientation.Unknown, 0)]
        [InlineData(TiltOrientation.Wall, 1)]
        [InlineData(TiltOrientation.Ceiling, 2)]
        [InlineData(TiltOrientation.Desk, 3)]
        public void Converters_EachOrientationRoundTripsThroughItsCode(TiltOrientation orientation, int code)
        {
            Assert.Equal(code, Converters.ToInternalTiltOrientation(orientation));
            Assert.Equal(orientation, Converters.FromInternalTiltOrientation(code));
        }

        [Fact]
        public void Converters_CodesOtherThanOneToThree_ReadBackAsUnknown()
        {
            // 4 and -1 both lie outside the codes 1 to 3.
            Assert.Equal(TiltOrientation.Unknown, Converters.FromInternalTiltOrientation(4));
            Assert.Equal(TiltOrientation.Unknown, Converters.FromInternalTiltOrientation(-1));
        }
    }
}
