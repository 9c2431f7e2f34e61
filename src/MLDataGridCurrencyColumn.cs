/*
 * A grid column for money amounts: cells show the value in currency format and are edited in a
 * right-aligned TextBox that shows the bare number.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace Nortetro.FinanceExplorer
{
    class MLDataGridCurrencyColumn : DataGridColumnBase
    {
        public MLDataGridCurrencyColumn(DataGridColumn column) : base (column) 
        {
            NordeNex.SetStyle(this, TextBox.TextAlignmentProperty, System.Windows.TextAlignment.Right);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            TextBlock textBlock = new TextBlock();

            Binding binding = this.Binding.CopyBinding();
            // 'c' is the standard currency format, used only for display.
            binding.StringFormat = "c";

            BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, binding);

            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            TextBox textBox = new TextBox();

            Binding binding = this.Binding.CopyBinding();
            
            // Editing drops the currency symbol and group separators and keeps up to 29 decimals,
            // so 1234.50 appears as 1234.5.
            binding.StringFormat = "0.#############################";

            BindingOperations.SetBinding(textBox, TextBox.TextProperty, binding);
            
            return textBox;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            // select the existing text so that typing replaces it
            var textBox = (TextBox)editingElement;
            textBox.SelectAll();

            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }
    }
}
