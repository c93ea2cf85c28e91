/*
 * Tests RedactionController, which passes box, key-frame and masking changes to a native redaction
 * control. It also mirrors those changes in a RedactionState and sets that state's
 * IsUpdatedSinceLastRead flag. The control comes from DirectShowBridge, and the tests read both
 * the mirror and, where it is exposed, the native control. AssertUpdated clears the flag before a
 * change, so each checked change must set it again on its own. The tests cover ids chosen by the
 * native control, key frames replaced at an equal timestamp, and ids the mirror does not hold.
 * They also cover swapping the whole state and calls after Dispose.
 */
using System;
using System.Linq;
using MediaEngine_Intermediate_DirectShow;
using Telvonex.MediaEngine.Redaction;
using Telvonex.MediaEngine.Redaction.Data;
using Xunit;

namespace Telvonex.MediaEngine.Tests
{
    public class RedactionControllerTests
    {
        /// <summary>
        /// Two fixed UTC timestamps one second apart give key frames distinct, comparable times.
        /// </summary>
        private static readonly DateTime First = new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Second = First.AddSeconds(1);

        private readonly RedactionControlProxyBridge redactionControl;
        private readonly RedactionController controller;

        public RedactionControllerTests()
        {
            // As MediaStream builds it: from the graph's own redaction control.
            redactionControl = new DirectShowBridge(null).GetRedactionControlProxyBridge();
            // The test keeps its own reference to the control, so it can change or read the native
            // side directly, bypassing the controller.
            controller = new RedactionController(redactionControl);
        }

        [Fact]
        public void CreateBoundingBox_MirrorsTheBoxUnderTheIdTheNativeControlAssigns()
        {
            // This box exists only in the native control; the controller must not hand out its id
            // again, showing that ids come from the native control rather than from the mirror.
            var takenByNativeControl = redactionControl.CreateBoundingBox((int)MaskingEffect.Solid);

            // The true argument is HasEndPoint, checked on the mirrored box below.
            var first = controller.CreateBoundingBox(MaskingEffect.Blur, true);
            var second = controller.CreateBoundingBox(MaskingEffect.Pixelate);

            Assert.NotEqual(takenByNativeControl, first);
            Assert.NotEqual(first, second);
            var box = Assert.Single(controller.RedactionState.BoundingBoxStates, b => b.Id == first);
            Assert.Equal(MaskingEffect.Blur, box.MaskingEffect);
            Assert.True(box.HasEndPoint);
            Assert.True(controller.RedactionState.IsUpdatedSinceLastRead);
        }

        [Fact]
        public void KeyFrames_AreAddedReplacedAtTheSameTimestampAndDeleted()
        {
            var id = controller.CreateBoundingBox(MaskingEffect.Blur);
            // This reference is taken before the edits; later assertions read the same object, so
            // the controller changes mirrored boxes in place.
            var box = controller.RedactionState.BoundingBoxStates.Single();

            controller.AddOrReplaceKeyFrame(id, First, 1, 2, 3, 4);
            controller.AddOrReplaceKeyFrame(id, Second, 5, 6, 7, 8);
            // A frame at an existing timestamp (First) overwrites that frame instead of adding
            // one, so the box keeps two frames.
            AssertUpdated(() => controller.AddOrReplaceKeyFrame(id, First, 10, 20, 30, 40));

            Assert.Equal(new[] { First, Second }, box.KeyFrameStates.Select(k => k.TimeStamp));
            var replaced = box.KeyFrameStates[0];
            // The four numbers map, in argument order, to PositionX, PositionY, SizeX and SizeY.
            Assert.Equal(new[] { 10.0, 20.0, 30.0, 40.0 }, new[] { replaced.PositionX, replaced.PositionY, replaced.SizeX, replaced.SizeY });

            AssertUpdated(() => controller.DeleteKeyFrame(id, First));
            Assert.Equal(Second, box.KeyFrameStates.Single().TimeStamp);
        }

