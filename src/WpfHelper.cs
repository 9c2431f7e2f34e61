using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Nortetro.FinanceExplorer
{
    internal static class WpfHelper
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Raises the key on the focused element, so the element's own key handling runs.
        /// </summary>
        public static void SendKey(Key key)
        {
            var target = Keyboard.FocusedElement;
            if (target == null) return;

            target.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key) { RoutedEvent = Keyboard.KeyDownEvent });
        }

        /// <summary>
        /// Repaints the element at once, without waiting for the current work to finish.
        /// </summary>
        public static void ForceRefresh(UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        /// <summary>
        /// Takes the system menu, and with it the close button, off the window's title bar.
        /// </summary>
        public static void RemoveCloseButton(Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        /// <summary>
        /// Returns the nearest ancestor of the given type in the visual tree, or null.
        /// </summary>
        public static T GetParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);

            return (T)parent;
        }

        /// <summary>
        /// Returns the elements of the given name below the parent in the visual tree.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetChildren<T>(T parent, string name) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is FrameworkElement element && element.Name == name)
                    yield return element;

                foreach (var descendant in GetChildren(child, name))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Returns a new binding with the same path, culture and settings, which can then be
        /// changed without changing the original.
        /// </summary>
        public static Binding CopyBinding(this BindingBase bindingBase)
        {
            var binding = (Binding)bindingBase;

            return new Binding
            {
                Path = binding.Path,
                Mode = binding.Mode,
                UpdateSourceTrigger = binding.UpdateSourceTrigger,
                Converter = binding.Converter,
                ConverterParameter = binding.ConverterParameter,
                ConverterCulture = binding.ConverterCulture,
                StringFormat = binding.StringFormat,
                TargetNullValue = binding.TargetNullValue,
                ValidatesOnExceptions = binding.ValidatesOnExceptions,
                ValidatesOnDataErrors = binding.ValidatesOnDataErrors,
                NotifyOnValidationError = binding.NotifyOnValidationError
            };
        }

        /// <summary>
        /// Returns the text box of an editable ComboBox.
        /// </summary>
        public static TextBox GetComboTextBox(this ComboBox comboBox)
        {
            comboBox.ApplyTemplate();
            return (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
        }
    }
}
