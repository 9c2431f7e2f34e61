/*
 * Renders the home dashboard. Refresh queries accounts and stock quotes and turns each row into
 * HTML table rows. It also totals the account balances into a net worth. These fill placeholders
 * in the home.html resource, and the result is shown in the wrapped WebBrowser. Account names
 * become links whose address carries the account type and sequence.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Nortetro.FinanceExplorer
{
    class MLDashboard
    {
        readonly WebBrowser browser;

        public MLDashboard(WebBrowser browser)
        {
            this.browser = browser;
        }

        public void Refresh()
        {
            // Accounts
            string sql = "select Description, Type, Sequence, (OpeningBalance + CurrentBalance) as TotBalance from Account order by Type, Description";

            DataTable dtAccounts = Globals.db.Fill(sql);

            string sAccounts = "";
            decimal dNetWorth = 0;

            foreach (DataRow dr in dtAccounts.Rows)
            {
                // Sequence is formatted with the invariant culture so the link's number reads the
                // same under any regional setting.
                sAccounts += "<tr><td class='menuText'><a href='event://selectAccount?" + (string)dr["Type"] + "&" + ((int)dr["Sequence"]).ToString(CultureInfo.InvariantCulture) + "'>" + (string)dr["Description"] + "</a></td><td class='menuText' align='right'>" + currency.Format((decimal)dr["TotBalance"]) + "</td></tr>\n";
                // Net worth is the plain sum of every account's opening plus current balance, so
                // balances of 1500 and -200 give 1300.
                dNetWorth += (decimal)dr["TotBalance"];
            }

            // Quotes
            sql = "select StockSymbol, LastPrice from Investment order by StockSymbol";

            DataTable dtQuotes = Globals.db.Fill(sql);

            string sInvestments = "";

            foreach (DataRow dr in dtQuotes.Rows)
            {
                sInvestments += "<tr><td class='menuText'>" + Database.GetString(dr["StockSymbol"]) + "</td><td class='menuText' align='right'>" + currency.Format((decimal)dr["LastPrice"]) + "</td></tr>\n";
            }

            // Home page
            string html = Util.GetResource("home.html");

            // Each placeholder is replaced wherever it occurs in the template; an empty query
            // result leaves an empty string in its place.
            html = html.Replace("%accounts%", sAccounts);
            html = html.Replace("%net_worth%", currency.Format(dNetWorth));
            html = html.Replace("%quotes%", sInvestments);

            NavigateToString(html);
        }

        /// <summary>
        /// Shows or hides the controller's border element, not the browser itself.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return Globals.frmController.border.Visibility;
            }
            set
            {
                Globals.frmController.border.Visibility = value;
            }
        }

        public void NavigateToString(string text)
        {
            browser.NavigateToString(text);
        }

        /// <summary>
        /// Passing true asks the browser to show its print dialog.
        /// </summary>
        public void Print()
        {
            (browser.Document as mshtml.IHTMLDocument2).execCommand("Print", true, null);
        }
    }
}
