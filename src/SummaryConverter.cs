/*
 * Totals a group of grid rows for display: Convert and the static GetSummary sum a decimal column
 * over a CollectionViewGroup's DataRowView items and format the result with currency.Format.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Nortetro.FinanceExplorer
{
    class SummaryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var cvg = value as CollectionViewGroup;
            
            return GetSummary(parameter as string, cvg);   
        }

        public static string GetSummary(string param, CollectionViewGroup cvg)
        {
            // 'sum1' sums the budget column; any other parameter sums Actual.
            if (param == "sum1")
            {
                return currency.Format(cvg.Items.Sum(x => GetValue(((DataRowView)x)[COL_BUDGET.Budgeted])));
            }
            else
            {
                return currency.Format(cvg.Items.Sum(x => GetValue(((DataRowView)x)["Actual"])));
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static decimal GetValue(object value)
        {
            // Database nulls count as zero, so rows of 10.00, null and 5.50 total 15.50.
            return value == DBNull.Value ? 0m : (decimal)value;
        }
    }
}
