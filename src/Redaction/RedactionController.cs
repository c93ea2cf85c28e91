/*
 * Keeps a native redaction control and a managed RedactionState mirror in step. Each mutating call
 * first forwards the change to the bridge, then records it in the mirror, sets
 * IsUpdatedSinceLastRead and asks the bridge to redraw. Bounding boxes are keyed by the integer Id
 * that the bridge returns, and key frames by their DateTime, which is sent to the bridge as UTC
 * ticks. Apart from the constructor, RedrawFrame and the RedactionState getter, every member runs
 * through Synchronized, which serializes calls on one lock and turns them into no-ops once Dispose
 * has run. SetRedactionState resets the bridge and replays a whole state into it.
 */
using System;
using System.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.MediaEngine.Redaction.Data;

namespace Telvonex.MediaEngine.Redaction
{
    internal class RedactionController : IRedactionController
    {
        private readonly MediaEngine_Intermediate_DirectShow.RedactionControlProxyBridge redactionControl;
        /// <summary>
        /// Managed mirror of what has been pushed to the bridge. It is replaced outright by
        /// SetRedactionState, so readers should fetch it again through RedactionState rather than
        /// keep an old instance.
        /// </summary>
        private RedactionState redactionState;
        /// <summary>
        /// Set only inside the lock. Once it is true, every Synchronized call skips its work, and
        /// the bridge is never called again through those paths.
        /// </summary>
        private bool isDisposed;
        private readonly object redactionLock = new object();

        public RedactionController(MediaEngine_Intermediate_DirectShow.RedactionControlProxyBridge redactionControlProxyBridge)
        {
            Parameter.RequiresNotNull(redactionControlProxyBridge, nameof(redactionControlProxyBridge));

            redactionState = new RedactionState();
            redactionControl = redactionControlProxyBridge;
        }

        public RedactionState RedactionState => redactionState;

        public void Dispose()
        {
            Log.Debug("Disposing");

            Synchronized(() =>
            {
                isDisposed = true;
            });
        }

        /// <summary>
        /// Calls the bridge directly without taking redactionLock, so it still reaches the bridge
        /// after Dispose.
        /// </summary>
        public void RedrawFrame()
        {
            redactionControl.RedrawFrame();
        }

        public void SetBackgroundMaskingEffect(MaskingEffect maskingEffect)
        {
            Synchronized(() =>
            {
                redactionControl.BackgroundMaskingEffect = (int)maskingEffect;

                redactionState.BackgroundMaskingEffect = maskingEffect;
                redactionState.IsUpdatedSinceLastRead = true;
                redactionControl.RedrawFrame();
            });
        }

        /// <summary>
        /// Only forwards the value to the bridge. The mirror and its update flag are not touched,
        /// so SetRedactionState does not replay the opacity.
        /// </summary>
        public void SetMaskingEffectOpacity(float opacity)
        {
            Synchronized(() =>
            {
                redactionControl.SetMaskingEffectOpacity(opacity);
            });
        }

        public int CreateBoundingBox(MaskingEffect maskingEffect, bool hasEndPoint = false)
        {
            // After Dispose this returns default(int), which is 0, instead of an Id issued by the
            // bridge.
            return Synchronized(() =>
            {
                // The bridge issues the Id. The mirror entry is added only after both bridge calls
                // succeed, so an exception there leaves the mirror without the box.
                var boundingBoxId = redactionControl.CreateBoundingBox((int)maskingEffect);
                redactionControl.SetBoundingBoxHasEndPoint(boundingBoxId, hasEndPoint);

                redactionState.BoundingBoxStates.Add(new BoundingBoxState
                {
                    Id = boundingBoxId,
                    MaskingEffect = maskingEffect,
                    HasEndPoint = hasEndPoint
                });

                redactionState.IsUpdatedSinceLastRead = true;
                redactionControl.RedrawFrame();
                return boundingBoxId;
            });
        }

        public void SetMaskingEffect(int boundingBoxId, MaskingEffect maskingEffect)
        {
            Synchronized(() =>
            {
                // The bridge is updated before the lookup, so an Id that is missing from the
                // mirror still changes the native box, but only a warning is logged and no redraw
                // is requested.
                redactionControl.SetMaskingEffect(boundingBoxId, (int)maskingEffect);

                var boundingBoxState = redactionState.BoundingBoxStates.FirstOrDefault(x => x.Id == boundingBoxId);
                if (boundingBoxState == null)
                {
                    Log.Warn("Bounding box could not be found");
                    return;
                }

                boundingBoxState.MaskingEffect = maskingEffect;

                redactionState.IsUpdatedSinceLastRead = true;
                redactionControl.RedrawFrame();
            });
        }

        public void SetBoundingBoxHasEndPoint(int boundingBoxId, bool hasEndPoint)
        {
            Synchronized(() =>
            {
                redactionControl.SetBoundingBoxHasEndPoint(boundingBoxId, hasEndPoint);

                var boundingBoxState = redactionState.BoundingBoxStates.FirstOrDefault(x => x.Id == boundingBoxId);
                if (boundingBoxState == null)
                {
                    Log.Warn("Bounding box could not be found");
                    return;
                }

                boundingBoxState.HasEndPoint = hasEndPoint;

                redactionState.IsUpdatedSinceLastRead = true;
                redactionControl.RedrawFrame();
            });
        }

        public void SetBoundingBoxInterpolation(int boundingBoxId, bool interpolate)
        {
            Synchronized(() =>
            {
                // Interpolation is sent to the bridge only and is not recorded in the mirror.
                redactionControl.SetBoundingBoxInterpolation(boundingBoxId, interpolate);
                redactionControl.RedrawFrame();
            });
        }

