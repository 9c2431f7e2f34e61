/*
 * Holds one account's budget-inclusion choice as a flag beside its text description and
 * identifier, declaring the change-notification event for use as a bound data item.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nortetro.FinanceExplorer
{
    internal class IncludeAccounts : System.ComponentModel.INotifyPropertyChanged
    {
        public bool BudgetInclude { get; set; }
        public string Description { get; set; }
        public string AccountID { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
