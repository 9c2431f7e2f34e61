/*
 * A grid column that displays its bound value as plain text and edits it in an editable ComboBox
 * offering the ItemsSource entries. When editing starts from a keystroke, PrepareCellForEdit
 * completes the typed text against the list.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Nortetro.FinanceExplorer
{
    class MLDataGridComboBoxColumn : DataGridColumnBase
    {
        public MLDataGridComboBoxColumn(DataGridColumn column) : base(column) { }


        /// <summary>
        /// The collection used to generate the content of the ComboBox.
        /// This IEnumerable object is used as the ItemsSource of the 
        /// generated ComboBox.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {

            TextBlock textBlock = new TextBlock();
            BindingOperations.SetBinding(textBlock, TextBlock.TextProperty, Binding);

            return(textBlock);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // IsEditable lets the user type a value that is not in the list; the binding is on
            // Text, so whatever is typed is written back, not only a selected item.
            ComboBox comboBox = new ComboBox { IsEditable = true };
            BindingOperations.SetBinding(comboBox, ComboBox.TextProperty, Binding);

            comboBox.ItemsSource = ItemsSource;
            
            return comboBox;
        }

        /// <summary>
        /// Only edits started by typing carry TextCompositionEventArgs; other edits skip the
        /// matching and just return the base result.
        /// </summary>
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            ComboBox comboBox = (ComboBox)editingElement;
            TextCompositionEventArgs args = editingEventArgs as TextCompositionEventArgs;
            
            object selectedItem = base.PrepareCellForEdit(editingElement, editingEventArgs);

            if (args != null)
            {
                string text = args.Text;

                bool textFound = false;

                // Items are read as strings, so ItemsSource must hold strings; the first
                // case-insensitive prefix match wins.
                foreach (string item in comboBox.Items)
                {

                    if (item.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                    {
                        textFound = true;
                        comboBox.SelectedItem = item;
                        // Highlights the untyped remainder so further typing replaces it: typing
                        // 'g' with the item 'Groceries' selects 8 characters starting at index 1.
                        comboBox.GetComboTextBox().Select(text.Length, item.Length - text.Length);
                        break;
                    }
                }

                // With no match, the typed text becomes the combo's text, with the caret after it.
                if (!textFound)
                {
                    TextBox textBox = comboBox.GetComboTextBox();
                    textBox.Text = text;
                    textBox.CaretIndex = text.Length;
                }
                
            }

            return selectedItem;
        }
    }
}
