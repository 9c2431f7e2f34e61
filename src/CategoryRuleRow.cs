/*
 * Holds one categorisation rule as four settable text values plus an integer row number, and
 * declares the change-notification event so rows can serve as bound data items.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Nortetro.FinanceExplorer
{
    internal class CategoryRuleRow : System.ComponentModel.INotifyPropertyChanged
    {
        public String Column { get; set; }

        public String Rule { get; set; }
        public String Value { get; set; }
        public String Category { get; set; }
        public int RowID { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
