using System;
using System.Globalization;

namespace Nortetro.FinanceExplorer
{
    class DateTimeExtensions
    {
        //Get the Timezone Offset
        public static double GetTimezoneOffset()
        {
            return(DateTimeOffset.Now.Offset.TotalHours);
        }

        //Get the formatted UTC Time based on ISO.
        public static string GetFormattedUTC()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        //Parse the ISO Format Date. YYYY-MM-DD
        public static DateTime ParseISO(string isoDateString)
        {
            int year = int.Parse(isoDateString.Substring(0, 4));
            int month = int.Parse(isoDateString.Substring(5, 2));
            int day = int.Parse(isoDateString.Substring(8, 2));
            return new DateTime(year, month, day);
        }

        [Obsolete("Use ToShortDateString() instead.")]
        public static string ToString( DateTime from )
        {
            return from.ToShortDateString();
        }

        //Get the Last Day of the month to be used in the application.
        public static DateTime GetLastDayOfTheMonth(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
        }
    }
}
