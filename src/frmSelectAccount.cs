/*
 * The static Select method shows this dialog so the user can create a new account (option 0) or
 * choose an existing one by description (option 1). The static fields mAccountID and
 * mAccountPassed carry state between Select and the OK handler, so only one dialog can use them at
 * a time. A non-empty ID passed in is used for the new account or given to the chosen one, and the
 * ref argument is left unchanged. An empty ID instead receives the new or chosen account's ID.
 * Select returns true only when OK closes the dialog.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// Interaction logic for frmSelectAccount.xaml
    /// </summary>
	public partial class frmSelectAccount : Window
	{
		private static string mAccountID;
		private static bool mAccountPassed;

		private frmSelectAccount(Window parent) 
		{
            Owner = parent;
            InitializeComponent();
			optAccount_0.IsChecked = true;

			// Populate combo box with account names
			foreach (DataRow dr in Globals.db.Fill("SELECT Description FROM Account").Rows)
			{
				cmbAccountID.Items.Add((string)dr["Description"]);
			}

			cmbAccountType.SelectedIndex = 0;

			if (cmbAccountID.Items.Count > 0)
			{
				cmbAccountID.SelectedIndex = 0;
			}
			else
			{
				// With no accounts, only the create option is left.
				optAccount_1.IsEnabled = false;
			}
		}

		public static bool Select(ref string accountID) 
		{
			mAccountID = accountID;
			// Only "" counts as no ID; a null argument is treated as passed.
			mAccountPassed = (accountID != "");

			frmSelectAccount f = new frmSelectAccount(Globals.frmController);

			if (f.ShowDialog() == true)
			{
				if (! mAccountPassed)
				{
					accountID = mAccountID;
				}

				return true;
			}

			return false;
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			if (optAccount_0.IsChecked == true)
			{
				if (txtDescription.Text == "")
				{
					Globals.frmController.MessageBox("You must enter an account description.", MessageBoxImage.Hand);
					txtDescription.Focus();
					return;
				}

				if (!mAccountPassed)
				{
					// Without a passed ID, a free default name is made up as the key.
					mAccountID = getNewAccountID();
				}

				Globals.db.Execute("INSERT INTO Account (AccountID, Description, Type) VALUES(@p0, @p1, @p2)", mAccountID, txtDescription.Text, cmbAccountType.Text);
				Globals.View.RefreshTree();
			}
			else
			{
				if (!mAccountPassed)
				{
					mAccountID = (string)Globals.db.FindRow("SELECT AccountID FROM Account WHERE Description = @p0", cmbAccountID.Text)["AccountID"];
				}
				else
				{
					// Rekeys the chosen account to the passed ID.
					Globals.db.Execute("UPDATE Account SET AccountID = @p0 WHERE Description = @p1", mAccountID, cmbAccountID.Text);
					Globals.View.RefreshTree();
				}
			}

			DialogResult = true;
		}
		private void OnOptAccountSelected()
		{
			if (optAccount_0.IsChecked == true)
			{
				cmbAccountType.IsEnabled = true;
				txtDescription.IsEnabled = true;
				cmbAccountID.IsEnabled = false;
			}
			else
			{
				cmbAccountType.IsEnabled = false;
				txtDescription.IsEnabled = false;
				cmbAccountID.IsEnabled = true;
			}
		}
		private string getNewAccountID()
		{
			string accountID;
			// For example, if "New Account" and "New Account (2)" already exist, this returns "New
			// Account (3)"; the loop has no upper limit.
			int i = 1;

			// Lookup AccountID, append " (2)" to new account ID and lookup again until new ID is not found
			while (true)
			{
				accountID = "New Account";

				if (i > 1)
				{
					accountID += " (" + i.ToString(CultureInfo.InvariantCulture) + ")";
				}

				if (! Globals.db.RowExists("Account", "AccountID = @p0", accountID))
				{
					return accountID;
				}
			i++;
			}
		}
		private void optAccount_0_Checked(object sender, RoutedEventArgs e)
		{
			OnOptAccountSelected();
		}

		private void optAccount_1_Checked(object sender, RoutedEventArgs e)
		{
			OnOptAccountSelected();
		}
	}
}
