/*
 * Turns an existing bound DataGrid column into a text column with the same header and binding,
 * formatting values in the current culture. When a cell starts editing, its editor gets keyboard
 * focus.
 */
namespace Nortetro.FinanceExplorer
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    internal abstract class DataGridColumnBase : DataGridTextColumn
    {
        public DataGridColumnBase(DataGridColumn column)
        {
            Header = column.Header;
            // The casts throw if the column is not a bound column or its binding is not a plain
            // Binding. The same Binding object stays shared with the source column.
            var binding = (Binding)((DataGridBoundColumn)column).Binding;
            binding.ConverterCulture = CultureInfo.CurrentCulture;
            Binding = binding;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            // Focus comes before the base call, so the editor receives typed input.
            editingElement.Focus();
            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }
    }
}
