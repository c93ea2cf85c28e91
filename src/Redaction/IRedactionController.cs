/*
 * Defines the edits a caller makes to a stream's redaction. Boxes are addressed by the int id that
 * CreateBoundingBox returns, and key frames within a box by their timestamp.
 */
using System;
using Telvonex.MediaEngine.Redaction.Data;

namespace Telvonex.MediaEngine.Redaction
{
    /// <summary>
    /// Edits the redaction of a stream: masked bounding boxes with key frames, and the background.
    /// </summary>
    public interface IRedactionController : IDisposable
    {
        RedactionState RedactionState { get; }

        void RedrawFrame();

        void SetBackgroundMaskingEffect(MaskingEffect maskingEffect);

        void SetMaskingEffectOpacity(float opacity);

        /// <summary>
        /// hasEndPoint defaults to false and can be changed later through
        /// SetBoundingBoxHasEndPoint.
        /// </summary>
        int CreateBoundingBox(MaskingEffect maskingEffect, bool hasEndPoint = false);

        void SetMaskingEffect(int boundingBoxId, MaskingEffect maskingEffect);

        void SetBoundingBoxHasEndPoint(int boundingBoxId, bool hasEndPoint);

        void SetBoundingBoxInterpolation(int boundingBoxId, bool interpolate);

        void DeleteBoundingBox(int boundingBoxId);

        void AddOrReplaceKeyFrame(int boundingBoxId, DateTime timestamp, double positionX, double positionY, double sizeX, double sizeY);

        /// <summary>
        /// Adds a redrawFrame flag to the overload above; RedrawFrame is the separate member for
        /// repainting on demand.
        /// </summary>
        void AddOrReplaceKeyFrame(int boundingBoxId, DateTime timestamp, double positionX, double positionY, double sizeX, double sizeY, bool redrawFrame);

        void DeleteKeyFrame(int boundingBoxId, DateTime timestamp);

        /// <summary>
        /// Takes a whole RedactionState in one call, where the members above each make a single
        /// edit.
        /// </summary>
        void SetRedactionState(RedactionState newRedactionState);
    }
}
