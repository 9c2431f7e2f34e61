/*
 * Modal dialog that divides one amount into two parts: the user edits the new part and the
 * remainder, total minus new, is recomputed and shown read-only. The static Split entry point
 * builds the dialog, shows it and, on OK, returns the remainder and the new part through its out
 * parameters; otherwise both are zero.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// Interaction logic for frmSplit.xaml
    /// </summary>
    internal partial class frmSplit : Window
    {
        decimal m_originalAmount;
        /// <summary>
        /// Set only by the OK handler: amount1 is the remainder and amount2 the new part.
        /// </summary>
        decimal amount1, amount2;
        string description;

        public frmSplit(Window parent, decimal originalAmount, string description)
        {
            InitializeComponent();
            Owner = parent;
            m_originalAmount = originalAmount;
            this.description = description;
            this.txtNew.Minimum = -1000000000;
            this.txtNew.Maximum = 1000000000;

            txtDescription.Content = description;
            // Starts at half the total rounded to two places; decimal rounding goes to even at a
            // midpoint, so 10.01 gives 5.00.
            this.txtNew.Value = System.Math.Round(m_originalAmount / 2, 2);
            this.txtTotal.Text = m_originalAmount.ToString();
            // Called here so the remainder and the OK state are set before the first edit.
            AmountChanged();
        }

        public static bool Split(decimal originalAmount, string description, out decimal amount1, out decimal amount2)
        {
            var f = new frmSplit(Globals.frmController, originalAmount, description);

            if (f.ShowDialog() == true)
            {
                amount1 = f.getAmount1();
                amount2 = f.getAmount2();
                return true;
            }

            // On cancel both outputs are zero, since out parameters must be assigned on every
            // path.
            amount1 = 0;
            amount2 = 0;
            return false;
        }

        private void txtNew_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            AmountChanged();
        }

        private void AmountChanged()
        {
            decimal d2;

            // Unparsable text disables OK and leaves the remainder at its last value, so a
            // mismatched pair can't be submitted.
            if (!decimal.TryParse(txtNew.Text, out d2))
            {
                btnOK.IsEnabled = false;
                return;
            }
            else
                btnOK.IsEnabled = true;

            // For example, a total of 100 and a new part of 30 shows 70, so the two parts always
            // add up to the total.
            txtOriginal.Text = (m_originalAmount - d2).ToString();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Parses the displayed texts back; setting DialogResult closes the dialog and makes
            // ShowDialog return true.
            amount1 = decimal.Parse(txtOriginal.Text);
            amount2 = decimal.Parse(txtNew.Text);
            this.DialogResult = true;
        }

        private decimal getAmount1()
        {
            return amount1;
        }

        private decimal getAmount2()
        {
            return amount2;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WpfHelper.RemoveCloseButton(this);
            txtNew.Focus();
        }
    }
}
