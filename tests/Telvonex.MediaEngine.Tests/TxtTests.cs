/*
 * Checks that Txt.Invariant formats interpolated pieces the same way whatever the current culture,
 * and concatenates several pieces with nothing between them.
 */
using System;
using System.Globalization;
using Telvonex.MediaEngine.Utility;
using Xunit;

namespace Telvonex.MediaEngine.Tests
{
    public class TxtTests
    {
        [Fact]
        public void Invariant_FormatsNumbersAndShortDatesTheSameInAnyCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, ordinary formatting would write 1.5 as "1,5"; the expected text shows a
            // point and a hyphenated year-month-day short date instead.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5 2026-12-14", Txt.Invariant($"{1.5} {new DateTime(2026, 12, 14):d}"));
            }
            finally
            {
                // Restoring the culture in finally keeps a failed assertion from leaving de-DE set
                // for later tests on this thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Invariant_JoinsThePiecesWithNoSeparator()
        {
            Assert.Equal("a1.5b2", Txt.Invariant($"a{1.5}", $"b{2}"));
            // With no pieces the result is the empty string.
            Assert.Equal(string.Empty, Txt.Invariant());
        }
    }
}
