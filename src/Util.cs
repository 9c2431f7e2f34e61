/*
 * Reads and writes INI-file settings through the Windows profile API, and exposes assembly
 * metadata and embedded text resources. Every setting lives in the file returned by
 * MLPath.GetIniPath. Strings, booleans and integer lists use the "Settings" section, but double
 * arrays use "ColumnWidths", so each getter only finds values written by the matching setter
 * overload. Lists are stored comma-separated in invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Nortetro.FinanceExplorer
{
	class Util
    {
        
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        public static string GetSetting(string key, string section = "Settings")
        {
            string file = MLPath.GetIniPath();
            // The 260-character buffer includes the terminating null, so longer values come back
            // truncated. A missing key yields the empty default.
            StringBuilder temp = new StringBuilder(260);
            GetPrivateProfileString(section, key, "", temp, 260, file);
            return temp.ToString();
           
        }

        public static void SetSetting(string key, string value, string section = "Settings")
        {
            var ini = MLPath.GetIniPath();

            // Creates the folder first, because the INI path may fall back to a per-user
            // application data folder that does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(ini));

            WritePrivateProfileString(section, key, value,ini);
        }

        public static bool GetSettingBool(string key)
        {
            string value = GetSetting(key, "Settings");
            // Only the exact text "1" is true; a missing key, "0" or "true" all give false.
            return string.Equals(value, "1");
        }

        public static int[] GetSettingInts(string key)
        {
           int[] result;

            string list = GetSetting(key, "Settings");
            if (string.IsNullOrEmpty(list))
            {
                result = new int[0];
            }
            else
            {
                var split = list.Split(',');
                result = new int[split.Length];
                for (var i = 0; i < split.Length; ++i)
                {
                    // A failed parse leaves that slot at 0, so "3,x,5" reads as [3,0,5] and the
                    // array length still matches the entry count.
                    int.TryParse(split[i], out result[i]);
                }
            }
            return result;
        }

        public static double[] GetSettingDoubles(string key)
        {
            double[] result;

            // Uses the "ColumnWidths" section, matching SetSetting(string, double[]), not the
            // default "Settings" section.
            string list = GetSetting(key, "ColumnWidths");
            if (string.IsNullOrEmpty(list))
            {
                result = new double[0];
            }
            else
            {
                var split = list.Split(',');
                result = new double[split.Length];
                for (var i = 0; i < split.Length; ++i)
                {
                    // Invariant culture means "1.5" parses the same under any locale, matching how
                    // the writer formats values.
                    double.TryParse(split[i], NumberStyles.Float, CultureInfo.InvariantCulture, out result[i]);
                }
            }
            return result;
        }

        public static void SetSetting(string key, bool value)
        {
            string bval;

            if (value)
                bval = "1";
            else
                bval = "0";

            // Written as "1" or "0" in "Settings", the form GetSettingBool expects.
            SetSetting(key, bval);
        }

        public static void SetSetting(string key, List<int> values)
        {
            var arrayString = "";

            for (int i = 0; i < values.Count; ++i)
            {
                if (i > 0)
                    arrayString += ",";
                // For example, [10,20,30] becomes "10,20,30". An empty list writes an empty
                // string, which GetSettingInts reads back as an empty array.
                arrayString += values[i].ToString(CultureInfo.InvariantCulture);
            }
            SetSetting(key, arrayString);
        }

        public static void SetSetting(string key, double[] values)
        {
            var arrayString = "";

            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                    arrayString += ",";
                arrayString += values[i].ToString(CultureInfo.InvariantCulture);
            }
            SetSetting(key, arrayString,"ColumnWidths");
        }

      

        public static string GetProductName()
        {
            return( ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute),false)).Title);
        }

        public static string GetFileVersion()
        {
            // ToString(3) keeps major.minor.build only, the form CAutoUpdater compares with the
            // server's version.
            return (System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(3));
        }

        public static string GetLegalCopyright()
        {
            return (FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).LegalCopyright);
        }

       

        public static void OpenWebPage(string url)
        {
            System.Diagnostics.Process.Start(url);
        }

        public static string GetResource(string name)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Names are resolved under the assembly's "res" folder, so "x.txt" looks up
            // "Nortetro.FinanceExplorer.res.x.txt".
            var resource = "Nortetro.FinanceExplorer.res." + name;
            using (var stream = assembly.GetManifestResourceStream(resource))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

  
	}
}
