using System;
using System.Globalization;

namespace FinanceExplorer.Tests
{
    internal static class Culture
    {
        // Runs the test under the named culture, then puts the previous one back.
        public static void Run(string name, Action test)
        {
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                test();
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
