using System.Globalization;

namespace Telvonex.MediaEngine.Services.Rendering
{
    /// <summary>
    /// Identifies a render surface in media engine
    /// </summary>
    public class RenderSurfaceId
    {
        /// <summary>
        /// Immutable after construction. Equality and hash use only this value, so an id rebuilt
        /// from the same number finds the same entry in RenderService's surface dictionary.
        /// </summary>
        private readonly int id;

        private RenderSurfaceId(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Explicit cast operator to this class type
        /// </summary>
        public static explicit operator RenderSurfaceId(int id)
        {
            return new RenderSurfaceId(id);
        }

        /// <summary>
        /// Explicit cast from this type to a supported type
        /// </summary>
        public static explicit operator int(RenderSurfaceId id)
        {
            // A null id throws NullReferenceException here.
            return id.id;
        }

        /// <summary>
        /// Overriden equals operator
        /// </summary>
        public static bool operator ==(RenderSurfaceId id1, RenderSurfaceId id2)
        {
            // Two nulls compare equal, and one null against an id compares unequal.
            return Equals(id1, id2);
        }

        /// <summary>
        /// Overriden inequality operator
        /// </summary>
        public static bool operator !=(RenderSurfaceId id1, RenderSurfaceId id2)
        {
            return !Equals(id1, id2);
        }

        public override bool Equals(object obj)
        {
            // Equal only to another RenderSurfaceId with the same value. Null and other types,
            // including RenderWindowId, compare unequal.
            return this.id == (obj as RenderSurfaceId)?.id;
        }

        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RenderSurface#{0}", this.id);
        }
    }
}
