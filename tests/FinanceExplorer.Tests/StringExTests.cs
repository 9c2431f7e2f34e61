/*
 * Checks that DoubleQuote wraps text in quotes and doubles each inner quote, CSV style.
 */
using Nortetro.FinanceExplorer;
using Xunit;

namespace FinanceExplorer.Tests
{
    public class StringExTests
    {
        [Fact]
        public void CsvFieldIsQuotedWithInnerQuotesDoubled()
        {
            Assert.Equal("\"Say \"\"hi\"\", Bob\"", StringEx.DoubleQuote("Say \"hi\", Bob"));
        }
    }
}
