namespace Nortetro.FinanceExplorer
{
    class StringEx
	{
	    //Double quote the string.
		public static string DoubleQuote(string text)
		{
			//replaces one double quote with two, then wraps the string in double quotes.
			return ("\"" + text.Replace("\"","\"\"") + "\"");
		}
	}
}
