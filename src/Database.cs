/*
 * Opens a Jet database file through OleDb and serves as the data layer for the grid-based views.
 * On construction it creates the file and base tables if they are missing, keeps a backup copy,
 * and upgrades the schema to version 6. General helpers (Execute, Fill, FindRow, RowExists) bind
 * values to positional @pN placeholders. View-specific methods build on those helpers to bind the
 * grid, validate edited rows, total, rebalance, copy budgets, and move or split transactions. Most
 * of them read the current year, period and account from Globals.View, and some read the grid's
 * active row, so they act on whatever the UI has selected.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace Nortetro.FinanceExplorer
{
    /// <summary>
    /// mfe Data Access Layer
    /// </summary>
    class Database : IDisposable
    {
        /// <summary>
        /// Single connection opened by the constructor and shared by every command in the class;
        /// Dispose releases it.
        /// </summary>
        private OleDbConnection conn = new OleDbConnection();
        /// <summary>
        /// Grid captured at the end of the constructor; GetRows binds to it, and DeleteRow,
        /// MoveMonth and SplitTransaction read the active row's cells from it.
        /// </summary>
        private NordeNex mGrid;

        public static readonly DateTime MaxDateTime = new DateTime(2999, 12, 31, 23, 59, 59);
        public static readonly DateTime MinDateTime = new DateTime(1971, 1, 1, 0, 0, 0);

        /// <summary>
        /// Ordinals into the COLS_ACCOUNT select list: Description 0, AccountID 1, OpeningBalance
        /// 2, TotBalance 3, Sequence 4, Type 5. IsValidRow indexes rows by these, so reordering the
        /// select list means changing them too.
        /// </summary>
        private const int Col_Account_Description = 0;
        private const int Col_Account_AccountID = 1;
        private const int Col_Account_Sequence = 4;
        private const int Col_Account_Type = 5;

        /// <summary>
        /// Ordinals into COLS_BUDGET: Category 0, Amount 1, Sequence 2, Year 3, Period 4,
        /// CategoryGroup 5.
        /// </summary>
        private const int Col_Budget_Category = 0;
        private const int Col_Budget_Sequence = 2;
        private const int Col_Budget_Year = 3;
        private const int Col_Budget_Period = 4;
        private const int Col_Budget_Group = 5;

        /// <summary>
        /// Ordinals into COLS_TRANS: Category is the fifth field (4), AccountID 6, Year 7, Period
        /// 8, Sequence 10; Notes at 5 is the aliased PayeeName.
        /// </summary>
        private const int Col_Trans_Category = 4;
        private const int Col_Trans_AccountID = 6;
        private const int Col_Trans_Year = 7;
        private const int Col_Trans_Period = 8;
        private const int Col_Trans_Sequence = 10;

        /// <summary>
        /// AccountID is the eighth field of COLS_INVESTMENT (7) and the fifth of COLS_LOAN (4).
        /// </summary>
        private const int Col_Investment_AccountID = 7;
        private const int Col_Loan_AccountID = 4;

        /// <summary>
        /// Select lists used by GetRows; each field's position must match the ordinal constants
        /// above. PayeeName is exposed as Notes, and TotBalance is computed in SQL and later
        /// replaced by a local column expression.
        /// </summary>
        private const string COLS_BUDGET = "Category, Amount, Sequence, Year, Period, CategoryGroup";
        private const string COLS_ACCOUNT = "Description, AccountID, OpeningBalance, (OpeningBalance + CurrentBalance) as TotBalance, Sequence, Type, CurrentBalance";
        private const string COLS_TRANS = "PostDate, Description, Amount, CheckID, Category, PayeeName AS Notes, AccountID, Year, Period, FITID, Sequence, SubSequence";
        private const string COLS_INVESTMENT = "StockSymbol, StockName, PurchaseDate, PurchasePrice, Quantity, LastPrice, Total, AccountID, Sequence";
        private const string COLS_LOAN = "Description, OriginalAmount, PaidAmount, InterestRate, AccountID, Sequence";

        /// <summary>
        /// Order matters: the file must exist before it is backed up, the connection must be open
        /// before tables are created, and UpgradeSchema runs even on a new file to take the
        /// version-0 tables to the current version. Globals.frmController must already be set when
        /// this runs.
        /// </summary>
        public Database()
        {
            // Despite its name, this holds a file path; the provider prefix is added when the
            // connection string is built.
            string connString = GetDatabasePath();
            bool isNew = !File.Exists(connString);
            if (isNew)
            {
                CreateDatabase(connString);
            }
            // The backup is taken before the connection opens and before any schema change.
            // Passing true overwrites the previous .bak, so only the latest copy is kept.
            File.Copy(connString, connString + ".bak", true);
            conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + connString;
            conn.Open();

            if (isNew)
            {
                // Base tables are created only for a file made just now; existing files are left
                // to UpgradeSchema.
                CreateTables();
            }
            UpgradeSchema();

            mGrid = Globals.frmController.Grid;
        }

        /// <summary>
        /// A non-empty DatabasePath setting is returned as is; otherwise the default db\mfe.mdb
        /// path is resolved through MLPath.
        /// </summary>
        private string GetDatabasePath()
        {
            string dbPath = Util.GetSetting("DatabasePath", "Settings");
            if (dbPath != "")
            {
                return dbPath;
            }
            else
            {
                return MLPath.GetFullPath(@"db\mfe.mdb");
            }
        }

        /// <summary>
        /// Creates an empty Jet 4.0 database file, and its folder.
        /// </summary>
        private static void CreateDatabase(string path)
        {
            // CreateDirectory does nothing if the folder already exists, so this is harmless when
            // only the file is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // The ADOX catalog is created late-bound through COM; Create writes the empty file.
            // The catalog's connection is then closed so the file is not held open when OleDb
            // opens it.
            dynamic catalog = Activator.CreateInstance(Type.GetTypeFromProgID("ADOX.Catalog"));
            catalog.Create("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
            catalog.ActiveConnection.Close();
        }

        /// <summary>
        /// Creates the base tables as they stand at schema version 0, for UpgradeSchema to bring up to date.
        /// </summary>
        private void CreateTables()
        {
            // Account keys on an autoincrement Sequence, which IsValidRow and DeleteRow use to
            // identify a row.
            Execute("CREATE TABLE Account ([Description] TEXT(50), [AccountID] TEXT(50), [OpeningBalance] CURRENCY DEFAULT 0, [CurrentBalance] CURRENCY DEFAULT 0, [Sequence] AUTOINCREMENT, [Type] TEXT(50), CONSTRAINT PrimaryKey PRIMARY KEY([Sequence]))");
            Execute("CREATE TABLE Budget ([Category] TEXT(50), [Amount] CURRENCY DEFAULT 0, [Sequence] AUTOINCREMENT, [Year] LONG, [Period] LONG, [CategoryGroup] TEXT(50), CONSTRAINT PrimaryKey PRIMARY KEY([Sequence]))");
            // Trans.Sequence is a plain LONG assigned by GetNextSequence. The composite key
            // (Sequence, SubSequence) lets split parts share one Sequence and differ only by
            // SubSequence.
            Execute("CREATE TABLE Trans ([PostDate] DATETIME, [Description] TEXT(50), [Amount] CURRENCY DEFAULT 0, [CheckID] TEXT(50), [Category] TEXT(50), [PayeeName] TEXT(255), [AccountID] TEXT(50), [Year] LONG, [Period] LONG, [FITID] TEXT(255), [Sequence] LONG, [SubSequence] LONG DEFAULT 0, CONSTRAINT PrimaryKey PRIMARY KEY([Sequence], [SubSequence]))");
            Execute("CREATE TABLE Investment ([StockSymbol] TEXT(50), [StockName] TEXT(50), [PurchaseDate] DATETIME, [PurchasePrice] CURRENCY DEFAULT 0, [Quantity] CURRENCY DEFAULT 0, [LastPrice] CURRENCY DEFAULT 0, [Total] CURRENCY DEFAULT 0, [AccountID] TEXT(50), [Sequence] AUTOINCREMENT, CONSTRAINT PrimaryKey PRIMARY KEY([Sequence]))");
            // Loan is created without a primary key; upgrade step 5 adds one on (AccountID,
            // Sequence).
            Execute("CREATE TABLE Loan ([Description] TEXT(50), [OriginalAmount] CURRENCY DEFAULT 0, [PaidAmount] CURRENCY DEFAULT 0, [InterestRate] SINGLE DEFAULT 0, [AccountID] TEXT(50), [Sequence] AUTOINCREMENT)");
        }

        /// <summary>
        /// The schema version is stored as the name of the only column of _SchemaVersion. Each case
        /// falls through with goto, so a database at version N runs every step from N through 5.
        /// For example, version 3 runs steps 3, 4 and 5, then drops column "3" and adds column "6".
        /// Version 6 or higher reaches default and returns with no change.
        /// </summary>
        private void UpgradeSchema()
        {
            int schemaVersion = GetSchemaVersion();
            switch (schemaVersion)
            {
                case 0:
                    // Creates the version table with a column named 0; that column is dropped
                    // again at the end of the upgrade.
                    Execute("CREATE TABLE _SchemaVersion (0 LONG)");
                    Execute("ALTER TABLE Loan ALTER COLUMN InterestRate Single");
                    goto case 1;

                case 1:
                    // Existing rows get YES explicitly by the following UPDATE; the budget Actual
                    // queries include only accounts with BudgetInclude true.
                    Execute("ALTER TABLE Account ADD COLUMN BudgetInclude YESNO NOT NULL DEFAULT YES");
                    Execute("UPDATE Account SET BudgetInclude = YES");
                    goto case 2;

                case 2:
                    Execute("CREATE TABLE CategoryRule ([Column] TEXT(30) NOT NULL DEFAULT '', [Rule] TEXT(30) NOT NULL DEFAULT '', [Value] TEXT(30) NOT NULL DEFAULT '', [Category] TEXT(50) NOT NULL DEFAULT '', [Sequence] INTEGER NOT NULL, RowID AUTOINCREMENT NOT NULL, CONSTRAINT PrimaryKey PRIMARY KEY(RowID))");
                    goto case 3;

                case 3:
                    Execute("ALTER TABLE Investment ALTER COLUMN Quantity Currency");
                    goto case 4;

                case 4:
                    Execute("ALTER TABLE Trans ALTER COLUMN PayeeName varchar(255)");
                    goto case 5;

                case 5:
                    Execute("ALTER TABLE Loan ADD CONSTRAINT PrimaryKey PRIMARY KEY(AccountID, Sequence)");
                    break;

                default:
                    return;
            }
            // Replaces the version column; the hard-coded 6 is the number after the last case and
            // must be raised whenever a step is added.
            Execute("ALTER TABLE _SchemaVersion DROP COLUMN " + schemaVersion);
            Execute("ALTER TABLE _SchemaVersion ADD  COLUMN " + 6 + " LONG");
            return;
        }

        /// <summary>
        /// A database with no _SchemaVersion table returns no column metadata and counts as version
        /// 0. Otherwise the first column's name is parsed as the version, which relies on the table
        /// having exactly one column.
        /// </summary>
        private int GetSchemaVersion()
        {
            DataRowCollection masterTable = GetTableMetadata("_SchemaVersion");
            if (masterTable.Count == 0)
                return 0;

            String latestVersion = (String)masterTable[0]["COLUMN_NAME"];
            return int.Parse(latestVersion);
        }

        /// <summary>
        /// The restriction array is catalog, schema, table, column, so only the table name filters.
        /// The result has one row per column and is empty when the table does not exist.
        /// </summary>
        public DataRowCollection GetTableMetadata(string tableName)
        {
            DataTable table = conn.GetOleDbSchemaTable(
                 OleDbSchemaGuid.Columns,
                 new object[] { null, null, tableName, null });
            return table.Rows;
        }

        /// <summary>
        /// Matches the column name case-insensitively; returns null when the table has no such
        /// column.
        /// </summary>
        private static DataRow GetColumnMetadata(DataRowCollection masterTable, string columnName)
        {
            foreach (DataRow row in masterTable)
            {
                if (string.Equals((string)row["COLUMN_NAME"], columnName, StringComparison.OrdinalIgnoreCase))
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Executes a non-query statement against the database.
        /// </summary>
        /// <param name="commandText">The query to execute</param>
        /// <param name="parameters">The query parameters</param>
        public void Execute(string commandText, params object[] parameters)
        {
            using (OleDbCommand command = new OleDbCommand(commandText, conn))
            {
                AddParameters(command, parameters);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the active row in a given view
        /// </summary>
        public void DeleteRow(Views view, bool noActualDelete)
        {
            if (!noActualDelete)
            {
                switch (view)
                {
                    case Views.Account:
                    case Views.Investment:
                    case Views.Loan:
                        Execute("DELETE FROM Account WHERE Sequence = @p0", Globals.View.GetAccountSequence());
                        break;
                }
            }
            else if (view == Views.Budget)
            {
                // The same filter text is used for the existence check and the UPDATE, so both
                // take category, year, period in that order.
                string filter1 = "Trans.Category = @p0 AND Year = @p1 AND Period = @p2";
                if (RowExists("Trans", filter1, mGrid.GetCellValueString(Col_Budget_Category), Globals.View.GetYear(), Globals.View.GetPeriod()))
                {
                    CreateBudgetEntry("(none)", Globals.View.GetYear(), Globals.View.GetPeriod());
                    Execute("UPDATE Trans SET Category = '(none)' WHERE " + filter1, mGrid.GetCellValueString(Col_Budget_Category), Globals.View.GetYear(), Globals.View.GetPeriod());
                }
            }
        }

        /// <summary>
        /// Validates a grid row before saving and fills in derived or defaulted columns. On the
        /// first failure it returns false with the offending column ordinal and a message. Tables
        /// not listed pass unchanged. The Trans case also writes to the database through
        /// CreateBudgetEntry, so validation is not free of side effects.
        /// </summary>
        public bool IsValidRow(DataRow row, bool isNew, out int columnID, out string errorMessage)
        {
            columnID = 0;
            errorMessage = null;
            switch (row.Table.TableName)
            {
                case "Account":
                    if (DbIsNullOrEmpty(row[Col_Account_Description]))
                    {
                        errorMessage = "Please enter an account description.";
                        columnID = Col_Account_Description;
                        return false;
                    }

                    if (DbIsNullOrEmpty(row[Col_Account_AccountID]))
                    {
                        errorMessage = "Please enter an account #.";
                        columnID = Col_Account_AccountID;
                        return false;
                    }

                    bool accountExists;
                    if (isNew)
                    {
                        accountExists = RowExists("Account", "AccountID = @p0", (String)row[Col_Account_AccountID]);
                    }
                    else
                    {
                        // For an existing row, its own Sequence is excluded so an unchanged
                        // AccountID does not count as a duplicate of itself.
                        accountExists = RowExists("Account", "AccountID = @p0 AND Sequence <> @p1", (String)row[Col_Account_AccountID], (int)row[Col_Account_Sequence]);
                    }

                    if (accountExists)
                    {
                        errorMessage = "That account already exists.";
                        columnID = Col_Account_AccountID;
                        return false;
                    }

                    // The account type is forced to that of the current view, so a saved row stays
                    // in the list that is showing it.
                    row[Col_Account_Type] = Globals.View.GetAccountType();
                    break;

                case "Budget":
                    if (DbIsNullOrEmpty(row[Col_Budget_Category]))
                    {
                        errorMessage = "Please enter a category.";
                        columnID = Col_Budget_Category;
                        return false;
                    }

                    bool categoryExists;
                    if (isNew)
                    {
                        // Categories must be unique within one year and period; the same name in
                        // another period is allowed.
                        categoryExists = RowExists("Budget", "Category = @p0 AND [Year] = @p1 AND Period = @p2", (String)row[Col_Budget_Category], Globals.View.GetYear(), Globals.View.GetPeriod());
                    }
                    else
                    {
                        categoryExists = RowExists("Budget", "Category = @p0 AND [Year] = @p1 AND Period = @p2 AND Sequence <> @p3", (String)row[Col_Budget_Category], Globals.View.GetYear(), Globals.View.GetPeriod(), (int)row[Col_Budget_Sequence]);
                    }

                    if (categoryExists)
                    {
                        errorMessage = "That category already exists.";
                        columnID = Col_Budget_Category;
                        return false;
                    }

                    if (DbIsNullOrEmpty(row[Col_Budget_Group]))
                    {
                        // A blank group falls back to Mfe.NONECATEGORY so budget grouping and
                        // ordering always have a value.
                        row[Col_Budget_Group] = Mfe.NONECATEGORY;
                    }

                    // Year and period are overwritten with the displayed ones, so a saved budget
                    // row always belongs to the period on screen.
                    row[Col_Budget_Year] = Globals.View.GetYear();
                    row[Col_Budget_Period] = Globals.View.GetPeriod();
                    break;

                case "Investment":
                    // Total is recomputed only when both LastPrice and Quantity are set, e.g.
                    // 12.50 × 8 = 100.00; otherwise the existing Total is kept.
                    row[Col_Investment_AccountID] = Globals.View.GetAccountID();
                    if (row[COL_INVESTMENT.LastPrice] != DBNull.Value && row[COL_INVESTMENT.Quantity] != DBNull.Value)
                    {
                        row[COL_INVESTMENT.Total] = (decimal)row[COL_INVESTMENT.LastPrice] * (decimal)row[COL_INVESTMENT.Quantity];
                    }
                    break;

                case "Loan":
                    row[Col_Loan_AccountID] = Globals.View.GetAccountID();
                    break;

                case "Trans":
                    // Only new transactions get the current account, year, period and a fresh
                    // Sequence; edited rows keep theirs, so moving a row between periods is left
                    // to MoveMonth.
                    if (isNew)
                    {
                        row[Col_Trans_AccountID] = Globals.View.GetAccountID();
                        row[Col_Trans_Year] = Globals.View.GetYear();
                        row[Col_Trans_Period] = Globals.View.GetPeriod();
                        row[Col_Trans_Sequence] = GetNextSequence();
                    }

                    if (DbIsNullOrEmpty(row[Col_Trans_Category]))
                    {
                        row[Col_Trans_Category] = Mfe.NONECATEGORY;
                    }
                    // Ensures a Budget row exists for the transaction's category in the displayed
                    // period, so the Budget view lists every category that has transactions.
                    CreateBudgetEntry((string)row[Col_Trans_Category], Globals.View.GetYear(), Globals.View.GetPeriod());
                    break;
            }
            return true;
        }

        /// <summary>
        /// A DBNull value counts as empty. Any other value is cast to string, so a non-string value
        /// raises InvalidCastException, unlike the public IsNullOrEmpty.
        /// </summary>
        private static bool DbIsNullOrEmpty(object value)
        {
            if (value == DBNull.Value)
            {
                return true;
            }
            return (string.IsNullOrEmpty((string)value));
        }

        /// <summary>
        /// Copies the latest earlier Budget to the given year/period,
        /// deleting any items not in the original Budget.
        /// </summary>
        /// <param name="toYear"></param>
        /// <param name="toPeriod"></param>
        public void CopyBudget(int toYear, int toPeriod)
        {
            DataTable prev = Fill("SELECT TOP 1 Year, Period FROM Budget WHERE (Year < @p0 OR (Year = @p1 AND Period < @p2)) AND Category <> '" + Mfe.NONECATEGORY + "' ORDER BY Year DESC, Period DESC", toYear, toYear, toPeriod);
            if (prev.Rows.Count > 0)
            {
                // When no earlier budget exists, the target period is left untouched.
                CopyBudget((int)prev.Rows[0]["Year"], (int)prev.Rows[0]["Period"], toYear, toPeriod);
            }
        }

        /// <summary>
        /// Copies a Budget from a given year/period to another year/period,
        /// deleting any items not in the original Budget.
        /// </summary>
        /// <param name="fromYear"></param>
        /// <param name="fromPeriod"></param>
        public void CopyBudget(int fromYear, int fromPeriod, int toYear, int toPeriod)
        {
            // If no source budget, there's nothing to do
            DataTable fromBudget = Fill("SELECT * FROM Budget WHERE Year = @p0 AND Period = @p1", fromYear, fromPeriod);
            if (fromBudget.Rows.Count == 0)
                return;

            // Copy items from previous budget
            foreach (DataRow fromBudgetRow in fromBudget.Rows)
            {
                string category = (string)fromBudgetRow["Category"];
                object categoryGroup = fromBudgetRow["CategoryGroup"];
                object amount = fromBudgetRow["Amount"];
                // Insert or update keyed on year, period and category, since Sequence differs
                // between periods.
                if (!RowExists("Budget", "Year = @p0 AND Period = @p1 AND Category = @p2", toYear, toPeriod, category))
                {
                    Execute("INSERT INTO [Budget] ([Year], Period, Category, CategoryGroup, Amount) VALUES(@p0, @p1, @p2, @p3, @p4)", toYear, toPeriod, category, categoryGroup, amount);
                }
                else
                {
                    Execute("UPDATE [Budget] SET CategoryGroup = @p0, Amount = @p1 WHERE Year = @p2 AND Period = @p3 AND Category = @p4", categoryGroup, amount, toYear, toPeriod, category);
                }
            }

            // Delete Budget Categories that aren't present in the Previous Budget
            bool addedNoneCategory = false;
            // The target is re-read after the upserts, so every row seen here is either copied
            // from the source or pre-existing in the target.
            DataTable thruBudget = Fill("SELECT * FROM Budget WHERE Year = @p0 AND Period = @p1", toYear, toPeriod);
            foreach (DataRow thruBudgetRow in thruBudget.Rows)
            {
                string category = (string)thruBudgetRow["Category"];
                // The catch-all category is never removed, because transactions are reassigned to
                // it.
                if (!string.Equals(category, Mfe.NONECATEGORY, StringComparison.Ordinal))
                {
                    if (!RowExists("Budget", "Year = @p0 AND Period = @p1 AND Category = @p2", fromYear, fromPeriod, category))
                    {
                        // Change Uncategorized transactions to "(none)"
                        DataTable deleteTrans = Fill("SELECT Category FROM Trans WHERE Year = @p0 AND Period = @p1 AND Category = @p2", toYear, toPeriod, category);
                        // The Mfe.NONECATEGORY budget entry is created only if at least one
                        // transaction is affected, and addedNoneCategory limits that to once per
                        // call.
                        foreach (DataRow dRow in deleteTrans.Rows)
                        {
                            if (!addedNoneCategory)
                            {
                                addedNoneCategory = true;
                                CreateBudgetEntry(Mfe.NONECATEGORY, toYear, toPeriod);
                            }
                            Execute("UPDATE Trans SET Category = '" + Mfe.NONECATEGORY + "' WHERE Year = @p0 AND Period = @p1 AND Category = @p2", toYear, toPeriod, category);
                        }

                        // Delete the Budget entry
                        Execute("DELETE FROM [Budget] WHERE Year = @p0 AND Period = @p1 AND Category = @p2", toYear, toPeriod, category);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the given transaction one month forward (increment 1) or back
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="subSequence"></param>
        /// <param name="increment"></param>
        public void MoveMonth(int sequence, int subSequence, int increment)
        {
            // Retrieve the current Year and Period from db
            DataRow row = FindRow("SELECT Year, Period FROM Trans WHERE Trans.Sequence = @p0 AND Trans.SubSequence = @p1", sequence, subSequence);
            int newYear;
            int newPeriod;
            int prevPeriod = (int)row["Period"];
            if (increment == 1)
            {
                newYear = prevPeriod == 12 ? (int)row["Year"] + 1 : (int)row["Year"];
                newPeriod = prevPeriod == 12 ? 1 : prevPeriod + 1;
            }
            else
            {
                newYear = prevPeriod == 1 ? (int)row["Year"] - 1 : (int)row["Year"];
                newPeriod = prevPeriod == 1 ? 12 : prevPeriod - 1;
            }

            // Create Budget Entry
            string category = mGrid.GetCellValueString(Col_Trans_Category);
            // The target period's budget entry is created before the update, so the moved
            // transaction always has a matching budget line.
            CreateBudgetEntry(category, newYear, newPeriod);

            // Update transaction
            Execute("UPDATE Trans SET [Year] = @p0, [Period] = @p1 WHERE [Sequence] = @p2 AND [SubSequence] = @p3", newYear, newPeriod, sequence, subSequence);
        }

        /// <summary>
        /// Attempts to create a new Budget entry if one doesn't already exist
        /// </summary>
        /// <param name="category"></param>
        /// <param name="year"></param>
        /// <param name="period"></param>
        /// <param name="categoryGroup"></param>
        /// <param name="amount"></param>
        public void CreateBudgetEntry(string category, int year, int period, string categoryGroup = Mfe.NONECATEGORY, decimal amount = 0.0m)
        {
            // Inserts only when no row matches. The named placeholders are bound positionally as
            // @p0 and so on, so the argument order (year, period, category, group, amount) is what
            // counts. The defaults give a zero amount in the Mfe.NONECATEGORY group.
            if (!RowExists("Budget", "Year = @Year AND Period = @Period AND Category = @Category", year, period, category))
            {
                Execute("INSERT INTO Budget ([Year], Period, Category, CategoryGroup, Amount) VALUES(@Year, @Period, @Category, @CategoryGroup, @Amount)", year, period, category, categoryGroup, amount);
            }
        }

        /// <summary>
        /// Supplies a DataTable for a given view and binds the NordeNex to it
        /// </summary>
        public DataTable GetRows(Views view)
        {
            string selectFields = "";
            string orderBy = "";
            string table = "";
            string filter = "";
            OleDbCommand selectCommand = new OleDbCommand();
            OleDbCommand updateCommand = null;
            OleDbCommand deleteCommand = null;

            switch (view)
            {
                case Views.Budget:
                    orderBy = "CategoryGroup, Category";
                    selectFields = COLS_BUDGET;
                    // Actual sums the transactions of budget-included accounts in the row's own
                    // year, period and category.
                    selectFields += ", (SELECT SUM(Amount) FROM Account INNER JOIN Trans ON Account.AccountID = Trans.AccountID WHERE Account.BudgetInclude = true AND Year = Budget.Year AND Period = Budget.Period AND Category = Budget.Category) AS Actual";
                    // Unnamed variance column: Actual, or 0 when there are no transactions, minus
                    // the budget Amount. For Amount 100 and Actual 80 it gives -20; with no
                    // transactions it gives -100.
                    selectFields += ", (IIF(ISNULL([Actual]), 0, [Actual]) - Amount)";
                    table = "Budget";
                    filter = "Year = @Year AND Period = @Period";
                    // Added in the same order as the filter's placeholders, Year then Period.
                    selectCommand.Parameters.Add("Year", OleDbType.Integer).Value = Globals.View.GetYear();
                    selectCommand.Parameters.Add("Period", OleDbType.Integer).Value = Globals.View.GetPeriod();
                    // Each parameter takes its value from the named source column when the adapter
                    // saves a row. They are added in the order the placeholders appear, ending
                    // with Sequence for the WHERE clause.
                    updateCommand = new OleDbCommand("UPDATE [Budget] SET [Category] = @Category, [Amount] = @Amount, [Year] = @Year, [Period] = @Period, [CategoryGroup] = @CategoryGroup WHERE [Sequence] = @Sequence");
                    updateCommand.Parameters.Add("@Category", OleDbType.VarWChar, 0, "Category");
                    updateCommand.Parameters.Add("@Amount", OleDbType.Currency, 0, "Amount");
                    updateCommand.Parameters.Add("@Year", OleDbType.Integer, 0, "Year");
                    updateCommand.Parameters.Add("@Period", OleDbType.Integer, 0, "Period");
                    updateCommand.Parameters.Add("@CategoryGroup", OleDbType.VarWChar, 0, "CategoryGroup");
                    updateCommand.Parameters.Add("@Sequence", OleDbType.Integer, 0, "Sequence");

                    deleteCommand = new OleDbCommand("DELETE FROM [Budget] WHERE [Sequence] = @Sequence");
                    deleteCommand.Parameters.Add("@Sequence", OleDbType.Integer, 0, "Sequence");
                    break;

                case Views.Account:
                    orderBy = "Description";
                    selectFields = COLS_ACCOUNT;
                    table = "Account";
                    filter = "Type = @Type";
                    selectCommand.Parameters.Add("Type", OleDbType.WChar, 50).Value = Globals.View.GetAccountType();
                    break;

                case Views.Trans:
                    orderBy = "PostDate DESC, Sequence DESC, SubSequence";
                    selectFields = COLS_TRANS;
                    table = "Trans";
                    // The filter's placeholders are AccountID, Period, Year, so the parameters are
                    // added in exactly that order.
                    filter = "AccountID = @AccountID AND Period = @Period AND Year = @Year";
                    selectCommand.Parameters.Add("AccountID", OleDbType.WChar, 50).Value = Globals.View.GetAccountID();
                    selectCommand.Parameters.Add("Period", OleDbType.Integer).Value = Globals.View.GetPeriod();
                    selectCommand.Parameters.Add("Year", OleDbType.Integer).Value = Globals.View.GetYear();
                    break;

                case Views.Investment:
                    orderBy = "PurchaseDate";
                    selectFields = COLS_INVESTMENT;
                    table = "Investment";
                    filter = "AccountID = @AccountID";
                    selectCommand.Parameters.Add("AccountID", OleDbType.WChar, 50).Value = Globals.View.GetAccountID();
                    break;

                case Views.Loan:
                    orderBy = "Description";
                    selectFields = COLS_LOAN;
                    // Unnamed computed column for the remaining loan balance, matching the sum
                    // CalcTotals and UpdateBalance use.
                    selectFields += ", (OriginalAmount - PaidAmount)";
                    table = "Loan";
                    filter = "AccountID = @AccountID";
                    selectCommand.Parameters.Add("AccountID", OleDbType.WChar, 50).Value = Globals.View.GetAccountID();
                    break;
            }

            string queryText = "SELECT " + selectFields + " FROM " + table + (filter == "" ? "" : " WHERE " + filter) + " ORDER BY " + orderBy;
            selectCommand.CommandText = queryText;
            selectCommand.Connection = conn;

            DataTable dataTable = mGrid.Bind(table, selectCommand, updateCommand, deleteCommand);
            // TotBalance becomes a local DataColumn expression, so it recalculates in the grid as
            // soon as either balance is edited, without re-querying.
            if (view == Views.Account)
            {
                dataTable.Columns[COL_ACCOUNT.TotBalance].Expression = "OpeningBalance + CurrentBalance";
            }
            return dataTable;
        }

        /// <summary>
        /// Calculates the total amount for each view
        /// </summary>
        public void CalcTotals(Views view, out decimal total1, out decimal total2)
        {
            total1 = 0m;
            total2 = 0m;
            DataTable dataTable;
            switch (view)
            {
                case Views.Budget:
                    // total budget
                    dataTable = Fill("SELECT SUM( Amount ) AS TotAmount FROM Budget WHERE Year = @p0 AND Period = @p1", Globals.View.GetYear(), Globals.View.GetPeriod());
                    total1 = NotNull<decimal>(dataTable.Rows[0]["TotAmount"]);

                    // total actuals
                    dataTable = Fill("SELECT SUM( Amount ) AS TotAmount FROM Account INNER JOIN Trans ON Account.AccountID = Trans.AccountID WHERE Account.BudgetInclude = true AND Year = @p0 AND Period = @p1", Globals.View.GetYear(), Globals.View.GetPeriod());
                    total2 = NotNull<decimal>(dataTable.Rows[0]["TotAmount"]);
                    break;

                case Views.Account:
                    dataTable = Fill("SELECT SUM( OpeningBalance ) AS TotOpn, SUM( CurrentBalance ) AS TotCur FROM Account WHERE Type = @p0", Globals.View.GetAccountType());
                    total1 = NotNull<decimal>(dataTable.Rows[0]["TotOpn"]);
                    total2 = total1 + NotNull<decimal>(dataTable.Rows[0]["TotCur"]);
                    break;

                case Views.Trans:
                    // running balance
                    dataTable = Fill("SELECT OpeningBalance FROM Account WHERE Sequence = @p0", Globals.View.GetAccountSequence());
                    decimal balance = NotNull<decimal>(dataTable.Rows[0]["OpeningBalance"]);
                    // Includes every transaction up to and including the displayed period across
                    // all years. The year is passed twice for the two positional placeholders.
                    dataTable = Fill("SELECT SUM( Amount ) AS TotAmount FROM Trans WHERE AccountID = @p0 AND ( Year < @p1 OR ( Year = @p2 AND Period <= @p3) )", Globals.View.GetAccountID(), Globals.View.GetYear(), Globals.View.GetYear(), Globals.View.GetPeriod());
                    // Running balance = opening balance + all transactions to date; for example,
                    // 1000 opening plus -250 to date gives 750.
                    total1 = balance + NotNull<decimal>(dataTable.Rows[0]["TotAmount"]);
                    break;

                case Views.Investment:
                    dataTable = Fill("SELECT sum( Total ) AS TotAmount FROM Investment WHERE AccountID = @p0", Globals.View.GetAccountID());
                    total1 = NotNull<decimal>(dataTable.Rows[0]["TotAmount"]);
                    break;

                case Views.Loan:
                    dataTable = Fill("SELECT SUM( OriginalAmount - PaidAmount ) AS TotAmount FROM Loan WHERE AccountID = @p0", Globals.View.GetAccountID());
                    total1 = NotNull<decimal>(dataTable.Rows[0]["TotAmount"]);
                    break;
            }
        }

        /// <summary>
        /// Updates the CurrentBalance for the given account to its current total
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="accountID"></param>
        public void UpdateBalance(string tableName, string accountID)
        {
            decimal currentBalance;
            DataTable dataTable;
            switch (tableName)
            {
                case "Trans":
                    dataTable = Fill("SELECT SUM( Amount ) AS TotAmount FROM Trans WHERE AccountID = @p0", accountID);
                    break;

                case "Investment":
                    dataTable = Fill("SELECT sum( Total ) AS TotAmount FROM Investment WHERE AccountID = @p0", accountID);
                    break;

                case "Loan":
                    dataTable = Fill("SELECT sum( OriginalAmount - PaidAmount ) AS TotAmount FROM Loan WHERE AccountID = @p0", accountID);
                    break;
                default:
                    return;
            }
            currentBalance = NotNull<decimal>(dataTable.Rows[0]["TotAmount"]);
            Execute("UPDATE Account SET CurrentBalance = @p0 WHERE AccountID = @p1", currentBalance, accountID);
        }

        /// <summary>
        /// The original transaction keeps amount1, and a copy with amount2 is inserted under the
        /// next SubSequence of the same Sequence. The copy inherits every other column, including
        /// year, period and category. No check is made that the two amounts add up to the original.
        /// </summary>
        public void SplitTransaction(int sequence, int subSequence, decimal amount1, decimal amount2)
        {
            // The next SubSequence is MAX + 1 for the Sequence in the grid's active row rather
            // than the sequence argument, so the grid must be on the same transaction; with only
            // SubSequence 0 present, the new part gets 1.
            int subSequence2 = (int)FindRow("SELECT MAX( SubSequence ) + 1 AS NextSubSequence FROM Trans WHERE Trans.Sequence = @p0", mGrid.GetCellValueInt(Col_Trans_Sequence))["NextSubSequence"];
            DataRow origTrans = FindRow("SELECT * FROM Trans WHERE Trans.Sequence = @p0 AND Trans.SubSequence = @p1", sequence, subSequence);

            // First update the current transaction's amount
            Execute("UPDATE Trans SET Amount = @p0 WHERE Trans.Sequence = @p1 AND Trans.SubSequence = @p2", amount1, sequence, subSequence);

            // Then insert a transaction with the remaining amount
            DataRow row = CloneRow(origTrans);
            row["Amount"] = amount2;
            row["SubSequence"] = subSequence2;
            // With SubSequence 1, "Groceries" becomes "Groceries (split #1)", cut to the 50
            // characters of the Description column.
            row["Description"] = TruncateString(GetString(row["Description"]) + " (split #" + subSequence2.ToString(CultureInfo.InvariantCulture) + ")", 50);
            InsertRow("Trans", row);
        }

        /// <summary>
        /// Truncates a string at a given length.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public string TruncateString(string text, int length)
        {
            string s = text;
            s = s.TrimStart();
            if (s.Length > length)
            {
                s = s.Substring(0, length);
            }
            s = s.TrimEnd();
            return s;
        }

        /// <summary>
        /// Shorthand for the Trans table, used by IsValidRow and CreateTransaction.
        /// </summary>
        private int GetNextSequence()
        {
            return GetNextSequence("Trans");
        }

        /// <summary>
        /// Returns the next available row sequence number for a given table.
        /// </summary>
        public int GetNextSequence(string table)
        {
            DataRow maxRow = Fill("SELECT MAX( Sequence ) AS NextSequence FROM " + table).Rows[0];
            if (maxRow["NextSequence"] == DBNull.Value)
            {
                return 1;
            }
            return (int)maxRow["NextSequence"] + 1;
        }

        /// <summary>
        /// Loads the whole result into a new DataTable; the reader and command are disposed before
        /// returning, so the table has no tie to the connection.
        /// </summary>
        public DataTable Fill(string selectQuery, params object[] parameters)
        {
            DataTable dataTable = new DataTable();
            using (OleDbCommand selectCommand = new OleDbCommand(selectQuery, conn))
            {
                AddParameters(selectCommand, parameters);
                using (OleDbDataReader dataReader = selectCommand.ExecuteReader())
                {
                    dataTable.Load(dataReader);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Fills a given DataTable with the result of the given SELECT query
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="selectQuery"></param>
        public void Fill(DataTable dataTable, string selectQuery)
        {
            dataTable.Rows.Clear();
            using (OleDbCommand selectCommand = new OleDbCommand(selectQuery, conn))
            {
                using (OleDbDataReader dataReader = selectCommand.ExecuteReader())
                {
                    dataTable.Load(dataReader);
                }
            }
        }

        /// <summary>
        /// Returns the first row or null, so callers must handle null when nothing matches.
        /// </summary>
        public DataRow FindRow(string selectQuery, params object[] parameters)
        {
            DataTable dataTable = Fill(selectQuery, parameters);
            if (dataTable.Rows.Count > 0)
            {
                return dataTable.Rows[0];
            }
            return null;
        }

        public bool RowExists(string table, string filter, params object[] parameters)
        {
            using (OleDbCommand existsCommand = conn.CreateCommand())
            {
                AddParameters(existsCommand, parameters);
                existsCommand.CommandText = "SELECT COUNT( 1 ) AS [Count] FROM [" + table + "] WHERE " + filter;
                int count = (int)existsCommand.ExecuteScalar();
                return (count > 0);
            }
        }

        private static void AddParameters(OleDbCommand command, object[] parameters)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i.ToString(CultureInfo.InvariantCulture), parameters[i]);
            }
        }

        /// <summary>
        /// Year and period come from the post date; a March post date gives Period 3. Sequence is
        /// the next Trans sequence, and SubSequence is left to its table default of 0.
        /// </summary>
        public void CreateTransaction(string accountID, string fitID, string checkID, DateTime postDate, decimal amount, string description, string notes, string category)
        {
            // Payee can be a max of 255 characters in the table schema, so truncate it
            string payee = TruncateString(notes, 255);

            Execute("INSERT INTO Trans (AccountID, FITID, CheckID, [Year], Period, PostDate, Amount, Description, PayeeName, Category, Sequence) " +
                    "VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                accountID, fitID, checkID, postDate.Year, postDate.Month, postDate, amount, description, payee, category, GetNextSequence());
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the shared connection; every other method needs it open, so the object is
        /// unusable afterwards.
        /// </summary>
        public void Dispose()
        {
            conn.Dispose();
        }

        #endregion IDisposable Members

        private void InsertRow(string tableName, DataRow row)
        {
            List<string> columnNames = new List<string>();
            List<string> paramNames = new List<string>();
            List<object> paramValues = new List<object>();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                columnNames.Add("[" + row.Table.Columns[i].ColumnName + "]");
                paramNames.Add("@p" + i.ToString(CultureInfo.InvariantCulture));
                paramValues.Add(row[i]);
            }
            string columns = string.Join(",", columnNames);
            string values = string.Join(",", paramNames);
            string queryText = "INSERT INTO [" + tableName + "] (" + columns + ") VALUES(" + values + ")";
            Execute(queryText, paramValues.ToArray());
        }

        /// <summary>
        /// A deleted row only has its Original version, and reading its Default version would
        /// throw, so the version is chosen by row state. The new row comes from NewRow and is
        /// detached; it is not added to the table.
        /// </summary>
        public static DataRow CloneRow(DataRow row)
        {
            DataRowVersion rowVersion;
            if (row.RowState == DataRowState.Deleted)
                rowVersion = DataRowVersion.Original;
            else
                rowVersion = DataRowVersion.Default;

            DataRow newRow = row.Table.NewRow();
            for (int i = 0; i < newRow.Table.Columns.Count; i++)
            {
                newRow[i] = row[i, rowVersion];
            }
            return newRow;
        }

        /// <summary>
        /// Returns the given database value converted to the given type or its default,
        /// if its value is null.
        /// </summary>
        /// <typeparam name="T">The type to cast the value to</typeparam>
        /// <param name="value">The value to check</param>
        /// <returns>The cast value or the default if the value is null</returns>
        private static T NotNull<T>(object value)
        {
            if (value == DBNull.Value)
            {
                return default(T);
            }
            else
            {
                return (T)value;
            }
        }

        /// <summary>
        /// DBNull, null and "" count as empty. Because of the as cast, any non-string value such as
        /// a boxed number also counts as empty.
        /// </summary>
        public static bool IsNullOrEmpty(object value)
        {
            if (value == DBNull.Value)
            {
                return true;
            }

            return string.IsNullOrEmpty(value as string);
        }

        /// <summary>
        /// Returns "" for anything IsNullOrEmpty treats as empty, so callers can concatenate the
        /// result without null checks.
        /// </summary>
        public static string GetString(object value)
        {
            if (IsNullOrEmpty(value))
            {
                return "";
            }
            return (string)value;
        }

        /// <summary>
        /// For each DBNull cell whose column exists in the table and has a default, the cell gets
        /// the default reported by the column metadata. Columns missing from the table metadata,
        /// such as computed select fields, are left as they are.
        /// </summary>
        public void Denullify(DataRow row)
        {
            DataRowCollection tableMetadata = GetTableMetadata(row.Table.TableName);
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                if (row[i] == DBNull.Value)
                {
                    DataColumn column = row.Table.Columns[i];
                    DataRow columnMetadata = GetColumnMetadata(tableMetadata, column.ColumnName);
                    if (columnMetadata != null)
                    {
                        Boolean hasDefault = (Boolean)columnMetadata["COLUMN_HASDEFAULT"];
                        if (hasDefault)
                        {
                            row[i] = columnMetadata["COLUMN_DEFAULT"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The reverse of Denullify: empty strings become DBNull, but only for real table columns
        /// that allow nulls; other empty strings stay "".
        /// </summary>
        public void Nullify(DataRow row)
        {
            DataRowCollection tableMetadata = GetTableMetadata(row.Table.TableName);
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                if (object.Equals(row[i], ""))
                {
                    DataColumn column = row.Table.Columns[i];
                    DataRow columnMetadata = GetColumnMetadata(tableMetadata, column.ColumnName);
                    if (columnMetadata != null)
                    {
                        Boolean isNullable = (Boolean)columnMetadata["IS_NULLABLE"];
                        if (isNullable)
                        {
                            row[i] = DBNull.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null only when the table has no AccountID column. A DBNull value in an existing
        /// column fails the string cast.
        /// </summary>
        public static String GetAccountID(DataRow row)
        {
            // Rows may not have an account ID on them (e.g. Budget)
            if (row.Table.Columns.Contains("AccountID"))
            {
                return (string)row["AccountID"];
            }
            else
            {
                return null;
            }
        }
    }

}
