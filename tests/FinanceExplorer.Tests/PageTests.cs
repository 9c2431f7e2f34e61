using Nortetro.FinanceExplorer;
using Xunit;

namespace FinanceExplorer.Tests
{
    public class PageTests
    {
        [Fact]
        public void HomePageHoldsPlaceholdersAndDashboardLinks()
        {
            string page = Util.GetResource("home.html");

            foreach (var text in new[] { "%accounts%", "%net_worth%", "%quotes%",
                "event://importTransactions", "event://updateQuotes", "event://gotoBudget", "event://gotoBankWS",
                "event://gotoNortetroWS", "event://gotoForum", "event://gotoTutorial", "event://checkForUpdates", "event://donate",
                "event://addAccount?Bank", "event://addAccount?Cash", "event://addAccount?Credit%20Card",
                "event://addAccount?Investment", "event://addAccount?Loan" })
            {
                Assert.Contains(text, page);
            }
        }

        [Fact]
        public void ReportFormSendsFromToAndCategoriesInOrder()
        {
            string page = Util.GetResource("transaction_report.html");

            Assert.Contains("<form method=\"get\" action=\"event://Preview\">", page);
            // IndexOf returns -1 when the text is absent, so the ordered check below requires each
            // field to be present and requires from, to and categories to appear in that order.
            int from = page.IndexOf("name=\"from\" value=\"%start_date_month%\"");
            int to = page.IndexOf("name=\"to\" value=\"%end_date_month%\"");
            int categories = page.IndexOf("<textarea name=\"categories\"");
            Assert.True(from >= 0 && from < to && to < categories);
            // &amp; is how the ampersand appears in the HTML source.
            Assert.Contains("event://Preview?from=%start_date_year%&amp;to=%end_date_year%&amp;categories=", page);
        }
    }
}
