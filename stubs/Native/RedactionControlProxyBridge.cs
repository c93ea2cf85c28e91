// Stand-in for the native redaction control inside the graph (a renderer, not available here): it
// keeps what it is told, per bounding box and for the background, and counts redraws; nothing is
// drawn.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MediaEngine_Intermediate_DirectShow
{
    internal class RedactionControlProxyBridge
    {
        private readonly Dictionary<int, BoundingBox> boundingBoxes = new Dictionary<int, BoundingBox>();
        private int redrawCount;

        public int BackgroundMaskingEffect { get; set; }

        public float MaskingEffectOpacity { get; private set; }

        public int RedrawCount => this.redrawCount;

        /// <summary>
        /// The new box gets the next id above every id in use, from 1.
        /// </summary>
        public int CreateBoundingBox(int maskingEffect)
        {
            var id = this.boundingBoxes.Count == 0 ? 1 : this.boundingBoxes.Keys.Max() + 1;
            this.Get(id).MaskingEffect = maskingEffect;
            return id;
        }

        public void SetMaskingEffect(int boundingBoxId, int maskingEffect) => this.Get(boundingBoxId).MaskingEffect = maskingEffect;

        public void SetBoundingBoxHasEndPoint(int boundingBoxId, bool hasEndPoint) => this.Get(boundingBoxId).HasEndPoint = hasEndPoint;

        public void SetBoundingBoxInterpolation(int boundingBoxId, bool interpolate) => this.Get(boundingBoxId).Interpolate = interpolate;

        public void SetMaskingEffectOpacity(float opacity) => this.MaskingEffectOpacity = opacity;

        public void AddOrReplaceKeyFrame(int boundingBoxId, long ticks, float positionX, float positionY, float sizeX, float sizeY)
        {
            this.Get(boundingBoxId).KeyFrames[ticks] = new[] { positionX, positionY, sizeX, sizeY };
        }

        public void DeleteKeyFrame(int boundingBoxId, long ticks)
        {
            if (this.boundingBoxes.TryGetValue(boundingBoxId, out var boundingBox))
            {
                boundingBox.KeyFrames.Remove(ticks);
            }
        }

        public void DeleteBoundingBox(int boundingBoxId) => this.boundingBoxes.Remove(boundingBoxId);

        public void ResetController() => this.boundingBoxes.Clear();

        public void RedrawFrame() => Interlocked.Increment(ref this.redrawCount);

        /// <summary>
        /// A call that names an unknown id creates that box, which is how restored boxes are
        /// addressed.
        /// </summary>
        private BoundingBox Get(int boundingBoxId)
        {
            if (!this.boundingBoxes.TryGetValue(boundingBoxId, out var boundingBox))
            {
                boundingBox = new BoundingBox();
                this.boundingBoxes.Add(boundingBoxId, boundingBox);
            }

            return boundingBox;
        }

        private class BoundingBox
        {
            public int MaskingEffect;
            public bool HasEndPoint;
            public bool Interpolate;
            public readonly Dictionary<long, float[]> KeyFrames = new Dictionary<long, float[]>();
        }
    }
}
