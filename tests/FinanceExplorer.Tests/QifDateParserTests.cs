/*
 * Tests QifDateParser under en-US on two-digit years written after an apostrophe, on four-digit
 * and ISO dates, and on text that fails to parse.
 */
using System;
using System.Globalization;
using Nortetro.FinanceExplorer;
using Xunit;

namespace FinanceExplorer.Tests
{
    public class QifDateParserTests
    {
        // The parser takes its formats and TwoDigitYearMax from the culture it first runs under,
        // so each test pins the one its cases assume.
        [Fact]
        public void ApostropheYearsFallOnEitherSideOfTwoDigitYearMax()
        {
            Culture.Run("en-US", () =>
            {
                int max = CultureInfo.CurrentCulture.Calendar.TwoDigitYearMax;
                // For example, with TwoDigitYearMax 2049, '49 must give 2049 and '50 must give
                // 1950, so the year after the max moves back a century.
                int lastOfCentury = max % 100;
                int firstOfPrior = (max + 1) % 100;

                Assert.Equal(new DateTime(max, 1, 2), QifDateParser.Parse("1/2'" + lastOfCentury.ToString("00")));
                Assert.Equal(new DateTime(max + 1 - 100, 1, 2), QifDateParser.Parse("1/2'" + firstOfPrior.ToString("00")));
            });
        }

        [Fact]
        public void FourDigitAndIsoDatesParse()
        {
            Culture.Run("en-US", () =>
            {
                // 1/2 reads as January 2 in en-US month-first order.
                Assert.Equal(new DateTime(2010, 1, 2), QifDateParser.Parse("1/2/2010"));
                Assert.Equal(new DateTime(2010, 1, 2), QifDateParser.Parse("2010-01-02"));
            });
        }

        [Fact]
        public void UnparsableTextFailsAndParsesAsToday()
        {
            Culture.Run("en-US", () =>
            {
                Assert.False(QifDateParser.TryParse("not a date", out _));
                // Parse falls back to today's date where TryParse fails, so both are checked on
                // the same text.
                Assert.Equal(DateTime.Now.Date, QifDateParser.Parse("not a date"));
            });
        }
    }
}
