using System.Threading;

namespace Nortetro.FinanceExplorer
{
	internal class currency
	{
	    //Convert the nominal number to formatted currency string.
		public static string Format(decimal amount)
		{
			return amount.ToString("C");
		}

		//Parse the contents into a currency value.
		public static decimal Parse(string from, string decimalSeparator)
		{
			string localDecimalSeparator = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			from = from.Replace(decimalSeparator, localDecimalSeparator);
			
			return decimal.Parse(from);
		}
	}
}
