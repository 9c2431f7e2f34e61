/*
 * Options dialog for the bank URL, the update-quotes-on-startup flag and, for each Bank, Cash or
 * Credit Card account, whether it counts in the budget. Values are loaded when the dialog opens.
 * Only the OK handler writes them back, storing both settings and each account's BudgetInclude.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Nortetro.FinanceExplorer
{
	/// <summary>
	/// Interaction logic for frmOptions.xaml
	/// </summary>
	partial class frmOptions : Window
	{
		public ObservableCollection<IncludeAccounts> IncludeAccounts { get; } = new ObservableCollection<IncludeAccounts>();

		public frmOptions(Window parent) 
		{
            Owner = parent;
            InitializeComponent();
			OnInitDialog();
		}
		private void OnInitDialog()
		{
			txtBankUrl.Text = Util.GetSetting("BankUrl", "Settings");
			updateQuotesOnStartup.IsChecked = Util.GetSettingBool("UpdateQuotesOnStartup");

			// Fetch data for accounts to include in budget
			string sql = "select BudgetInclude, Description, AccountID from Account where Type in ('Bank','Cash','Credit Card')";

			DataTable incTable = Globals.db.Fill(sql);

			foreach (DataRow incRow in incTable.Rows)
			{
				IncludeAccounts newRow = new IncludeAccounts();

				IncludeAccounts.Add(newRow);

				newRow.BudgetInclude = (bool)incRow["BudgetInclude"];
				newRow.Description = (string)incRow["Description"];
				newRow.AccountID = (string)incRow["AccountID"];
}

// The source is assigned after the collection has been filled.
Grid.ItemsSource = IncludeAccounts;
}

private void btnOK_Click(object sender, RoutedEventArgs e)
{
Util.SetSetting("BankUrl", txtBankUrl.Text, "Settings");
// IsChecked.Value throws if the checkbox is left in the null (indeterminate) state.
Util.SetSetting("UpdateQuotesOnStartup", updateQuotesOnStartup.IsChecked.Value);

foreach (IncludeAccounts r in IncludeAccounts)
{
	// The NOT BudgetInclude = @p0 clause makes the update touch only accounts whose flag was
	// changed.
	Globals.db.Execute("UPDATE Account SET BudgetInclude = @p0 WHERE AccountID = @p1 AND NOT BudgetInclude = @p0", r.BudgetInclude, r.AccountID);
}

DialogResult = true;
}
}
}
