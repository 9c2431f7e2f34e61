/*
 * Shared constants and global state for the finance explorer: string names for tables and account
 * kinds, integer column positions for each table's grid, enums for views and file formats, a
 * struct describing a categorization rule, and static references to the main window, view and
 * database. The column classes number their positions from 0, with calculated or hidden columns
 * after the stored ones, and the Column enum reuses two budget positions as its values.
 */
using System.Windows.Controls;
using System.Windows;

namespace Nortetro.FinanceExplorer
{
    internal static class TableName
    {
        public const string Budget = "Budget";
        public const string Account = "Account";
        public const string Trans = "Trans";
        public const string Investment = "Investment";
        public const string Loan = "Loan";
    }

    internal static class AccountType
    {
        public const string Bank = "Bank";
        public const string Cash = "Cash";
        public const string CreditCard = "Credit Card";
        public const string Investment = "Investment";
        public const string Loan = "Loan";
    }

    /// <summary>
    /// UNKNOWN is declared first, so its value 0 is what a default or unassigned FileType holds.
    /// </summary>
    internal enum FileType { UNKNOWN, OFX_2, OFX_1, QIF }

    #region Column mapping constants

    internal static class COL_BUDGET
    {
        public const int Category = 0;
        public const int Budgeted = 1;
        public const int Sequence = 2;
        public const int Year = 3;
        public const int Period = 4;
        public const int Group = 5;

        // calculated columns
        public const int Actual = 6;
        /// <summary>
        /// The stored budget columns take positions 0 to 5, so the calculated Actual and Difference
        /// follow at 6 and 7.
        /// </summary>
        public const int Difference = 7;
    }

    internal static class COL_ACCOUNT
    {
        public const int Description = 0;
        public const int AccountId = 1;
        public const int OpeningBalance = 2;
        public const int TotBalance = 3;
        public const int Sequence = 4;
        public const int Type = 5;
        public const int CurrentBalance = 6;        
    }

    internal static class COL_TRANS
    {
        /// <summary>
        /// The visible transaction columns take positions 0 to 5, and the hidden ones continue from
        /// 6 to 11.
        /// </summary>
        public const int PostDate = 0;
        public const int Description = 1;
        public const int Amount = 2;
        public const int CheckId = 3;
        public const int Category = 4;
        public const int Notes = 5;

        // hidden columns
        public const int AccountId = 6;
        public const int Year = 7;
        public const int Period = 8;
        public const int FitId = 9;
        public const int Sequence = 10;
        public const int SubSequence = 11;
    }

    internal static class COL_INVESTMENT
    {
        public const int Symbol = 0;
        public const int Name = 1;
        public const int PurchaseDate = 2;
        public const int PurchasePrice = 3;
        public const int Quantity = 4;
        public const int LastPrice = 5;
        public const int Total = 6;
        public const int AccountId = 7;
        public const int Sequence = 8;
    }

    internal static class COL_LOAN
    {
        public const int Description = 0;
        public const int Original = 1;
        public const int Paid = 2;
        public const int Interest = 3;
        public const int AccountId = 4;
        /// <summary>
        /// Balance is the calculated column, placed at 6 right after this last stored position.
        /// </summary>
        public const int Sequence = 5;

        // calculated columns
        public const int Balance = 6;
    }

    /// <summary>
    /// The group-footer columns of the budget: the budgeted sum and the actual sum.
    /// </summary>
    internal enum Column
    {
        /// <summary>
        /// Each member's value is the matching budget column position; for example,
        /// (int)Column.Actual is 6, the same as COL_BUDGET.Actual.
        /// </summary>
        Budgeted = COL_BUDGET.Budgeted,
        Actual = COL_BUDGET.Actual
    }
    #endregion

    internal static class Globals
    {        
        /// <summary>
        /// These static fields are null until assigned, so code that reads them needs them set
        /// first.
        /// </summary>
        public static MainWindow frmController;
        public static View View;

        public const string CONTROLLER_TITLE = "Nortetro Finance Explorer";

        public static Database db;                
    }

    internal enum Views { Home, Budget, Account, Trans, Investment, Loan, ReportHome, Report }

    /// <summary>
    /// Defines a rule for classifying/categorizing transactions.
    /// </summary>
    internal struct RuleType
    {
        /// <summary>
        /// Because RuleType is a struct, assigning or passing it copies all four string references
        /// instead of sharing one instance.
        /// </summary>
        public string Column;
        public string Rule;
        public string Value;
        public string Category;
    }
}
