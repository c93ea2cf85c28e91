using System.Globalization;

namespace Telvonex.MediaEngine.Services.Rendering
{
    /// <summary>
    /// Identifies a render window in media engine
    /// </summary>
    public class RenderWindowId
    {
        /// <summary>
        /// Immutable after construction. Equality and hash use only this value, so two ids with the
        /// same number are interchangeable as keys.
        /// </summary>
        private readonly int id;

        private RenderWindowId(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Explicit cast operator to this class type
        /// </summary>
        public static explicit operator RenderWindowId(int id)
        {
            return new RenderWindowId(id);
        }

        /// <summary>
        /// Explicit cast from this type to a supported type
        /// </summary>
        public static explicit operator int(RenderWindowId id)
        {
            // A null id throws NullReferenceException here.
            return id.id;
        }

        /// <summary>
        /// Overriden equals operator
        /// </summary>
        public static bool operator ==(RenderWindowId id1, RenderWindowId id2)
        {
            // Two nulls compare equal, and one null against an id compares unequal.
            return Equals(id1, id2);
        }

        /// <summary>
        /// Overriden inequality operator
        /// </summary>
        public static bool operator !=(RenderWindowId id1, RenderWindowId id2)
        {
            return !Equals(id1, id2);
        }

        /// <summary>
        /// Equal only to another RenderWindowId with the same value. Null, and any other type such
        /// as a RenderSurfaceId with the same number, compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.id == (obj as RenderWindowId)?.id;
        }

        public override int GetHashCode()
        {
            return this.id.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RenderWindow#{0}", this.id);
        }
    }
}
