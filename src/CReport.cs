/*
 * Builds the HTML pages of a transactions report and shows each one in the dashboard browser
 * through NavigateToString. OpenHome and OpenTransactionParameters show static or template-filled
 * pages. Preview reads "name=value" parameters for start date, end date and category filter, and
 * queries Trans through GetTransactions. It then renders one table grouped by account, with a
 * total row after each account. Every page passes through GeneratePage, which wraps the body in a
 * shared document with the report styles.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Net;
using System.Windows;

namespace Nortetro.FinanceExplorer {

	class CReport {

        /// <summary>
        /// Control that every page is rendered into and that Print sends to the printer.
        /// </summary>
        MLDashboard browser;

		public CReport(MLDashboard browser) {
			this.browser = browser;
		}

		public void OpenHome() {
			// The link uses the same event address as the date heading that Preview writes above
			// each report.
			string page = @"<b>Reports</b><br>" +
			              @"<a href=""event://Report_Transactions_Parameters"">Transactions</a>";

			GeneratePage(page);
		}

        public void OpenTransactionParameters() {
            DateTime now = DateTime.Now;

            // The template's placeholders are filled with short dates ("d") in the current
            // culture: this month from day 1 to its last day, and this year from January 1 to
            // December 31.
            string line = Util.GetResource(@"transaction_report.html");

            line = line.Replace(@"%start_date_month%", new DateTime(now.Year, now.Month, 1).ToString("d"));
            line = line.Replace(@"%end_date_month%", DateTimeExtensions.GetLastDayOfTheMonth(now).ToString("d"));

            line = line.Replace(@"%start_date_year%", new DateTime(now.Year, 1, 1).ToString("d"));
            line = line.Replace(@"%end_date_year%", new DateTime(now.Year, 12, 31).ToString("d"));

            GeneratePage(line);
        }

		/// <summary>
		/// Expects at least three entries in the order start date, end date, category filter, each
		/// as "name=value"; fewer entries throw an index exception.
		/// </summary>
		public void Preview(string[] parameters) {
			string startDateText = GetValue(parameters[0]);
			DateTime from;
			// An empty date means no lower bound, and the sentinel is compared again below to
			// choose the heading text; a non-empty date is parsed with the current culture and
			// throws if unreadable.
			if (startDateText == "")
				from = Database.MinDateTime;
			else
                from = DateTime.Parse(startDateText);
           

			string endDateText = GetValue(parameters[1]);
			DateTime to;
			if (endDateText == "")
				to = Database.MaxDateTime;
			else
                to = DateTime.Parse(endDateText);
			
			DataTable dt = GetTransactions(GetValue(parameters[2]), from, to);

			string line = "<h1>Transactions Report</h1>";

			string fromTo = "";
			// Chooses the heading from which bounds were given, so only a start date yields "from
			// <start>" and only an end date yields "to <end>".
			if (from == Database.MinDateTime && to == Database.MaxDateTime) {
				fromTo += "all time";
			} else if (from != Database.MinDateTime && to != Database.MaxDateTime) {
				fromTo += "from " + from.ToString("d") + " to " + to.ToString("d");
			} else if (from != Database.MinDateTime) {
				fromTo += "from " + from.ToString("d");
			} else {
				fromTo += "to " + to.ToString("d");
			}

            line += "<h2>";
            line += "<a href=\"event://Report_Transactions_Parameters\">" + fromTo + "</a>";
            line += "</h2>";

            // With no rows the page shows a message instead of an empty table, and the per-account
            // total logic below is never reached.
            if (dt.Rows.Count == 0) {
				line += @"<p style=""text-align:center"">No transactions in this date range.</p>";
				GeneratePage(line);
				return;
			}

			line += @"<table>";

			// Header
			line += @"<tr>";
			line += @"<td><b>Date</b></td>";
			line += @"<td><b>Description</b></td>";
			line += @"<td align=""right""><b>Amount</b></td>";
			line += @"<td style=""white-space: nowrap""><b>Check #</b></td>";
			line += @"<td><b>Category</b></td>";
			line += @"<td><b>Notes</b></td>";
			line += @"</tr>";

			string accountID = "";
			decimal amountTotal = 0;

			// Grouping relies on the query's ORDER BY AccountID, so each account's rows arrive
			// together; rows of accounts A, A, B with amounts 10, -3, 5 give header A, two rows,
			// total 7, header B, one row, total 5.
			foreach (DataRow dr in dt.Rows) {
				if (accountID != Database.GetString(dr["AccountID"])) {
					// The empty start value marks the first group, which has no earlier total to
					// close.
					if (accountID != "") {
						PrintTotal(ref line, amountTotal);
						amountTotal = 0;
					}

					accountID = Database.GetString(dr["AccountID"]);
					// The account's description is looked up once per group and used as the header
					// cell spanning all six columns.
					DataRow drAccount = Globals.db.FindRow("SELECT Description FROM Account WHERE AccountID = @p0", new object[] { accountID });
					
					line += @"<tr class=""AccountRow"">";
					line += @"<td colspan=""6"">" + WebUtility.HtmlEncode(Database.GetString(drAccount["Description"])) + "</td>";
					line += @"</tr>";
					
				}

				// The cast requires a non-null decimal Amount in every row.
				decimal amount = (decimal)dr["Amount"];
				amountTotal += amount;

				line += @"<tr>";
				line += @"<td style=""white-space: nowrap"">" + ((DateTime)dr["PostDate"]).ToString("d") + "</td>";
				line += @"<td>" + WebUtility.HtmlEncode(Database.GetString(dr["Description"])) + "</td>";
				line += @"<td style=""white-space: nowrap;text-align:right"">" + currency.Format(amount) + "</td>";
				line += @"<td>" + WebUtility.HtmlEncode(Database.GetString(dr["CheckID"])) + "</td>";
				line += @"<td>" + WebUtility.HtmlEncode(Database.GetString(dr["Category"])) + "</td>";
				line += @"<td>" + WebUtility.HtmlEncode(Database.GetString(dr["PayeeName"])) + "</td>";
				line += @"</tr>";
			}

			// Closes the last group, which the loop itself never totals.
			PrintTotal(ref line, amountTotal);
			line += @"</table>";

			GeneratePage(line);
		}

		private DataTable GetTransactions(string categoryParameter, DateTime from, DateTime to) {
			List<object> p = new List<object>();
			p.Add(from);
			p.Add(to);

			string categories = "";

			if (categoryParameter != "") {
				// Removing carriage returns lets Windows line endings split cleanly on '\n'; an
				// empty line, such as one left by a trailing newline, becomes a condition matching
				// an empty category.
				categoryParameter = categoryParameter.Replace("\r", "");
				string[] ary = categoryParameter.Split('\n');

				List<string> sa = new List<string>();

				for (int i = 0; i < ary.Length; i++) {
					// Parameters are numbered after the two dates, so "Food*\nRent" yields "AND
					// (Category LIKE @p2 OR Category = @p3)" with values "Food%" and "Rent".
					string param = "@p" + (i + 2).ToString(CultureInfo.InvariantCulture);

					if (ary[i].IndexOf("*") > -1) {
						sa.Add("Category LIKE " + param);
						p.Add(ary[i].Replace("*", "%")); // Replace '*' with SQL matching
					} else {
						sa.Add("Category = " + param); // No matching
						p.Add(ary[i]);
					}
				}

				categories = " AND (" + string.Join(" OR ", sa) + ")";
			}

			return Globals.db.Fill(@"SELECT AccountID, Sequence, Subsequence, [Year], Period, PostDate, Category, Amount, Description, CheckID, PayeeName, FITID FROM Trans WHERE PostDate >= @p0 AND PostDate <= @p1" + categories + " ORDER BY AccountID, PostDate", p.ToArray());
		}

		// Helpers

		private void GeneratePage(string line) {
			// Every page shares this wrapper; the AccountRow style shades the account header rows
			// on screen and underlines them in italics when printed.
			string page =
				@"<html>" +
                    @"<head>" +
						@"<meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"">" +
						@"<style type=""text/css"">body, td { font-family: ""Tahoma""; font-size: x-small; vertical-align:top; } h1 {text-align:center;} h2 {text-align:center;} tr.AccountRow {background-color:LightGray;} @media print { tr.AccountRow td {border-bottom:1pt solid black;font-style:italic;} }</style>" +
					 @"</head>" +
					 @"<body>" +
					 line +
					 @"</body></html>";

            browser.NavigateToString(page);
		}

		public void Print() {
            browser.Print();
		}

		/// <summary>
		/// Appends to the caller's page string through ref; the label spans two cells so the total
		/// falls in the third column, under the Amount header.
		/// </summary>
		private void PrintTotal(ref string line, decimal amountTotal) {
			line += "<tr>";
			line += @"<td colspan=""2"" style=""font-weight:bold"">Total</td>";
			line += @"<td style=""white-space: nowrap;text-align:right;font-weight:bold"">" + currency.Format(amountTotal) + "</td>";
			line += "</tr>";
		}

		/// <summary>
		/// Returns the text after the first '='; with no '=' IndexOf gives -1, so the whole
		/// parameter comes back unchanged.
		/// </summary>
		private static string GetValue(string parameter) {
			return parameter.Substring(parameter.IndexOf("=") + 1);
		}
	}
}
