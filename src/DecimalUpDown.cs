/*
 * Declares DecimalUpDown as an UpDownBase subclass with only an empty constructor.
 */
namespace Nortetro.FinanceExplorer
{
    internal class DecimalUpDown : UpDownBase
    {
        public DecimalUpDown()
        {
        }
    }
}
