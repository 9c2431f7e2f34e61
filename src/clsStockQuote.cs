using System.Globalization;
using System.Net;

namespace Nortetro.FinanceExplorer
{
	//Class to make available stock quote functionalities to rest of functions.
	class clsStockQuote
	{
		//private variables to hold the stock quote
		string psSymbol;
		string psQuote;
		string psLastTradeDate;
		string psLastTradeTime;
		string psChange;
		string psPercentageChange;
		string psOpen;
		string psHigh;
		string psLow;
		string psBid;
		string psAsk;
		string psVolume;

		//Yahoo Finance API components
		const string URL = "http://finance.yahoo.com/d/quotes.csv?s=";
		const string QUERY_STRING = "&f=sl1d1t1c1p2ohgbav&e=.csv";

		//Set Symbol to lookup for prices.
		public void SetSymbol(string newValue)
		{
			psSymbol = newValue;
			lookup();
		}

		//Get the symbol entered with.
		public string GetSymbol()
		{
			return psSymbol;
		}

		//Get the stock quote.
		public decimal GetQuote()
		{
			return currency.Parse(psQuote, ".");
		}

		//get the last trade date.
		public string GetLastTradeDate()
		{
			return psLastTradeDate;
		}

		//Get the last trading time.
		public string GetLastTradeTime()
		{
			return psLastTradeTime;
		}

		//Get the change in the trading value.
		public string GetChange()
		{
			return psChange;
		}

		//Get the Todays opening value of the symbol.
		public string GetOpening()
		{
			return psOpen;
		}

		//Get the Todays Higest value.
		public string GetDayHigh()
		{
			return psHigh;
		}

		//Get the Todays lowest value.
		public string GetDayLow()
		{
			return psLow;
		}

		//Get the current bid value of the symbol.
		public string GetBid()
		{
			return psBid;
		}

		//Get the current ask values of the symbol.
		public string GetAsk()
		{
			return psAsk;
		}

		//Get the current volume of the symbol.
		public string GetVolume()
		{
			return psVolume;
		}

		//Get the percentage change of the price.
		public string GetPercentageChange()
		{
			return psPercentageChange;
		}

		//Private function to lookup the server and get the information and save it to the individual private variables.
		private void lookup()
		{
			string sURLToOpen = URL + psSymbol + QUERY_STRING;
			string szResult = OpenUrl(sURLToOpen);
			string[] Items = szResult.Split(',');

			//verify whether we have 12 elements and a readable price. If not, something is wrong and reset the values.
			if (Items.Length < 12 || !decimal.TryParse(stripQuote(Items[1]), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _))
			{
				ResetValues();
				return;
			}

			//Store all results.
			psSymbol = stripQuote(Items[0]);
			psQuote = stripQuote(Items[1]);
			psLastTradeDate = stripQuote(Items[2]);
			psLastTradeTime = stripQuote(Items[3]);
			psChange = stripQuote(Items[4]);
			psPercentageChange = stripQuote(Items[5]);
			psOpen = stripQuote(Items[6]);
			psHigh = stripQuote(Items[7]);
			psLow = stripQuote(Items[8]);
			psBid = stripQuote(Items[9]);
			psAsk = stripQuote(Items[10]);
			psVolume = stripQuote(Items[11]);
		}

		//Open the URL to get the result.
		private string OpenUrl(string sURL)
		{
			string result;

			using (var client = new WebClient())
			{
				result = client.DownloadString(sURL);
			}

			return result.Trim();
		}

		//Reset values if there is any trouble.
		private void ResetValues()
		{
			psQuote = "0.00";
			psLastTradeDate = "N/A";
			psLastTradeTime = "N/A";
			psChange = "N/A";
			psOpen = "N/A";
			psHigh = "N/A";
			psLow = "N/A";
			psBid = "N/A";
			psAsk = "N/A";
			psVolume = "N/A";
			psPercentageChange = "N/A";
		}

		//Function to remove quotes from the CSV result.
		string stripQuote(string sIN)
		{
			sIN = sIN.Replace("\"", "");
			return sIN;
		}
	}
}
