namespace Nortetro.FinanceExplorer
{
    internal static class Mfe
    {
        // The category of transactions and budget rows that have none.
        public const string NONECATEGORY = "(none)";
    }
}