        [Fact]
        public void BoxChanges_AreMirroredAndFlagTheState()
        {
            var id = controller.CreateBoundingBox(MaskingEffect.Blur);
            var box = controller.RedactionState.BoundingBoxStates.Single();

            AssertUpdated(() => controller.SetMaskingEffect(id, MaskingEffect.Solid));
            AssertUpdated(() => controller.SetBoundingBoxHasEndPoint(id, true));
            AssertUpdated(() => controller.SetBackgroundMaskingEffect(MaskingEffect.Pixelate));

            Assert.Equal(MaskingEffect.Solid, box.MaskingEffect);
            Assert.True(box.HasEndPoint);
            Assert.Equal(MaskingEffect.Pixelate, controller.RedactionState.BackgroundMaskingEffect);

            AssertUpdated(() => controller.DeleteBoundingBox(id));
            Assert.Empty(controller.RedactionState.BoundingBoxStates);
        }

        [Fact]
        public void AnIdTheMirrorDoesNotHold_LeavesTheMirrorUnchanged()
        {
            var id = controller.CreateBoundingBox(MaskingEffect.Blur);
            // The flag is cleared by hand so the final assertion shows the calls with an unknown
            // id did not set it.
            controller.RedactionState.IsUpdatedSinceLastRead = false;

            // id + 1 was never created, so neither this call nor the next may touch the single
            // mirrored box.
            controller.SetMaskingEffect(id + 1, MaskingEffect.Solid);
            controller.AddOrReplaceKeyFrame(id + 1, First, 1, 2, 3, 4);

            var box = controller.RedactionState.BoundingBoxStates.Single();
            Assert.Equal(MaskingEffect.Blur, box.MaskingEffect);
            Assert.Empty(box.KeyFrameStates);
            Assert.False(controller.RedactionState.IsUpdatedSinceLastRead);
        }

        [Fact]
        public void SetRedactionState_ReplacesEverythingMadeBefore_AndItsBoxesStayAddressable()
        {
            var oldId = controller.CreateBoundingBox(MaskingEffect.Blur);
            controller.AddOrReplaceKeyFrame(oldId, First, 1, 2, 3, 4);
            var restored = new RedactionState { BackgroundMaskingEffect = MaskingEffect.Solid };
            // Box 5 exists only in the restored state, not in the native control before the swap.
            restored.BoundingBoxStates.Add(new BoundingBoxState { Id = 5, MaskingEffect = MaskingEffect.Pixelate });

            controller.SetRedactionState(restored);

            Assert.Same(restored, controller.RedactionState);
            // Beyond the swap itself, the restored state is flagged and its background effect
            // reaches the native control as an int.
            Assert.True(restored.IsUpdatedSinceLastRead);
            Assert.Equal(5, restored.BoundingBoxStates.Single().Id);
            Assert.Equal((int)MaskingEffect.Solid, redactionControl.BackgroundMaskingEffect);

            // The native control now holds box 5, so a new box gets another id.
            controller.SetMaskingEffect(5, MaskingEffect.Blur);
            var newId = controller.CreateBoundingBox(MaskingEffect.Blur);
            // The change to box 5 lands in the restored object, so the swapped-in state is the one
            // being mirrored.
            Assert.Equal(MaskingEffect.Blur, restored.BoundingBoxStates[0].MaskingEffect);
            Assert.NotEqual(5, newId);
        }

        [Fact]
        public void AfterDispose_NothingChanges()
        {
            var id = controller.CreateBoundingBox(MaskingEffect.Blur);
            controller.RedactionState.IsUpdatedSinceLastRead = false;

            controller.Dispose();

            // A disposed controller returns 0 instead of asking the native control for an id.
            Assert.Equal(0, controller.CreateBoundingBox(MaskingEffect.Solid));
            controller.SetMaskingEffect(id, MaskingEffect.Solid);
            controller.AddOrReplaceKeyFrame(id, First, 1, 2, 3, 4);
            controller.DeleteBoundingBox(id);
            // SetRedactionState is ignored too, so the old state with its one untouched box stays
            // in place.
            controller.SetRedactionState(new RedactionState());
            var box = controller.RedactionState.BoundingBoxStates.Single();
            Assert.Equal(MaskingEffect.Blur, box.MaskingEffect);
            Assert.Empty(box.KeyFrameStates);
            Assert.False(controller.RedactionState.IsUpdatedSinceLastRead);
        }

        /// <summary>
        /// Clears the flag, runs the change, and checks that the change alone set it again.
        /// </summary>
        private void AssertUpdated(Action change)
        {
            controller.RedactionState.IsUpdatedSinceLastRead = false;
            change();
            Assert.True(controller.RedactionState.IsUpdatedSinceLastRead);
        }
    }
}
