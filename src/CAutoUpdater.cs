/*
 * Checks whether a newer release is available by downloading a version string from a server and
 * comparing it with the running executable's version. CheckForUpdate appends a fixed file name to
 * the given URL, so the URL must already end with a path separator. A WebException during download
 * is logged and reported as ConfigDownloadFailure. Success is returned only when the server's
 * version is strictly greater.
 */
using System;
using System.Net;

namespace Nortetro.FinanceExplorer
{
    class CAutoUpdater
    {
        private const string LOCATION_UPDATE_FILE_CHECK = "update.txt";

        public enum ErrorType
        {
            Success,
            ConfigDownloadFailure,
            NoExecutableVersion,
            UpdateNotRequired
        }

        public ErrorType CheckForUpdate( string UpdateServerURL )
        {
            var location = UpdateServerURL + LOCATION_UPDATE_FILE_CHECK;

            byte[] data;
            try
            {
                using (var client = new WebClient())
                {
                    data = client.DownloadData( location );
                }
            }
            catch ( WebException e )
            {
                Log.Write( e );
                return ErrorType.ConfigDownloadFailure;
            }

            // Three-part version such as "2.1.0", from the entry assembly via Util.GetFileVersion.
            string curver = Util.GetFileVersion();

            if (string.IsNullOrEmpty(curver))
                return ErrorType.NoExecutableVersion;

            string newver = System.Text.Encoding.UTF8.GetString(data,0,data.Length);

            // Equal or older server versions give UpdateNotRequired; for example, server "1.2.4"
            // against running "1.2.3" gives Success.
            if (CompareVersions(newver, curver) != 1)
                return ErrorType.UpdateNotRequired;
            else
                return ErrorType.Success;
        }

        public int CompareVersions(string ver1, string ver2)
        {
            Version version1 = new Version(ver1);
            Version version2 = new Version(ver2);

            return version1.CompareTo(version2);
        }
    }
}
