/*
 * Exposes the inherited decimal Value as an int; reading truncates, so 2.7 reads as 2.
 */
namespace Nortetro.FinanceExplorer
{
    class IntegerUpDown : UpDownBase 
    {
        public int Value
        {
            get
            {
                return (int)base.Value;
            }
            set
            {
                base.Value = value;
            }
        }
    }
}
