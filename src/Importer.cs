/*
 * Imports transactions from OFX or QIF files into the database, then recomputes the balance of
 * every account and refreshes the view. InnerImport detects the format and dispatches to a reader,
 * pushing status text and popping it on every path that pushed it. The OFX reader scans the whole
 * file text with GetSection and ReadTag and skips transactions whose FITID is already stored. The
 * QIF reader is a line-by-line state machine in which '^' closes each record, and it reports
 * skipped lines at the end. Both readers choose the target account through SelectAccount before
 * writing anything.
 */
using System;
using System.Data;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Input;

namespace Nortetro.FinanceExplorer {
    class Importer {
        /// <summary>
        /// Static entry point that creates a fresh instance for each import.
        /// </summary>
        public static void Import(string fileName) {
            Importer importer = new Importer();
            importer.InnerImport(fileName);
        }

        private void InnerImport(string fileName) {
            // Returns before any status text is pushed, so no pop is needed.
            if (fileName == "")
                return;

            Globals.frmController.StatusBar.PushStatusText(@"Importing " + fileName + "...");

            using (new CursorScope()) {
                FileType type = DetermineFileType(fileName);

                switch (type) {
                    case FileType.OFX_1:
                        ImportOfxVersion1(fileName);
                        break;
                    case FileType.OFX_2:
                        ImportOfxVersion2(fileName);
                        break;
                    case FileType.QIF:
                        ImportQIF(fileName);
                        break;
                    // Unknown formats pop the status here and return early, skipping the balance
                    // update and the refresh.
                    default:
                        Globals.frmController.MessageBox(@"Invalid file format.", MessageBoxImage.Hand);
                        Globals.frmController.StatusBar.PopStatusText();
                        return;
                }

                // Balances are recomputed for every account, not just the imported one, each using
                // the table name for its account type.
                DataTable dt = Globals.db.Fill("SELECT AccountID, Type FROM Account", new object[0]);

                foreach (DataRow dr in dt.Rows) {
                    string tableName = View.TableNameFromAccountType((string)dr["Type"]);
                    Globals.db.UpdateBalance(tableName, (string)dr["AccountID"]);
                }

                Globals.View.Refresh();
                Globals.frmController.StatusBar.PopStatusText();
            }
        }

        private FileType DetermineFileType(string fileName) {
            // A .QIF extension in any letter case decides the type without opening the file.
            if (string.Equals(Path.GetExtension(fileName), ".QIF", StringComparison.OrdinalIgnoreCase))
                return FileType.QIF;

            FileType type;
            string line = "";

            using (StreamReader sr = new StreamReader(fileName)) {
                // Skips leading blank lines; at end of file line becomes null, which falls through
                // to UNKNOWN.
                while ((line != null) && (line == ""))
                    line = sr.ReadLine();

                if (line == "OFXHEADER:100") {
                    type = FileType.OFX_1;
                } else if (line != null && line.StartsWith(@"<OFC>")) {
                    type = FileType.OFX_1;
                } else if (line != null && line.StartsWith(@"<?xml")) {
                    type = FileType.UNKNOWN;
                    do {
                        if (line.IndexOf(@" OFXHEADER") != -1) {
                            type = FileType.OFX_2;
                            break;
                        }
                    } while ((line = sr.ReadLine()) != null);
                } else {
                    type = FileType.UNKNOWN;
                }
            }

            return type;
        }

        private void ImportOfxVersion1(string fileName) {
            string line = "";
            string accountID;
            string fitID;
            int lastYear = 0, lastPeriod = 0;

            try {
                // The whole file is held in line so that the catch block can log it with the
                // exception.
                line = File.ReadAllText(fileName);

                // Only the first ACCTID in the file is used, and SelectAccount may replace it with
                // a user-chosen account.
                accountID = ReadTag(line, @"<ACCTID>");

                if (!SelectAccount(ref accountID))
                    return;

                int start = 0;

                for (; ; ) {
                    // GetSection moves start past each closing tag, so every pass returns the next
                    // STMTTRN body; an empty result ends the loop.
                    string body = GetSection(ref start, line, @"STMTTRN");

                    if (body == "")
                        break;

                    fitID = ReadTag(body, @"<FITID>");

                    // Duplicates are matched by FITID within the same account, so importing a file
                    // a second time adds nothing already stored.
                    if (Globals.db.RowExists(@"Trans", @"AccountID = @AccountID AND FITID = @FITID", new object[] { accountID, fitID }))
                        continue;

                    string transType = ReadTag(body, @"<TRNTYPE>");

                    string checkID = ReadTag(body, @"<CHECKNUM>");
                    // If checkID is non-existent it may be 0 (decimal)
                    int checkNumber;
                    // A CHECKNUM of "0" is cleared; a missing tag already yields "", which fails
                    // to parse and stays empty.
                    if (int.TryParse(checkID, out checkNumber) && (checkNumber == 0))
                        checkID = "";

                    string postDate = ReadTag(body, @"<DTPOSTED>");
                    // Only the leading yyyyMMdd digits of DTPOSTED are used, and any time or zone
                    // suffix is ignored; fewer than eight characters throw and abort the import.
                    int year = int.Parse(postDate.Substring(0, 4));
                    int period = int.Parse(postDate.Substring(4, 2));
                    DateTime pd = new DateTime(year, period, int.Parse(postDate.Substring(6, 2)));

                    decimal amount = currency.Parse(ReadTag(body, @"<TRNAMT>"), ".");

                    string description = GetTagString(body, @"<NAME>");
                    if (description == "")
                        description = "(blank)";

                    string memo = GetTagString(body, @"<MEMO>");

                    // A budget entry is requested only when year or month differs from the
                    // previous transaction, and lastYear starting at 0 makes the first transaction
                    // always request one.
                    if ((lastYear != year) || (lastPeriod != period)) {
                        lastYear = year;
                        lastPeriod = period;
                        Globals.db.CreateBudgetEntry("(none)", lastYear, lastPeriod, "(none)", 0);
                    }

                    Globals.db.CreateTransaction(accountID, fitID, checkID, pd, amount, description, memo, "(none)");
                }
            } catch (Exception ex) {
                Log.Write(ex, line);
                Globals.frmController.MessageBox("Invalid data was found while importing:\n" + ex.Message, MessageBoxImage.Hand);
            }
        }

