/*
 * Writes a diagnostic entry to LastException.txt in the data path. Each write replaces the file,
 * so only the latest entry is kept. Every entry starts with a bracketed UTC timestamp.
 */
using System;
using System.IO;
using System.Text;

namespace Nortetro.FinanceExplorer {

    class Log {

        /// <summary>
        /// Places the exception and the related text in separate braced blocks so both can be read
        /// apart in one entry.
        /// </summary>
        public static void Write(Exception ex, string text) {

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Exception");
            sb.AppendLine("{");
            sb.AppendLine(ex.ToString());
            sb.AppendLine("}");
            sb.AppendLine();
            sb.AppendLine("Text");
            sb.AppendLine("{");
            sb.AppendLine(text);
            sb.AppendLine("}");

            Write(sb.ToString());
        }

        public static void Write(Exception ex) {
            Write(ex.ToString());
        }

        public static void Write(string text) {
            using (StreamWriter sw = new StreamWriter(GetLogPath())) {
                // The "s" format gives a sortable timestamp such as 2000-01-31T13:45:00.
                sw.WriteLine("[" + DateTime.UtcNow.ToString("s") +"]");
                sw.Write(text);
            }
        }

        private static string GetLogPath() {
            return Path.Combine(MLPath.GetDataPath(), "LastException.txt");
        }
    }
}
