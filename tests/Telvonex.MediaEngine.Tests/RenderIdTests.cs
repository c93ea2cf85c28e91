/*
 * Checks that RenderSurfaceId and RenderWindowId, built by explicit cast from an int, act as value
 * keys. They are equal only when kind and number match, and they find dictionary entries through
 * separately built instances. They print as the kind name, '#' and the number.
 */
using System.Collections.Generic;
using Telvonex.MediaEngine.Services.Rendering;
using Xunit;

namespace Telvonex.MediaEngine.Tests
{
    public class RenderIdTests
    {
        [Fact]
        public void RenderSurfaceId_RebuiltFromTheSameNumber_FindsTheSameDictionaryEntry()
        {
            // The lookup below uses a new instance cast from 7, so it succeeds only if equality
            // and hashing go by number rather than by reference.
            var surfaces = new Dictionary<RenderSurfaceId, string> { { (RenderSurfaceId)7, "surface" } };

            Assert.Equal("surface", surfaces[(RenderSurfaceId)7]);
            Assert.False(surfaces.ContainsKey((RenderSurfaceId)8));
        }

        [Fact]
        public void Equality_NeedsTheSameKindAndNumber()
        {
            RenderSurfaceId noSurface = null;

            Assert.True((RenderWindowId)7 == (RenderWindowId)7);
            Assert.True((RenderSurfaceId)7 != (RenderSurfaceId)8);
            // Same number 7 but different kinds, so the ids differ.
            Assert.False(((RenderSurfaceId)7).Equals((RenderWindowId)7));
            // Comparing with a null operand yields false instead of throwing, while two nulls
            // compare equal.
            Assert.False((RenderSurfaceId)7 == noSurface);
            Assert.True(noSurface == null);
        }

        [Fact]
        public void ToString_NamesTheKindOfId()
        {
            Assert.Equal("RenderWindow#3", ((RenderWindowId)3).ToString());
            Assert.Equal("RenderSurface#3", ((RenderSurfaceId)3).ToString());
        }
    }
}
