using System;
using System.IO;
using System.Reflection;

namespace Nortetro.FinanceExplorer
{
    class MLPath
    {
        //Get the path to the data directory
        public static string GetDataPath()
        {
            return Path.GetDirectoryName(GetIniPath());
        }

        //Full Path to App Directory
        static string GetAppPath()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        //Get the path to the INI file.
        public static string GetIniPath()
        {
            return GetFullPath("mlfe.ini");
        }

        //Get the full path of a file, preferring the app directory.
        public static string GetFullPath(string path)
        {
            string fullpath;

            fullpath = Path.Combine(GetAppPath(), path);

            if (File.Exists(fullpath))
                return(fullpath);

            fullpath = Path.Combine(GetUserPath(), path);

            return fullpath;
        }

        //Calculate the combined path to the User directory & the program folder
        static string GetUserPath()
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Nortetro"), "Finance Explorer");
        }
    }
}
