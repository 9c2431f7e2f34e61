/*
 * Builds the main window's controller: it wraps the window's controls, publishes the window, a
 * View and a Database through Globals, and sends menu commands, toolbar clicks, grid events, tree
 * selection and dashboard links to handlers that work through the View and the Database. Every
 * grid change follows the same path: the row is written, the balance of its account is recomputed
 * with UpdateBalance, and the View's totals are refreshed. A tree selection change first cancels
 * the edit in progress, then commits pending changes, then switches the View. Window placement is
 * read when the window's source is initialized and saved while it closes. The database is disposed
 * only after the window has closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace Nortetro.FinanceExplorer
{
    internal partial class MainWindow
    {
        /// <summary>
        /// Wrappers over the named controls, created in the constructor before any handler is
        /// attached; the handlers use these, not the raw controls.
        /// </summary>
        public MLTreeView TreeView;
        public NordeNex Grid;
        public MLStatusBar StatusBar;
        public MLDashboard Dashboard;
        /// <summary>
        /// Holds the current view, period and year; the same instance is published as Globals.View.
        /// </summary>
        View view;
        /// <summary>
        /// Set by OnGridBeforeDelete and read by Grid_AfterDelete; it stays null unless an account
        /// row is being deleted.
        /// </summary>
        TreeViewItem deleteNode; // node to delete when the delete operation is performed on the database
		
		/// <summary>
		/// The order of steps matters: the wrappers and Globals must exist before the View builds
		/// its tree, and the grid and tree handlers are attached only after the first SetView.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
		
			TreeView = new MLTreeView( _TreeView );
			StatusBar = new MLStatusBar( _StatusBar );
			Dashboard = new MLDashboard( _Dashboard );
			Grid = new NordeNex( _Grid, this.txtTotal1, this.txtTotal2 );
		
			// The year spinner is limited to 1900 through 3000.
			txtYear.Minimum = 1900;
			txtYear.Maximum = 3000;
		
			Globals.frmController = this;
			view = new View();
			Globals.View = view;
			Globals.db = new Database();
			
			// Period and year are set inside a SetHoldRefresh(true)/SetHoldRefresh(false) bracket.
			// backTool_Click uses the same bracket when both values change together.
			view.SetHoldRefresh(true);
			view.SetPeriod(DateTime.Now.Month);
			view.SetYear(DateTime.Now.Year);
			view.BuildTree();
			view.SetView(Views.Home);
			view.SetHoldRefresh(false);
			
			// copy previous budget if it doesn't exist
			if(!Globals.db.RowExists("Budget", "Year = @p0 and Period = @p1", view.GetYear(), view.GetPeriod()))
			{
				// With year Y and period 3 and no Budget rows for them, CopyBudget is asked to
				// fill Y/3. When rows already exist, nothing is copied.
				Globals.db.CopyBudget( view.GetYear(), view.GetPeriod() );
			}
		
			// This runs synchronously during construction, and it contacts the server at most once
			// every seven days.
			CheckForUpdates();
			
			Grid.BeforeDelete += Grid_BeforeDelete;
			Grid.AfterDelete += Grid_AfterDelete;
			Grid.BeforeUpdate += Grid_BeforeUpdate;
			Grid.AfterUpdate += Grid_AfterUpdate;
			Grid.ToolTipOpening += Grid_ToolTipOpening;
			Grid.FetchGroupFooterValue += Grid_FetchGroupFooterValue;
			
			TreeView.SelectedItemChanging += TreeView_SelectedItemChanging;
			TreeView.SelectedItemChanged += TreeView_SelectedItemChanged;
			
			// The root node is selected and the window title is taken from it, so SetWindowTitle
			// always has a selected item.
			TreeView.SelectItem(TreeView.GetRootItem(), false);
			TreeView.Focus();
			SetWindowTitle();
        }
        
        void Grid_BeforeDelete(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The deletion is cancelled exactly when OnGridBeforeDelete returns false, which
			// happens when the user answers No.
			e.Cancel = !OnGridBeforeDelete();
		}

		/// <summary>
		/// Recomputes the balance of the account the deleted row belonged to and refreshes the
		/// totals. It then removes the tree node that OnGridBeforeDelete recorded.
		/// </summary>
		void Grid_AfterDelete(NordeNex sender, DataRow row)
		{
			string table = row.Table.TableName;
			
			Globals.db.UpdateBalance(table, Database.GetAccountID(row));
			view.RefreshTotals();
			
			if(deleteNode != null)
			{
				TreeViewItem parentNode = TreeView.GetParentItem(deleteNode);
				// If the account was its group's only child, the whole group node is removed, so
				// no empty group is left in the tree.
				if(TreeView.GetChildrenCount(parentNode) == 1)
				{
					deleteNode = parentNode;
				}
				
				TreeView.DeleteItem(deleteNode);
			}
		}
		
		/// <summary>
		/// The database row is deleted here, before the grid finishes its own delete.
		/// Grid.IsFocused is passed along to DeleteRow.
		/// </summary>
		bool OnGridBeforeDelete()
		{
			// prompt user
			if(ShouldCancelDeletion())
			{
				deleteNode = null;
				return false;
			}
			
			Globals.db.DeleteRow(view.GetView(), Grid.IsFocused);
			
			if(view.GetView() == Views.Account)
			{
				// In the Account view the node is found by the same (view, sequence) tag that the
				// tree was built with.
				Tag tag = new Tag(View.ViewFromAccountType(view.GetAccountType()), view.GetAccountSequence());
				deleteNode = TreeView.GetNode(tag);
			}
			else
			{
				deleteNode = null;
			}
			
			return true;
		}
		
		/// <summary>
		/// The edit, selection and focus handlers all call EnableDisable, so menu and toolbar state
		/// follows the grid.
		/// </summary>
		void Grid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			view.EnableDisable();
		}
		
		/// <summary>
		/// Recomputes the columns that depend on the edited cell. The columns are addressed by
		/// position, so reordering the grid's columns breaks this handler.
		/// </summary>
		void Grid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			view.EnableDisable();

			decimal newValue;
			
			// recount balance remaining
			if(view.GetView() == Views.Budget)
			{
				if(Grid.GetBindingPath(e.Column) == "Amount")
				{
					// The value is read from the editing element, because the edit has not been
					// committed to the cell yet. Example: the actual sum is 250 and the user types
					// 100, so the difference becomes 150.
					if(decimal.TryParse(Grid.GetScreenValue(e.EditingElement), out newValue))
					{
						decimal amountTotal = Grid.GetCellValueDecimal(COL_BUDGET.Actual);
						Grid.SetCellValue(COL_BUDGET.Difference, amountTotal - newValue);
					}
				}
			}
			else if(view.GetView() == Views.Investment)
			{
				// The total is set only when both inputs are present. Example: a last price of 10
				// and a quantity of 12.5 give a total of 125.
				if(!Grid.IsCellValueNull(COL_INVESTMENT.LastPrice) && !Grid.IsCellValueNull(COL_INVESTMENT.Quantity))
				{	// set new total
					Grid.SetCellValue(COL_INVESTMENT.Total, Grid.GetCellValueDecimal(COL_INVESTMENT.LastPrice) * Grid.GetCellValueDecimal(COL_INVESTMENT.Quantity));
				}
			}
		}
		
		/// <summary>
		/// This follows the same balance-and-totals path as a delete. An edit to the Account table
		/// also rebuilds the tree, which lists the accounts.
		/// </summary>
		void Grid_AfterUpdate(NordeNex sender, DataRow row)
		{
			string table = row.Table.TableName;
			
			Globals.db.UpdateBalance(table, Database.GetAccountID(row));
			view.RefreshTotals();
			
			if(table == "Account")
			{
				view.RefreshTree();
			}
		}
		
		void Grid_BeforeUpdate(NordeNex sender)
		{
			if(view.GetView() == Views.Trans)
			{
				// A non-empty category of a transaction that is not yet in the category column's
				// value list is added to it before the row is saved.
				if(Grid.GetCellValueString(COL_TRANS.Category) != "" && !Grid.ValueItemExists(COL_TRANS.Category))
				{
					Grid.AddValueItem(COL_TRANS.Category, Grid.GetCellValueString(COL_TRANS.Category));
				}
			}
		}
		
		/// <summary>
		/// For a budget row, the text lists every transaction in the current year and period whose
		/// category equals the row's category. Only accounts with BudgetInclude set count. In
		/// every other view the text stays empty.
		/// </summary>
		void Grid_ToolTipOpening(NordeNex sender, DataRow row, out string text)
		{
			text = "";
			
			if(view.GetView() == Views.Budget)
			{
				// get all of the transactions that went into the monthly total
				DataTable table = Globals.db.Fill("SELECT PostDate, Trans.Description, Amount FROM Account INNER JOIN Trans ON Account.AccountID = Trans.AccountID WHERE Account.BudgetInclude = true AND Year = @p0 AND Period = @p1 AND Trans.Category = @p2", view.GetYear(), view.GetPeriod(), row[COL_BUDGET.Category]);
				text = "Number of transactions: " + table.Rows.Count;
				foreach(DataRow trans in table.Rows)
				{
					text += "\n\nDate: " + DateTimeToString(trans["PostDate"]);
                    text += "\nDescription: " + Database.GetString(trans["Description"]);
                    text += "\nAmount: " + currency.Format((decimal)trans["Amount"]);
				}
			}
		}
		
		/// <summary>
		/// The Budgeted column shows the group's budgeted sum. Every other column shows the sum of
		/// actual transactions joined to the budget by category, year and period, and an empty sum
		/// there becomes 0.
		/// </summary>
		void Grid_FetchGroupFooterValue(NordeNex sender, int columnID, string groupingValue, out object value)
		{
			if(columnID == (int)Column.Budgeted)
			{
				DataTable table = Globals.db.Fill("SELECT SUM(Amount) AS TotAmount FROM Budget WHERE Year = @p0 AND Period = @p1 AND CategoryGroup = @p2", view.GetYear(), view.GetPeriod(), groupingValue);
				value = table.Rows[0]["TotAmount"];
			}
			else
			{
				DataTable table = Globals.db.Fill("SELECT SUM(Trans.Amount) AS TotAmount FROM Account INNER JOIN (Budget INNER JOIN Trans ON Budget.Category = Trans.Category AND Budget.Year = Trans.Year AND Budget.Period = Trans.Period) ON Account.AccountID = Trans.AccountID WHERE Account.BudgetInclude = true AND Trans.Year = @p0 AND Trans.Period = @p1 AND CategoryGroup = @p2", view.GetYear(), view.GetPeriod(), groupingValue);
				value = table.Rows[0]["TotAmount"] == DBNull.Value ? 0 : table.Rows[0]["TotAmount"];
			}
		}
		
		void Grid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			view.EnableDisable();
		}
		
		void Grid_GotFocus(object sender, RoutedEventArgs e)
		{
			view.EnableDisable();
		}
		
		void OnCopyPreviousBudget()
		{
			// Copies into the period currently shown. It then calls SetHoldRefresh(false), which
			// applies any refresh being held.
			Globals.db.CopyBudget(view.GetYear(), view.GetPeriod());
			view.SetHoldRefresh(false);
		}
		
		void OnMoveToNextMonth()
		{
			// The row's Sequence and SubSequence identify the transaction. The last argument
			// shifts it by one month forward, or by -1 back. Requery reloads the grid and the
			// totals follow.
			Globals.db.MoveMonth(Grid.GetCellValueInt(COL_TRANS.Sequence), Grid.GetCellValueInt(COL_TRANS.SubSequence), 1);
			Grid.Requery(0);
			view.RefreshTotals();
		}

		void OnMoveToPreviousMonth()
		{
			Globals.db.MoveMonth(Grid.GetCellValueInt(COL_TRANS.Sequence), Grid.GetCellValueInt(COL_TRANS.SubSequence), -1);
			Grid.Requery(0);
			view.RefreshTotals();
		}
		
		void OnSplitTransaction()
		{
			decimal split1;
            decimal split2;
			
			// The dialog is given the row's amount and description, and returns the
			// two parts. Pending edits are committed before the database split; if that commit
			// fails, nothing is split.
			if(frmSplit.Split(Grid.GetCellValueDecimal(COL_TRANS.Amount), Grid.GetCellValueString(COL_TRANS.Description), out split1, out split2))
			{
				if(!Grid.AcceptChanges())
				{
					return;
				}

				Globals.db.SplitTransaction(Grid.GetCellValueInt(COL_TRANS.Sequence), Grid.GetCellValueInt(COL_TRANS.SubSequence), split1, split2);
				Grid.Requery(1);
			}
		}

		void OnPrint()
		{
			// Views with a grid print the grid; the others print their report.
			if(view.ViewHasGrid())
			{
				Grid.Print();
			}
			else
			{
				view.Report.Print();
			}
		}

		void OnOptions()
		{
			// Both dialogs are modal, and the view is refreshed afterwards so that changed options
			// or rules are shown.
			frmOptions dlg = new frmOptions(this);
			dlg.ShowDialog();
			view.Refresh();
		}
		
		void OnCategoryRules()
		{
			CategoryDialog dlg = new CategoryDialog(this);
			dlg.ShowDialog();
			view.Refresh();
		}
		
		/// <summary>
		/// The help handlers only open fixed web pages through Util.OpenWebPage.
		/// </summary>
		void OnHelpTopics()
		{
			Util.OpenWebPage( "http://www.vendor.example/financeexplorer/help" );
		}
		
		void OnNortetroOnTheWeb()
		{
			Util.OpenWebPage( "http://www.vendor.example" );
		}
		
		void OpenForum()
		{
			Util.OpenWebPage("http://www.vendor.example/forum");
		}
		
		void OnOnlineTutorial()
		{
			Util.OpenWebPage( "http://www.vendor.example/financeexplorer/tutorial" );
		}
		
		void OnCheckForUpdates()
		{
			// The running file version is sent as the version query value.
			Util.OpenWebPage( "http://www.vendor.example/financeexplorer/checkforupdates.html?version=" + Util.GetFileVersion() );
		}
		
		void OnDonate()
		{
			Util.OpenWebPage( "http://www.vendor.example/donate.html" );
		}
		
		/// <summary>
		/// Nothing happens unless the grid has focus. The edit is cancelled and a Delete key is
		/// sent, so the row is removed by the grid's own Delete key handling.
		/// </summary>
		void OnDeleteRecord()
		{
			if(Grid.IsFocused)
			{
                Grid.CancelEdit();
                WpfHelper.SendKey( Key.Delete );
			}
		}
		
		/// <summary>
		/// Pending edits must commit first; if they don't, no new row is started. The new row opens
		/// in edit mode at column 0.
		/// </summary>
		void OnNew()
		{
			if(!Grid.AcceptChanges())
			{
				return;
			}
			
			Grid.Focus();
			Grid.MoveToAddRow();
			Grid.SetCol(0);
			Grid.SetEditing(true);			
		}
		
		void OnImport()
		{
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.Filter = "All Financial Files|*.ofx;*.qfx;*.ofc;*.qif|All Files|*.*";
			dlg.Title = "Import";

			if(dlg.ShowDialog(this) == true)
			{
				// Category rules run right after the import, so newly imported transactions are
				// categorized before they are shown.
				Importer.Import(dlg.FileName);
				CategoryRules.RunRules();
				view.Refresh();
				TreeView.GetSelectedItem().BringIntoView();
			}
		}
		
		void OnExport()
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.DefaultExt = "ofx";
			dlg.Filter = "Open Financial Exchange|*.ofx|CSV (Comma delimited)|*.csv";
			dlg.Title = "Export";
			
			if(dlg.ShowDialog(this) == true)
			{
				string fileName = dlg.FileName;
				// The extension alone chooses the format, without regard to case: "x.CSV" is
				// exported as CSV, while "x.txt" is exported as OFX.
				if(Path.GetExtension(fileName).Equals(".csv", StringComparison.OrdinalIgnoreCase))
				{
					Export.ExportCsv(fileName);
				}
				else
				{
					Export.ExportOfx(fileName);
				}
			}		
		}
		
		void OnAbout()
		{
			frmAbout dlg = new frmAbout(this);
			dlg.ShowDialog();
		}
		
		/// <summary>
		/// The status text and wait cursor are restored when their using scopes end, even after an
		/// exception.
		/// </summary>
		void OnUpdateQuotes()
		{
			using(new StatusScope("Updating quotes..."))
			{
				try
				{					
					using(new CursorScope())
					{
						clsStockQuote stockQuote = new clsStockQuote();				
						
						DataTable table = Globals.db.Fill("SELECT StockSymbol FROM Investment");
                        foreach (DataRow row in table.Rows)
                        {
                            string symbol = Database.GetString(row["StockSymbol"]);
                            stockQuote.SetSymbol(symbol);
							// Symbols whose change reads "N/A" are skipped. For the rest,
							// LastPrice is set to the quote and Total to the quote times Quantity.
							if(stockQuote.GetChange() != "N/A")
							{
								Globals.db.Execute("UPDATE Investment SET LastPrice = @p0, Total = @p0 * Quantity WHERE StockSymbol = @p1", stockQuote.GetQuote(), symbol);
							}
						}
					}
				} 
				catch(Exception e)
				{
					// An exception stops the loop where it occurs. Rows updated before it keep
					// their new prices, and the balance step below still runs.
					MessageBox("Unable to update quotes.", MessageBoxImage.Exclamation);
					Log.Write(e);
				}
				
				// update account balance based on new data
				DataTable tableInvestment = Globals.db.Fill("SELECT AccountID, Type FROM Account WHERE Type = 'Investment'");
                foreach (DataRow row in tableInvestment.Rows)
                {
                    // Every account of type Investment gets its balance recomputed, whether or not
                    // its quotes changed.
                    Globals.db.UpdateBalance("Investment", (string)row["AccountID"]);
                }
				
				// refresh grid and dashboard
				if(view.GetView() == Views.Investment)
				{
					view.Refresh();
				}
				
				if(view.GetView() == Views.Home)
				{
				   Dashboard.Refresh();
				}
			}
		}
		
		void OnLink()
		{
			// Pending edits are committed first; if the commit fails, no page is opened.
			if(!Grid.AcceptChanges())
			{
				return;
			}
			
			string url = Util.GetSetting("BankUrl", "Settings");
			if(String.IsNullOrEmpty(url))
			{
				MessageBox("You have not yet set your bank's URL, please do so from Tools|Options...", MessageBoxImage.Exclamation);
				return;
			}
			
			if(!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
			    url = "http://" + url;
			}
	
			Util.OpenWebPage(url);
		}
		
		void Window_SourceInitialized(object sender, EventArgs e)
        {
			// Expects four integers, in the order that Window_Closing saves them: left, top, right
			// and bottom. Any other count falls back to 0, 0, 800, 489.
			var placement = Util.GetSettingInts("Placement");
			if(placement.Length == 4)
			{
				WindowPlacement.Set(this, placement[0], placement[1], placement[2], placement[3]);
			}
			else
			{
				WindowPlacement.Set(this, 0, 0, 800, 489);
			}
		}
		
		void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// TryAcceptChanges does not cancel the close, so edits that fail to commit are
			// dropped.
			Grid.TryAcceptChanges();

			int left, top, right, bottom;
			WindowPlacement.Get(this, out left, out top, out right, out bottom);

			List<int> placement = new List<int>(4);
			placement.Add(left);
			placement.Add(top);
			placement.Add(right);
			placement.Add(bottom);

			Util.SetSetting("Placement", placement);
			
			view.PersistColWidths();
		}
		
		/// <summary>
		/// This runs after Window_Closing has saved everything, so nothing uses the database once
		/// it is disposed.
		/// </summary>
		void Window_Closed(object sender, EventArgs e)
		{
			Globals.db.Dispose();
		}
		
		void cmbPeriod_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is zero-based and periods run from 1 to 12, so January (index 0)
			// becomes period 1.
			view.SetPeriod(cmbPeriod.SelectedIndex + 1);
		}
		
		// OnValueChanged not OnSpinned, only update View when user stops toggling
		void txtYear_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
		{
			view.SetYear(txtYear.Value);
		}
		
		void TreeView_GotFocus(object sender, RoutedEventArgs e)
		{
			view.EnableDisable();
		}
		
		/// <summary>
		/// The edit in progress is cancelled before the selection moves. The Changed handler then
		/// commits only what was already committed to the row.
		/// </summary>
		void TreeView_SelectedItemChanging(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Grid.CancelEdit();			
		}
		
		void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// The result of AcceptChanges is ignored here, so the view still switches even if the
			// commit fails.
			Grid.AcceptChanges();

			TreeViewItem newItem = TreeView.GetSelectedItem();
			
			// update window title
			SetWindowTitle();
			
			// The new node's tag gives the view to show.
			view.SetView(TreeView.GetNodeTag(newItem).ViewID);
		}
		
		/// <summary>
		/// Only event: links are handled here. They are cancelled so the browser stays on the
		/// dashboard, the host names the action, and the query holds positional arguments. Example:
		/// a query of "?Checking&amp;3" is URL-decoded and then split on '&amp;' into ["Checking",
		/// "3"]. Host names are compared without regard to case.
		/// </summary>
		void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			if(e.Uri == null)
				return;
			
			if(e.Uri.Scheme != "event") // e.g., event://updateQuotes
				return;
			
			e.Cancel = true;
			string host = e.Uri.Host;
			// extract querystring
			string[] args = !String.IsNullOrEmpty(e.Uri.Query) ? HttpUtility.UrlDecode(e.Uri.Query.Substring(1)).Split('&') : null;
			
			if(String.Equals(host, "importTransactions", StringComparison.OrdinalIgnoreCase))
			{
				OnImport();
			}
			else if(String.Equals(host, "updateQuotes", StringComparison.OrdinalIgnoreCase))	
			{
				OnUpdateQuotes();
			}
			else if(String.Equals(host, "addAccount", StringComparison.OrdinalIgnoreCase))
			{
				// args[0] is used as both the node label and its tag key. A missing node is
				// created under the root before it is selected and a new row is started.
				TreeViewItem node = TreeView.GetNode(new Tag(Views.Account, args[0]));
				if(node == null)
				{
					node = TreeView.AddNode(args[0], new Tag(Views.Account, args[0]), TreeView.GetRootItem());
				}
				TreeView.SelectItem(node);
				OnNew();
			}
			else if(String.Equals(host, "gotoBudget", StringComparison.OrdinalIgnoreCase))
			{
				TreeView.SelectItem(TreeView.GetNode(new Tag(Views.Budget, "")));
			}
			else if(String.Equals(host, "gotoBankWS", StringComparison.OrdinalIgnoreCase))
			{
				OnLink();
			}
			else if(String.Equals(host, "gotoNortetroWS", StringComparison.OrdinalIgnoreCase))
			{
				OnNortetroOnTheWeb();
			}
			else if(String.Equals(host, "gotoForum", StringComparison.OrdinalIgnoreCase))
			{
				OpenForum();
			}
            else if (String.Equals(host, "gotoTutorial", StringComparison.OrdinalIgnoreCase))
            {
                OnOnlineTutorial();
            }			
			else if(String.Equals(host, "checkForUpdates", StringComparison.OrdinalIgnoreCase))
			{
				OnCheckForUpdates();
			}		
			else if(String.Equals(host, "donate", StringComparison.OrdinalIgnoreCase))
			{
				OnDonate();
			}
			else if(String.Equals(host, "selectAccount", StringComparison.OrdinalIgnoreCase))
			{
				// args[0] is an account type, which is mapped to its view, and args[1] is the
				// account sequence.
				Tag tag = new Tag(View.ViewFromAccountType(args[0]), args[1]);
				TreeViewItem node = TreeView.GetNode(tag);
				TreeView.SelectItem(node);
				Grid.Focus();
			}
			else if(String.Equals(host, "Preview", StringComparison.OrdinalIgnoreCase))
			{
				view.Report.Preview(args);
			}
			else if(String.Equals(host, "Report_Transactions_Parameters", StringComparison.OrdinalIgnoreCase))
			{
				TreeViewItem node = TreeView.GetNode(new Tag(Views.Report, "Transactions"));
				// Selecting the node that is already selected raises no change, so in that case
				// the view is refreshed directly.
				if(TreeView.GetSelectedItem() == node)
				{
					view.Refresh();
				}
				else
				{
					TreeView.SelectItem(node);
				}
			}
		}
		
		void favouriteTool_Click(object sender, RoutedEventArgs e)
		{
			OnLink();
		}
		
		/// <summary>
		/// Steps back one month and wraps the year: period 1 of year Y becomes period 12 of Y-1.
		/// Pending edits must commit first.
		/// </summary>
		void backTool_Click(object sender, RoutedEventArgs e)
		{
			// OnSpinning event bypassed (requires focus to change), so update transactions when button is clicked
			if(!Grid.AcceptChanges())
			{
				return;
			}
			
			view.SetHoldRefresh(true);
			if(view.GetPeriod() == 1)
			{
				view.SetPeriod(12);
				view.SetYear(view.GetYear() - 1);
			}
			else
			{
				view.SetPeriod(view.GetPeriod() - 1);
			}
			view.SetHoldRefresh( false);
		}
		
		/// <summary>
		/// Steps forward one month: period 12 of year Y becomes period 1 of Y+1. Otherwise the
		/// period simply goes up by one.
		/// </summary>
		void forwardTool_Click(object sender, RoutedEventArgs e)
		{
			// OnSpinning event bypassed (requires focus to change), so update transactions when button is clicked
			if(!Grid.AcceptChanges())
			{
				return;
			}
			
			view.SetHoldRefresh(true);
			if(view.GetPeriod() == 12)
			{
				view.SetPeriod(1);
				view.SetYear(view.GetYear() + 1);
			}
			else
			{
				view.SetPeriod(view.GetPeriod() + 1);
			}
			view.SetHoldRefresh(false);
		}
		
		void txtYear_Spinned(object sender, EventArgs e)
		{
			// Commits pending grid edits before the year changes.
			Grid.AcceptChanges();
		}
		
		/// <summary>
		/// The quote update runs only once the window has rendered, and only if the
		/// UpdateQuotesOnStartup setting is true.
		/// </summary>
		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);
			
			if(Util.GetSettingBool("UpdateQuotesOnStartup"))
			{
				OnUpdateQuotes();
			}
		}
		
		// utility
		static string DateTimeToString(object dateTime)
		{
			if(dateTime == DBNull.Value)
			{
				return "";
			}
			
			return ((DateTime)dateTime).ToString("d");
		}
		
		void SetWindowTitle()
		{
			this.Title = TreeView.GetSelectedItem().Header + " - Nortetro Finance Explorer";
		}
		
		/// <summary>
		/// On the very first run the check date is only recorded, and no check is made. After that
		/// a check runs only when the last one is more than seven days old: a check three days ago
		/// returns at once, one eight days ago checks again.
		/// </summary>
		void CheckForUpdates()
		{
			// check for updates automatically every 7 days
			string lastUpdateCheck = Util.GetSetting("LastUpdateCheck", "Settings");
			if(lastUpdateCheck == "")
			{
				// The date is stored as yyyy-MM-dd in the invariant culture, which is the form
				// ParseISO reads back.
				Util.SetSetting("LastUpdateCheck", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "Settings");
				return;
			}
			else
			{
				TimeSpan days = new TimeSpan(7, 0, 0, 0);
				if(DateTimeExtensions.ParseISO(lastUpdateCheck) >= DateTime.Now - days)
				{
					return;
				}
			}
			
			CAutoUpdater up = new CAutoUpdater();
			CAutoUpdater.ErrorType error = up.CheckForUpdate("http://www.vendor.example/financeexplorer/");
			
			// update last check date
			if(error == CAutoUpdater.ErrorType.Success || error == CAutoUpdater.ErrorType.UpdateNotRequired)
			{
				Util.SetSetting("LastUpdateCheck", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "Settings");
			}
			
			// prompt user
			if(error == CAutoUpdater.ErrorType.Success)
			{
				if(MessageBox("An update is available, would you like to download it now?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
				{
					OnCheckForUpdates();
				}
			}
		}
		
        /// <summary>
        /// Returns true only when the user answers No.
        /// </summary>
        bool ShouldCancelDeletion()
        {
            if(MessageBox("Are you sure you want to delete this record?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return true;
            }
            
            return false;
        }

		// USER INTERFACE

		public void MessageBox(string messageBoxText, MessageBoxImage icon)
		{
			MessageBox(messageBoxText, MessageBoxButton.OK, icon);
		}

		/// <summary>
		/// Every message is owned by this window and carries the same fixed caption.
		/// </summary>
		public MessageBoxResult MessageBox(string messageBoxText, MessageBoxButton button, MessageBoxImage icon)
		{
			return System.Windows.MessageBox.Show(this, messageBoxText, "Nortetro Finance Explorer", button, icon);
		}

        /// <summary>
        /// Every CanExecute handler sets true, so each command is always available, and each
        /// Executed handler calls the matching On... method or Close.
        /// </summary>
        private void ImportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ImportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnImport();
        }

        private void ExportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnExport();
        }

        private void PrintCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PrintCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnPrint();
        }

        private void ExitCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExitCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void NewRecordCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void NewRecordCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnNew();
        }
        
        private void DeleteRecordCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void DeleteRecordCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnDeleteRecord();
        }

        private void CopyPreviousBudgetCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CopyPreviousBudgetCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnCopyPreviousBudget();
        }

        private void SplitTransactionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SplitTransactionCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnSplitTransaction();
        }

        private void UpdateQuotesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void UpdateQuotesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnUpdateQuotes();
        }

        private void AboutCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AboutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnAbout();
        }

        private void MoveToPreviousMonthCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MoveToPreviousMonthCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnMoveToPreviousMonth();
        }

        private void MoveToNextMonthCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MoveToNextMonthCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnMoveToNextMonth();
        }
        
        private void CategoryRulesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CategoryRulesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnCategoryRules();
        }

        private void OptionsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnOptions();
        }

        private void HelpTopicsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void HelpTopicsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnHelpTopics();
        }

        private void NortetroOnTheWebCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void NortetroOnTheWebCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnNortetroOnTheWeb();
        }

        private void OnlineTutorialCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OnlineTutorialCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnOnlineTutorial();
        }

        private void CheckForUpdatesCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CheckForUpdatesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnCheckForUpdates();
        }

        private void DonateCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void DonateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnDonate();
        }
    }
}
