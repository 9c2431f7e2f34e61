/*
 * Lets the user edit an ordered list of category rules (column, match rule, value, category) read
 * from the CategoryRule table into Data, which the grid shows through the window's DataContext.
 * The New, Delete and Up/Down buttons change only Data in memory, and deleted RowIDs wait in
 * pendingDeletions. Closing writes every row that has a category back with a fresh Sequence, runs
 * the queued deletes, then applies the rules to transactions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// Interaction logic for CategoryDialog.xaml
    /// </summary>
	partial class CategoryDialog : Window
	{
		private NordeNex Grid;

        /// <summary>
        /// Its order is the rule order; SaveChanges stores each row's position as Sequence.
        /// </summary>
        public ObservableCollection<CategoryRuleRow> Data { get; } = new ObservableCollection<CategoryRuleRow>();

        /// <summary>
        /// RowIDs of rows removed in the grid; the database rows are only deleted when the dialog
        /// is closed.
        /// </summary>
        private List<int> pendingDeletions = new List<int>();

		public CategoryDialog(Window parent) 
		{
            Owner = parent;
			InitializeComponent();

			// Bindings in the window resolve against this instance, so they reach Data.
			DataContext = this;

			OnInitDialog();
		}

		private void OnInitDialog()
		{
			Grid = new NordeNex(_Grid);
			// Redraw stays off while the column choices and rows are filled, and is turned back on
			// once loading ends.
			Grid.SetRedrawEnabled(false);

			List<string> columns = new List<string>();
			columns.Add("Description");
			columns.Add("Amount");
			columns.Add("Notes");

			// These names are read by RunRules as dr[rule.Column]; Notes is the alias it gives to
			// PayeeName.
			ComboGridColumn.ItemsSource = columns;

			List<string> rulesList = new List<string>();
			rulesList.Add("is");
			rulesList.Add("contains");
			rulesList.Add("begins with");
			rulesList.Add("ends with");

			// RunRules compares these strings ignoring case; a stored rule matching none of them
			// never assigns a category.
			RuleGridColumn.ItemsSource = rulesList;

			QueryCategoryRules();
			
			Grid.SetRedrawEnabled(true);
		}

		private void QueryCategoryRules()
		{
			string sql = "SELECT Column, Rule, Value, Category, RowID FROM CategoryRule ORDER BY Sequence";

			DataTable table = Globals.db.Fill(sql);

			foreach (DataRow r in table.Rows)
			{
				CategoryRuleRow newRow = new CategoryRuleRow();

				Data.Add(newRow);

				newRow.Column = (string)r["Column"];
				newRow.Rule = (string)r["Rule"];
				newRow.Value = (string)r["Value"];
				newRow.Category = (string)r["Category"];
				// A non-zero RowID marks a stored row; SaveChanges treats 0 as new and inserts it.
				newRow.RowID = (int)r["RowID"];
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			using (new CursorScope())
			{
				// Saving comes first because RunRules reads the rules back from the table.
				SaveChanges();

				CategoryRules.RunRules();

				DialogResult = true;
			}
		}

		private void SaveChanges()
		{
			// Kept rows are renumbered in grid order, so three rows with a category get Sequence
			// 1, 2 and 3.
			int sequence = 0;

			// Check existing rows for modifications
			foreach (CategoryRuleRow r in Data)
			{
				// A row without a category is neither inserted nor updated and takes no sequence
				// number.
				if (r.Category != null)
				{
					sequence++;

					// New row?
					if (r.RowID == 0)
					{
						Globals.db.Execute("INSERT INTO CategoryRule ([Column], [Rule], [Value], [Category], [Sequence]) VALUES(@p0, @p1, @p2, @p3, @p4)", r.Column, r.Rule, r.Value, r.Category, sequence);
					}
					else
					{
						Globals.db.Execute("UPDATE CategoryRule SET [Column] = @p0, [Rule] = @p1, [Value] = @p2, [Category] = @p3, [Sequence] = @p4 WHERE [RowID] = @p5", r.Column, r.Rule, r.Value, r.Category, sequence, r.RowID);
					}
				}
			}

			// Deletes run after the inserts and updates.
			foreach (int i in pendingDeletions)
			{
				Globals.db.Execute("DELETE FROM CategoryRule WHERE [RowID] = @p0", i);
			}
		}
		private void newButton_Click(object sender, RoutedEventArgs e)
		{
			Grid.Focus();
			// Puts the focus on the blank add row with its first cell in edit mode.
			Grid.MoveToAddRow();
			Grid.SetCol(0);
			Grid.SetEditing(true);
		}
		private void deleteButton_Click(object sender, RoutedEventArgs e)
		{
			// With nothing selected the button does nothing.
			if (Grid.SelectedItem == null) return;

			CategoryRuleRow row = (CategoryRuleRow)Grid.SelectedItem;

			pendingDeletions.Add(row.RowID);

			Data.Remove(row);
		}
		private void upButton_Click(object sender, RoutedEventArgs e)
		{
			Grid.Focus();

			int row = Grid.SelectedIndex;

			// Covers both no selection (-1) and the first row, which cannot move up.
			if (row < 1)
			{
				return;
			}

			MoveRow(row, row - 1);
		}
		private void downButton_Click(object sender, RoutedEventArgs e)
		{
			Grid.Focus();

			int row = Grid.SelectedIndex;

			// Stops on no selection or on the row at GetDataRowCount() - 1.
			if (row < 0 || row == (Grid.GetDataRowCount() - 1))
			{
				return;
			}

			MoveRow(row, row + 1);
		}
		private void MoveRow(int rowId1, int rowId2)
		{
			// Only the collection order changes; the new order reaches the database as Sequence on
			// close.
			Data.Move(rowId1, rowId2);
		}
		private CategoryRuleRow GetRow(int rowID)
		{
			return (CategoryRuleRow) _Grid.Items[rowID];
		}
	}
}
