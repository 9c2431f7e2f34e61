/*
 * Holds a view's column widths as an array of doubles.
 */
namespace Nortetro.FinanceExplorer
{
    class ViewState
    {
        public double[] ColumnWidths;
    }
}
