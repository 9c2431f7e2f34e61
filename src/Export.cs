/*
 * Writes every transaction of the account selected in Globals.View to a file, either as an OFX 1.x
 * SGML statement or as CSV. ExportOfx makes one pass over the rows, building the transaction list
 * while tracking the earliest and latest post dates and the running sum. It then writes the header
 * lines and a single body line holding the whole statement. Amounts go through ExportDecimal in
 * both formats, and SGML text goes through EscapeSgml.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace Nortetro.FinanceExplorer {
    class Export {

        public static void ExportOfx(string fileName) {
            // Rows come back in no stated order, so DTSTART and DTEND are found by scanning the
            // rows rather than by position.
            DataTable dt = Globals.db.Fill("select * from Trans where AccountID = @p0", new object[] { Globals.View.GetAccountID() });

            using (StreamWriter sw = new StreamWriter(fileName)) {
                sw.WriteLine("OFXHEADER:100");
                sw.WriteLine("DATA:OFXSGML");
                sw.WriteLine("VERSION:102");
                sw.WriteLine("SECURITY:NONE");
                sw.WriteLine("ENCODING:USASCII");
                sw.WriteLine("CHARSET:1252");
                sw.WriteLine("COMPRESSION:NONE");
                sw.WriteLine("OLDFILEUID:NONE");
                sw.WriteLine("NEWFILEUID:NONE");
                sw.WriteLine();

                // The offset is written inside square brackets after every timestamp in the file,
                // so all dates carry the same zone.
                string tz = "[" + DateTimeExtensions.GetTimezoneOffset().ToString(CultureInfo.InvariantCulture) + "]";

                string transactions = "";
                DateTime start, end;
                decimal amount = 0;
                // Counts rows so far and is incremented before use, so generated FITIDs start at
                // MLFE1.
                int i = 0;

                // With no rows the range falls back to the full DateTime span; otherwise both
                // bounds start at the first row and widen in the loop.
                if (dt.Rows.Count > 0) {
                    start = (DateTime)dt.Rows[0]["PostDate"];
                    end = start;
                } else {
                    start = DateTime.MinValue;
                    end = DateTime.MaxValue;
                }

                foreach (DataRow dr in dt.Rows) {
                    string type;

                    // A check number takes priority; otherwise a positive amount is CREDIT, and
                    // zero or negative is FEE.
                    if (!Database.IsNullOrEmpty(dr["CheckID"])) {
                        type = "CHECK";
                    } else {
                        if ((decimal)dr["Amount"] > 0)
                            type = "CREDIT";
                        else
                            type = "FEE";
                    }

                    if ((DateTime)dr["PostDate"] > end) {
                        end = (DateTime)dr["PostDate"];
                    }

                    if ((DateTime)dr["PostDate"] < start) {
                        start = (DateTime)dr["PostDate"];
                    }

                    // The running sum of all amounts is later written as the ledger balance.
                    amount += (decimal)dr["Amount"];
                    i++;

                    // Rows without a stored FITID get one made from the row counter, such as MLFE3
                    // for the third row, so every STMTTRN carries an identifier.
                    transactions += "<STMTTRN>" +
                                    "<TRNTYPE>" + type + "" +
                                    "<DTPOSTED>" + ((DateTime)dr["PostDate"]).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + tz +
                                    "<TRNAMT>" + ExportDecimal(dr["Amount"]) + "" +
                                    "<FITID>" + (Database.IsNullOrEmpty(dr["FITID"]) ? "MLFE" + i.ToString(CultureInfo.InvariantCulture) : (string)dr["FITID"]) +
                                    (!Database.IsNullOrEmpty(dr["CheckID"]) ? "<CHECKNUM>" + (string)dr["CheckID"] : "") +
                                    "<NAME>" + EscapeSgml(Database.GetString(dr["Description"])) +
                                    "<MEMO>" + EscapeSgml(Database.GetString(dr["PayeeName"])) +
                                    "</STMTTRN>";
                }

                // The statement is one line of unclosed SGML leaf elements; only aggregate
                // elements get closing tags.
                sw.WriteLine("" +
                    "<OFX>" +
                    "<SIGNONMSGSRSV1>" +
                    "<SONRS>" +
                    "<STATUS>" +
                    "<CODE>0" +
                    "<SEVERITY>INFO" +
                    "</STATUS>" +
                    "<DTSERVER>" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + tz +
                    "<LANGUAGE>ENG" +
                    "</SONRS>" +
                    "</SIGNONMSGSRSV1>" +
                    "<BANKMSGSRSV1>" +
                    "<STMTTRNRS>" +
                    "<TRNUID>0" +
                    "<STATUS>" +
                    "<CODE>0" +
                    "<SEVERITY>INFO" +
                    "</STATUS>" +
                    "<STMTRS>" +
                    "<CURDEF>USD" +
                    "<BANKACCTFROM>" +
                    "<BANKID>000000000" +
                    "<ACCTID>" + Globals.View.GetAccountID() +
                    "<ACCTTYPE>CHECKING" +
                    "</BANKACCTFROM>" +
                    "<BANKTRANLIST>" +
                    "<DTSTART>" + start.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + tz +
                    "<DTEND>" + end.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + tz +
                    "" + transactions +
                    "</BANKTRANLIST>" +
                    "<LEDGERBAL>" +
                    "<BALAMT>" + ExportDecimal(amount) +
                    "<DTASOF>" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + tz +
                    "</LEDGERBAL>" +
                    "</STMTRS>" +
                    "</STMTTRNRS>" +
                    "</BANKMSGSRSV1>" +
                    "</OFX>");
            }
        }

        public static void ExportCsv(string fileName) {
            // Sorted newest first, and by Sequence within a date, the reverse of entry order.
            DataTable dt = Globals.db.Fill(@"select * from Trans where AccountID = @p0 ORDER BY PostDate DESC, Sequence DESC, SubSequence", new object[] { Globals.View.GetAccountID() });

            using (StreamWriter sw = new StreamWriter(fileName)) {
                sw.WriteLine(@"Date,Description,Amount,Check #,Category,Notes");
                foreach (DataRow dr in dt.Rows) {
                    string line = "";

                    // The date uses the current culture's default DateTime format, so the text
                    // depends on the machine's settings; the amount is written unquoted.
                    line = ((DateTime)dr["PostDate"]).ToString() + "," +
                           StringEx.DoubleQuote(Database.GetString(dr["Description"])) + "," +
                           ExportDecimal(dr["Amount"]) + "," +
                           StringEx.DoubleQuote(Database.GetString(dr["CheckID"])) + "," +
                           StringEx.DoubleQuote(Database.GetString(dr["Category"])) + "," +
                           StringEx.DoubleQuote(Database.GetString(dr["PayeeName"]));

                    sw.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Ampersands are replaced first, so the entities added by the later replacements are not
        /// escaped again; "A&lt;B&amp;C" becomes "A&amp;lt;B&amp;amp;C".
        /// </summary>
        private static string EscapeSgml(string text) {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Unboxes a row value, which must hold a decimal or the cast throws.
        /// </summary>
        private static string ExportDecimal(object value) {
            return ExportDecimal((decimal)value);
        }

        private static string ExportDecimal(decimal value) {
            // Invariant culture keeps '.' as the separator, and the optional digits drop trailing
            // zeros: 12.50m gives "12.5", -3m gives "-3", 0m gives "0".
            return value.ToString("0.#############################", CultureInfo.InvariantCulture);
        }
    }
}
