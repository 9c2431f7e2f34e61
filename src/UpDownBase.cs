/*
 * A spinner control that pairs a text box with a scroll bar and keeps both in step with the
 * decimal currentValue. Moving the scroll bar rewrites the text, and typing a parsable number
 * moves the scroll bar. Both paths then raise ValueChanged with the old and new value.
 * InhibitEvents detaches the two change handlers while code updates one control, so the update
 * does not bounce back through the other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// Interaction logic for UpDownBase.xaml
    /// </summary>
    internal partial class UpDownBase : UserControl
    {
        private decimal currentValue;

        public UpDownBase()
        {
            InitializeComponent();
            
            textBox.IsTabStop = false;
            // Each arrow click moves the value by 1.
            scrollBar.SmallChange = 1.0;
        }

        public double Minimum
        {
            get { return scrollBar.Minimum; }
            set
            {
                // Raising Minimum above the current position makes the scroll bar coerce its
                // value, which would otherwise run scrollBar_ValueChanged.
                InhibitEvents(true);
                scrollBar.Minimum = value;
                InhibitEvents(false);
            }
        }
        public double Maximum
        {
            get { return scrollBar.Maximum; }
            set
            {
                scrollBar.Maximum = value;
            }
        }

        public decimal Value
        {
            get
            {
                return currentValue;
            }
            // Setting Value updates both controls without raising Spinned or ValueChanged.
            set
            {
                InhibitEvents(true);
                textBox.Text = value.ToString();
                scrollBar.Value = (double)value;
                currentValue = value;
                InhibitEvents(false);
            }
        }

        public string Text
        {
            get { return textBox.Text; }
        }

        public event EventHandler<EventArgs> Spinned;
        public event EventHandler<RoutedPropertyChangedEventArgs<decimal>> ValueChanged;

        // Handler for the ValueChanged event of the scrollBar.
        private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Spinned?.Invoke(this, EventArgs.Empty);

            InhibitEvents(true);
            // Display the new value in the text box.
            this.textBox.Text = e.NewValue.ToString();
            InhibitEvents(false);
            OnValueChangedChangeValue((decimal)e.NewValue);
        }

        // Handler for the TextChanged event of the textBox: a typed value becomes the value, and
        // unparsable text still raises ValueChanged so listeners can check the text.
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal newValue;
            // Parsing uses the current culture, matching the ToString used when Value and the
            // scroll bar write the text.
            if (!decimal.TryParse(textBox.Text, out newValue))
            {
                OnValueChangedChangeValue(currentValue);
                return;
            }

            InhibitEvents(true);
            scrollBar.Value = (double)newValue;
            InhibitEvents(false);
            OnValueChangedChangeValue(newValue);
        }

        /// <summary>
        /// Calls must come in true/false pairs: removing an unattached handler does nothing, but
        /// each false attaches the handlers again, so an unpaired false makes them run twice per
        /// change.
        /// </summary>
        private void InhibitEvents(bool inhibit)
        {
            if (inhibit)
            {
                scrollBar.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(scrollBar_ValueChanged);
                textBox.TextChanged -= textBox_TextChanged;
            }
            else
            {
                scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(scrollBar_ValueChanged);
                textBox.TextChanged += textBox_TextChanged;
            }
        }

        private void OnValueChangedChangeValue(decimal newValue)
        {
            decimal oldValue = currentValue;
            currentValue = newValue;
            if (ValueChanged != null)
                ValueChanged(this, new RoutedPropertyChangedEventArgs<decimal>(oldValue, newValue));
        }

    }
}
