/*
 * A grid column for dates: cells show the bound value as a short date, editing uses a DatePicker,
 * and pressing Return inside the picker commits the edit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Nortetro.FinanceExplorer
{
    class MLDataGridDateTimeColumn : DataGridColumnBase
    {
        public MLDataGridDateTimeColumn(DataGridColumn column) : base (column) 
        {
            // 'd' is the short-date pattern that the display TextBlock shows through this binding.
            this.Binding.StringFormat = "d";
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            TextBlock textBlock = new TextBlock();
            BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, Binding);

            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            DatePicker datePicker = new DatePicker();
            // Both the selected date and the month the calendar opens on follow the bound value.
            datePicker.PreviewKeyDown += new KeyEventHandler(Control_PreviewKeyDown);

            // Use the same binding to select date:
            BindingOperations.SetBinding(datePicker, DatePicker.SelectedDateProperty, this.Binding);

            // Use the same binding to open calendar to the correct location: DisplayDateProperty
            BindingOperations.SetBinding(datePicker, DatePicker.DisplayDateProperty, this.Binding);

            return datePicker;
        }

        /// <summary>
        /// Handled on the tunnelling PreviewKeyDown, so the grid commits as soon as Return is
        /// pressed, before the picker's inner controls process the key.
        /// </summary>
        private void Control_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.DataGridOwner.CommitEdit();
            }
        }
    }
}