        private void ImportOfxVersion2(string fileName) {
            // The same text scanning applies to the XML form, since ReadTag and GetSection look
            // only for tag strings.
            ImportOfxVersion1(fileName);
        }

        private void ImportQIF(string fileName) {
            string line;

            string accountID = "";

            // Start default transaction
            string checkID = "";
            string cat = "(none)";
            string memo = "";
            string payee = "";
            DateTime postDate = new DateTime();
            decimal amount = 0;

            string budgetNotes = "";
            string unknownLines = "";

            // accountID is empty here, so SelectAccount always prompts the user.
            if (!SelectAccount(ref accountID))
                return;

            int view = 0;

            bool startNewTransaction = true;
            // One value taken for the whole import is stored as the FITID of every transaction it
            // creates.
            string importFitID = DateTimeExtensions.GetFormattedUTC();

            using (StreamReader sr = new StreamReader(fileName)) {
                while ((line = sr.ReadLine()) != null) {
                    try {
                        // Resets the per-record fields after each '^'; postDate is not reset and
                        // carries over when a record lacks a D line.
                        if (startNewTransaction) {
                            amount = 0;
                            checkID = "";
                            memo = "";
                            payee = "";
                            cat = "(none)";
                            budgetNotes = "";
                            startNewTransaction = false;
                        }

                        // read tag
                        char tag = line[0];
                        string str = line.Substring(1);

                        // Header lines switch mode: view 1 reads transactions and view 2 reads
                        // category and budget records; any other "!" line also selects view 2.
                        if (line == "!Type:Cat") {
                            view = 2;
                        } else if (line == "!Type:Bank" || line == "!Type:Cash" || line == "!Type:CCard" ||
                                   line == "!Type:Oth L" || line == "!Type:Oth A") {
                            view = 1;
                        } else if (line == "!Type:Invst" || line == "!Type:Memorized") {
                            view = 1;
                        } else if (tag == '!') {
                            view = 2;
                        }

                        if (tag == '!') {
                            continue;
                        }

                        // A '^' line does not read a field; it takes the record-closing branch
                        // below, and the next line resets the fields.
                        if (tag == '^') {
                            startNewTransaction = true;
                        }

                        if (view == 1) {
                            if (!startNewTransaction) {
                                decimal amt;
                                int checkNumber;

                                switch (tag) {
                                    case 'O': // Cleared status
                                    case 'Q': // Needs Reconcile
                                    case 'R': // Reconciled
                                    case 'S': // Split
                                        break;
                                    case 'D': // Date
                                        postDate = QifDateParser.Parse(str);
                                        break;
                                    case 'T': // Amount
                                        // An amount that fails to parse skips the line and keeps
                                        // the previous value; parsing uses the current culture, so
                                        // "-1,234.56" gives -1234.56 where ',' groups thousands.
                                        if (!decimal.TryParse(str, out amt))
                                            continue;
                                        amount = amt;
                                        break;
                                    case 'N': // Num (check number)
                                        // A "0" check number is ignored, as in the OFX reader.
                                        if (int.TryParse(str, out checkNumber) && checkNumber == 0) {
                                            continue;
                                        }
                                        checkID = str;
                                        break;
                                    case 'M': // Memo
                                        memo = str;
                                        break;
                                    case 'P': // Payee
                                        payee = Globals.db.TruncateString(str, 50);
                                        break;
                                    case 'L': // Category
                                        cat = str;
                                        break;
                                    default:
                                        break;
                                }
                            } else {
                                // Detect duplicates
                                bool duplicate;
                                // Excluding this import's FITID means rows created earlier in the
                                // same file never count as duplicates, so repeated records within
                                // one file are all kept.
                                if (checkID == "") {
                                    string where = "AccountID = @p0 AND PostDate = @p1 AND Amount = @p2 AND PayeeName = @p3 AND FITID <> @p4";
                                    // The stored PayeeName is compared against the QIF memo; with
                                    // a check number the match also requires the same CheckID.
                                    duplicate = Globals.db.RowExists(@"Trans", where, new object[] { accountID, postDate, amount, memo, importFitID });
                                } else {
                                    string where = "AccountID = @p0 AND PostDate = @p1 AND Amount = @p2 AND CheckID = @p3 AND PayeeName = @p4 AND FITID <> @p5";
                                    duplicate = Globals.db.RowExists(@"Trans", where, new object[] { accountID, postDate, amount, checkID, memo, importFitID });
                                }
                                if (!duplicate) {
                                    // A record is written only when its '^' line is read, so a
                                    // final record without one is not saved.
                                    Globals.db.CreateBudgetEntry(cat, postDate.Year, postDate.Month, "(none)", 0);
                                    Globals.db.CreateTransaction(accountID, importFitID, checkID, postDate, amount, (payee == "" ? "(Blank)" : payee), memo, cat);
                                }
                            }
                        } else if (view == 2) {
                            if (!startNewTransaction) {
                                switch (tag) {
                                    case 'B': // Budget information
                                        decimal amt;
                                        if (decimal.TryParse(str, out amt))
                                            amount += amt;
                                        break;
                                    case 'N': // Category name
                                        // A name such as "Home:Rent" gives budget notes "Home" and
                                        // category "Rent"; parts after a second ':' are dropped,
                                        // and a name without ':' sets nothing.
                                        if (str.IndexOf(':') != -1) {
                                            budgetNotes = (str.Split(':'))[0];
                                            budgetNotes = Globals.db.TruncateString(budgetNotes, 50);
                                            cat = (str.Split(':'))[1];
                                            cat = Globals.db.TruncateString(cat, 50);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            } else {
                                // The budget goes to the year and period currently shown in the
                                // view, not to a date from the file.
                                if ((cat != "(none)") || (amount != 0)) {
                                    Globals.db.CreateBudgetEntry(cat, Globals.View.GetYear(), Globals.View.GetPeriod(), budgetNotes, amount);
                                }
                            }
                        }
                    } catch (Exception ex) {
                        // The whole file is logged again for every failing line, while the line
                        // itself is collected for the final message.
                        Log.Write(ex, File.ReadAllText(fileName));
                        unknownLines += "\n" + line;
                    }
                }
            }

            if (unknownLines != "") {
                // Alert user of skipped rows
                Globals.frmController.MessageBox("Invalid data was found while importing. The following lines were skipped:" + unknownLines, MessageBoxImage.Exclamation);
            }
        }

        private string GetTagString(string line, string tag) {
            // Decodes the three entities that EscapeSgml writes, in reverse order, so "&amp;lt;"
            // becomes "&lt;" and not "<".
            return ReadTag(line, tag).Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
        }

        /// <summary>
        /// Returns the trimmed text from the first occurrence of the tag up to the next '&lt;' or
        /// the end of text, and returns "" when the tag is absent;
        /// "&lt;TRNAMT&gt;-12.50\n&lt;FITID&gt;" gives "-12.50".
        /// </summary>
        private string ReadTag(string line, string tag) {
            int start = line.IndexOf(tag);

            if (start == -1)
                return @"";

            start += tag.Length;

            int end = line.IndexOf(@"<", start);
            if (end == -1)
                end = line.Length;

            int count = end - start;

            return line.Substring(start, count).Trim();
        }

        /// <summary>
        /// Returns the text between the next start and end tags at or after start, with '\n'
        /// removed, and advances start past the end tag; if either tag is missing it returns "" and
        /// leaves start unchanged.
        /// </summary>
        private string GetSection(ref int start, string line, string tag) {
            string startToken = "<" + tag + ">";
            string endToken = "</" + tag + ">";

            int midPoint = line.IndexOf(startToken, start);

            if (midPoint != -1)
                midPoint += startToken.Length;
            else
                return @"";

            int endPoint = line.IndexOf(endToken, midPoint);

            if (endPoint != -1) {
                start = endPoint + endToken.Length;
                endPoint = endPoint - midPoint;
            } else
                return @"";

            return line.Substring(midPoint, endPoint).Replace("\n", "");
        }

        private bool SelectAccount(ref string accountID) {
            bool select = true;

            // A non-empty ID that already exists in Account is used without asking.
            if (accountID != "")
                if (Globals.db.RowExists("Account", "AccountID = @p0", new object[] { accountID }))
                    select = false;

            if (select) {
                // The dialog shows with status "Ready" and an arrow cursor; its result decides
                // whether the import continues, and it may rewrite accountID.
                using (new StatusScope("Ready")) {
                    using (new CursorScope(Cursors.Arrow)) {
                        return frmSelectAccount.Select(ref accountID);
                    }
                }
            } else {
                return true;
            }
        }
    }
}
