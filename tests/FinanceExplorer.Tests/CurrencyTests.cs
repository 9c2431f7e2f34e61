/*
 * Checks that currency parses a point-decimal amount under a comma-decimal culture, using the
 * separator given.
 */
using Nortetro.FinanceExplorer;
using Xunit;

namespace FinanceExplorer.Tests
{
    public class CurrencyTests
    {
        [Fact]
        public void PointSeparatedAmountParsesUnderCommaCulture()
        {
            Culture.Run("de-DE", () => Assert.Equal(-1234.56m, currency.Parse("-1234.56", ".")));
        }
    }
}
