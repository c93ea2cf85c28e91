/*
 * Formats interpolated strings with the invariant culture, except that short dates print as
 * year-month-day; the array overload formats each string that way and concatenates them with no
 * separator.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Telvonex.MediaEngine.Utility
{
    public static class Txt
    {
        private static readonly CultureInfo TextCultureInfo;

        static Txt()
        {
            // Cloned because the invariant culture and its format info are read-only; clones are
            // writable.
            DateTimeFormatInfo dateTimeFormatInfoClone = (DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();
            dateTimeFormatInfoClone.ShortDatePattern = "yyyy-MM-dd";

            TextCultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            TextCultureInfo.DateTimeFormat = dateTimeFormatInfoClone;
        }

        public static string Invariant(FormattableString formattable)
        {
            return String.Format(TextCultureInfo, formattable.Format, formattable.GetArguments());
        }

        public static string Invariant(params FormattableString[] stringsToJoin)
        {
            return String.Join(String.Empty, stringsToJoin.Select(Invariant));
        }
    }
}
