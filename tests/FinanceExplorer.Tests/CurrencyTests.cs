using System.Globalization;
using Nortetro.FinanceExplorer;
using Xunit;

namespace FinanceExplorer.Tests
{
    public class CurrencyTests
    {
        [Fact]
        public void PointSeparatedAmountParsesUnderCommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(-1234.56m, currency.Parse("-1234.56", "."));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
