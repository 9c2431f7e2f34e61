using System;
using System.Collections.Generic;
using System.Globalization;

namespace Nortetro.FinanceExplorer
{
    class QifDateParser
    {
        private static DateTime defaultDate => DateTime.Now.Date;
        private static readonly int twoDigitYearMax = DateTimeFormatInfo.CurrentInfo.Calendar.TwoDigitYearMax;

        // These are the date formats used in QIF files.
        private static readonly DateTimeFormatInfo[] formats = new DateTimeFormatInfo[]
         {
             DateTimeFormatInfo.CurrentInfo,

             CloneCulture( "y-M-d" ),
             CloneCulture(  "M-d-y" ),
             CloneCulture(  "d-M-y" ),
             CloneCulture( "y-d-M" ),
         };

        static DateTimeFormatInfo CloneCulture( string datePattern )
        {
            var info = (DateTimeFormatInfo) DateTimeFormatInfo.CurrentInfo.Clone();
            info.ShortDatePattern = datePattern;
            return info;
        }

        /// <summary>
        /// Converts the specified string representation of a date to its <see cref="DateTime"/> equivalent.
        /// Returns the current date if s cannot be converted, or s is null or empty.
        /// </summary>
        public static DateTime Parse(string qifDate)
        {
            DateTime result;
            if (TryParse(qifDate, out result))
                return result;

            return defaultDate;
        }

        /// <summary>
        /// Converts the specified string representation of a date to its <see cref="DateTime"/> equivalent.
        /// </summary>
        /// <returns>True if the date was converted, otherwise returns false.</returns>
        public static bool TryParse(string s, out DateTime result)
        {
            if (string.IsNullOrEmpty(s))
            {
                result = new DateTime();
                return false;
            }

            string expandedDate = ExpandQifYear(s);

            foreach (DateTimeFormatInfo info in formats)
            {
                if (DateTime.TryParse(expandedDate, info, DateTimeStyles.None, out result))
                    return true;
            }
            result = new DateTime();
            return false;
        }

        /// <summary>
        /// Expands the two digit year (if present) directly after an apostrophe.
        /// </summary>
        /// <returns>The modified date string.</returns>
        private static string ExpandQifYear(string dateString)
        {
            // Quicken dates can contain trailing apostrophes.
            dateString = dateString.TrimEnd('\'');

            int markPos = dateString.IndexOf('\'');
            if (markPos == -1 || markPos == dateString.Length - 1)
                return dateString;

            // At this point, the date contains an apostrophe that is
            // not the last char. Take a substring from that point to the end.
            string yearSubstring = dateString.Substring(markPos + 1);
            var yearEnd = 0;

            // Advance past whitespace.
            while (yearEnd < yearSubstring.Length && Char.IsWhiteSpace(yearSubstring[yearEnd]))
                yearEnd++;

            // Advance past digits.
            while (yearEnd < yearSubstring.Length && Char.IsDigit(yearSubstring[yearEnd]))
                yearEnd++;

            // Truncate the substring at the first non-digit, if any.
            yearSubstring = yearSubstring.Substring(0, yearEnd);
            yearSubstring = yearSubstring.Trim();

            var twoDigitYear = 0;
            if (!Int32.TryParse(yearSubstring, out twoDigitYear))
                return dateString;

            if (twoDigitYear > 999)
            {
                return dateString;
            }

            // Else if we have a two digit year, make it four digit.
            twoDigitYear = MakeFourDigitYear(twoDigitYear);

            // Modify the date string replacing the original two digit year
            // with a four digit year.
            return dateString.Remove(markPos, yearEnd + 1)
                             .Insert(markPos, "-" + twoDigitYear.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Converts a 2-digit year to 4 digits, using <see cref="twoDigitYearMax"/> for determining
        /// the century.
        /// </summary>
        private static int MakeFourDigitYear(int twoDigitYear)
        {
            // Already four digits.
            if (twoDigitYear > 99)
                return twoDigitYear;

            // 2-Digit years after twoDigitYearMax belong to the prior century.
            if ((twoDigitYear + 2000) > twoDigitYearMax)
                return twoDigitYear + 1900;

            // All other cases belong to the current century.
            return twoDigitYear + 2000;
        }
    }
}