        public void DeleteBoundingBox(int boundingBoxId)
        {
            Synchronized(() =>
            {
                redactionControl.DeleteBoundingBox(boundingBoxId);

                // RemoveAll removes every mirror entry with this Id and does nothing if there is
                // none.
                redactionState.BoundingBoxStates.RemoveAll(x => x.Id == boundingBoxId);
                redactionState.IsUpdatedSinceLastRead = true;
                redactionControl.RedrawFrame();
            });
        }

        public void AddOrReplaceKeyFrame(int boundingBoxId, DateTime timestamp, double positionX, double positionY, double sizeX, double sizeY)
        {
            AddOrReplaceKeyFrame(boundingBoxId, timestamp, positionX, positionY, sizeX, sizeY, true);
        }

        public void AddOrReplaceKeyFrame(int boundingBoxId, DateTime timestamp, double positionX, double positionY, double sizeX, double sizeY, bool redrawFrame)
        {
            Synchronized(() =>
            {
                // ToUniversalTime converts a Local or Unspecified timestamp to UTC, so the bridge
                // receives one time base whatever the DateTime's Kind.
                redactionControl.AddOrReplaceKeyFrame(boundingBoxId, timestamp.ToUniversalTime().Ticks, (float)positionX, (float)positionY, (float)sizeX, (float)sizeY);

                // The redraw is requested before the mirror lookup, so it happens even when the
                // box is missing from the mirror. Passing false lets callers add many key frames
                // and redraw once.
                if (redrawFrame)
                {
                    redactionControl.RedrawFrame();
                }

                var boundingBoxState = redactionState.BoundingBoxStates.FirstOrDefault(x => x.Id == boundingBoxId);
                if (boundingBoxState == null)
                {
                    Log.Warn("Bounding box could not be found");
                    return;
                }

                redactionState.IsUpdatedSinceLastRead = true;

                // Matching uses DateTime equality, which compares ticks and ignores Kind, so the
                // same instant passed once as Local and once as UTC may be treated as two key
                // frames here even though the bridge receives the same UTC ticks.
                var keyFrameState = boundingBoxState.KeyFrameStates.FirstOrDefault(x => x.TimeStamp == timestamp);
                if (keyFrameState != null)
                {
                    keyFrameState.PositionX = positionX;
                    keyFrameState.PositionY = positionY;
                    keyFrameState.SizeX = sizeX;
                    keyFrameState.SizeY = sizeY;
                }
                else
                {
                    boundingBoxState.KeyFrameStates.Add(new KeyFrameState
                    {
                        TimeStamp = timestamp,
                        PositionX = positionX,
                        PositionY = positionY,
                        SizeX = sizeX,
                        SizeY = sizeY
                    });
                }
            });
        }

        public void DeleteKeyFrame(int boundingBoxId, DateTime timestamp)
        {
            Synchronized(() =>
            {
                redactionControl.DeleteKeyFrame(boundingBoxId, timestamp.ToUniversalTime().Ticks);

                var boundingBoxState = redactionState.BoundingBoxStates.FirstOrDefault(x => x.Id == boundingBoxId);
                if (boundingBoxState == null)
                {
                    Log.Warn("Bounding box could not be found");
                    return;
                }

                boundingBoxState.KeyFrameStates.RemoveAll(x => x.TimeStamp == timestamp);
                redactionState.IsUpdatedSinceLastRead = true;
                redactionControl.RedrawFrame();
            });
        }

        public void SetRedactionState(RedactionState newRedactionState)
        {
            Synchronized(() =>
            {
                // Clears the native controller before replaying, so nothing from the previous
                // state survives. Boxes are then addressed by their stored Ids through
                // SetMaskingEffect without any call to CreateBoundingBox.
                redactionControl.ResetController();
                redactionControl.BackgroundMaskingEffect = (int)newRedactionState.BackgroundMaskingEffect;

                foreach (var boundingBoxState in newRedactionState.BoundingBoxStates)
                {
                    redactionControl.SetMaskingEffect(boundingBoxState.Id, (int)boundingBoxState.MaskingEffect);
                    redactionControl.SetBoundingBoxHasEndPoint(boundingBoxState.Id, boundingBoxState.HasEndPoint);

                    foreach (var keyframeState in boundingBoxState.KeyFrameStates)
                    {
                        redactionControl.AddOrReplaceKeyFrame(boundingBoxState.Id, keyframeState.TimeStamp.ToUniversalTime().Ticks,
                            (float)keyframeState.PositionX, (float)keyframeState.PositionY, (float)keyframeState.SizeX, (float)keyframeState.SizeY);
                    }
                }

                // The supplied object becomes the mirror and is flagged as updated, so later
                // changes go into it.
                redactionState = newRedactionState;
                redactionState.IsUpdatedSinceLastRead = true;
                redactionControl.RedrawFrame();
            });
        }

        /// <summary>
        /// Takes the lock before checking isDisposed, so a call cannot start after Dispose has
        /// finished setting the flag, and Dispose waits for any call already running.
        /// </summary>
        private void Synchronized(Action action)
        {
            lock (redactionLock)
            {
                if (isDisposed)
                {
                    return;
                }

                action();
            }
        }

        private T Synchronized<T>(Func<T> work)
        {
            lock (redactionLock)
            {
                // A disposed controller returns default(T) without running the work.
                return isDisposed ? default(T) : work();
            }
        }
    }
}
