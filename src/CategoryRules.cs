/*
 * Assigns categories to transactions whose Category is '(none)', using the stored rules in
 * Sequence order. Each transaction is tested against the rules one by one; the first one that
 * matches sets its category and calls CreateBudgetEntry for that category, year and period. The
 * category is then written back by AccountID, Sequence and Subsequence, also when no rule matched.
 * Any exception stops the run and is shown in a message box, and rows already updated stay
 * updated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Nortetro.FinanceExplorer
{
	class CategoryRules
	{
		public static void RunRules()
		{
			try
			{
				string sql;

				// Fetch the category rules first
				sql = "SELECT Column, Rule, Value, Category FROM CategoryRule ORDER BY Sequence";

				DataTable categoryRulesTable = Globals.db.Fill(sql);

				List<RuleType> rules = new List<RuleType>();

				foreach (DataRow dr in categoryRulesTable.Rows)
				{
					RuleType m = default(RuleType);

					m.Column = (string)dr["Column"];
					m.Rule = (string)dr["Rule"];
					m.Value = (string)dr["Value"];
					m.Category = (string)dr["Category"];

					rules.Add(m);
				}

				// PayeeName is renamed to Notes so a rule on the Notes column finds a field here.
				sql = "SELECT Description, Amount, PayeeName AS Notes, Category, Year, Period, AccountID, Sequence, Subsequence FROM Trans WHERE Category = '(none)'";

				foreach (DataRow dr in Globals.db.Fill(sql).Rows)
				{
					foreach (RuleType rule in rules)
					{
						// A rule naming a column not in this query throws, which ends the whole
						// run through the catch below.
						string column = dr[rule.Column].ToString();

						// For example, a contains rule with value "shop" matches "Coffee SHOP 12"
						// because case is ignored.
						if (string.Equals(rule.Rule, "is", StringComparison.OrdinalIgnoreCase))
						{
							// If column value does not equal rule, go on with the next rule
							if (!string.Equals(column, rule.Value, StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}
							dr["Category"] = rule.Category;
							Globals.db.CreateBudgetEntry(rule.Category, (int)dr["Year"],(int) dr["Period"], "(none)", 0);

							// The break makes the earliest matching rule in Sequence order win.
							break;
						}
						else if (string.Equals(rule.Rule, "contains", StringComparison.OrdinalIgnoreCase))
						{
							if (column.IndexOf(rule.Value, StringComparison.OrdinalIgnoreCase) == -1)
							{
								continue;
							}

							dr["Category"] = rule.Category;

							Globals.db.CreateBudgetEntry(rule.Category, (int)dr["Year"], (int)dr["Period"], "(none)", 0);
							break;
						}
						else if (string.Equals(rule.Rule, "begins with", StringComparison.OrdinalIgnoreCase))
						{
							if (! column.StartsWith(rule.Value, StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}

							dr["Category"] = rule.Category;

							Globals.db.CreateBudgetEntry(rule.Category, (int)dr["Year"], (int)dr["Period"], "(none)", 0);
							break;
						}
						else if (string.Equals(rule.Rule, "ends with", StringComparison.OrdinalIgnoreCase))
						{
							// Written as a positive test because this is the last branch, so a
							// miss just goes on to the next rule.
							if (column.EndsWith(rule.Value, StringComparison.OrdinalIgnoreCase))
							{
								dr["Category"] = rule.Category;

								Globals.db.CreateBudgetEntry(rule.Category, (int)dr["Year"], (int)dr["Period"], "(none)", 0);
								break;
							}
						}
					}

					// Runs for every fetched row, so rows with no match get '(none)' written
					// again.
					Globals.db.Execute("UPDATE Trans SET Category = @p0 WHERE AccountID = @p1 AND Sequence = @p2 AND Subsequence = @p3", dr["Category"], dr["AccountID"], dr["Sequence"], dr["Subsequence"]);
				}
			}
			catch (Exception e)
			{
				// Rules and transactions after the failing one are not processed.
				Globals.frmController.MessageBox(e.Message, MessageBoxImage.Hand);
			}
		}
	}
}
