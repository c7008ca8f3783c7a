/*
 * Wraps Mono.Data.Sqlite in static helpers that open a database file, run SQL text built by string
 * concatenation, and report each outcome as a string that starts with "Done:" or "Error:" or
 * carries a result value. The first group works on a connection the caller opens with
 * trSqDbConnect and later passes to trSqDbDisconnect. The N-prefixed group takes a file path,
 * opens its own connection into the static field sqDbh, does the work mostly by calling the first
 * group, and closes the connection before returning. The insert, row-item update and delete
 * helpers read the table again after the statement to confirm the change. Each method empties the
 * shared strSqMsg and strSqErr on entry, so a nested call overwrites its caller's values, and a
 * caller must read them right after the call it cares about.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace g1API
{
    class g1SqLite
    {
        #region Variable(s)

        /// <summary>
        /// Zero-length array used only as the starting value of local string arrays before Split or
        /// a regex match fills them.
        /// </summary>
        static string[] strEmptyArray = { };
        /// <summary>
        /// Connection used by the N-prefixed methods: each one assigns it from trSqDbConnect, uses
        /// it and passes it to trSqDbDisconnect, so the field holds the connection opened by the
        /// latest such call. Inside trSqDbConnect a local of the same name hides this field.
        /// </summary>
        static SqliteConnection sqDbh;

        #endregion Variable(s)

        #region Global(s)

        /// <summary>
        /// Status text of the latest call. Each method empties it on entry and sets it just before
        /// returning, normally to the string it returns. When one helper calls another, the inner
        /// value is replaced once the outer method finishes.
        /// </summary>
        public static string strSqMsg { get; set; }
        /// <summary>
        /// Each method empties this on entry. Only some failure paths in the insert, update-item
        /// and delete helpers copy their error text here, so an empty value does not show that a
        /// call succeeded.
        /// </summary>
        public static string strSqErr { get; set; }

        public static string strDbPath { get; set; }
        public static string strReturn { get; set; }

        #endregion Global(s)



        #region Service(s)


        #region StandardAPIs

        /// <summary>
        /// Connect to database using specified database file
        /// </summary>
        /// <param name="strSqFile">Database file</param>
        /// <returns>Database open object</returns>
        public static SqliteConnection trSqDbConnect( string strSqFile )
        {
            // Both status properties are emptied first so that a value left by an earlier call is
            // not read as the outcome of this connect.
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;

            SqliteConnection sqDbh = null;

            try
            {
                // The file path goes into the connection string as given. Version=3 selects the
                // SQLite 3 file format.
                sqDbh = new SqliteConnection("Data Source=" + strSqFile + ";Version=3");

                sqDbh.Open();

                // State is compared through its text form, so only ConnectionState.Open counts as
                // success. Any other state sets the error text and still returns the object.
                if ( sqDbh.State.ToString() == "Open" )
                {
                    strMsg = "Done: Database connected!";
                }// <-- Check database state
                else
                {
                    strMsg = "Error: Failed to open database!";
                }
            }
            catch
            {
                // Any exception from the constructor or from Open lands here. The method returns
                // the unopened connection if the constructor succeeded and null otherwise, so
                // callers judge success by strSqMsg starting with "Done", not by the return value.
                strMsg = "Error: Failed to connect to database!";
            }

            strSqMsg = strMsg;

            return ( sqDbh );
        }// <-- Function End : trSqDbConnect

        public static SqliteConnection trSqDbConnectWithPassword( string strSqFile, string strSqPass )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;

            SqliteConnection sqDbh = null;

            try
            {
                // Same flow as trSqDbConnect, except that the password is appended to the
                // connection string as a Password key.
                sqDbh = new SqliteConnection("Data Source=" + strSqFile + ";Version=3;Password=" + strSqPass);

                sqDbh.Open();

                if ( sqDbh.State.ToString() == "Open" )
                {
                    strMsg = "Done: Database connected!";
                }// <-- Check database state
                else
                {
                    strMsg = "Error: Failed to open database!";
                }
            }
            catch
            {
                strMsg = "Error: Failed to connect to database!";
            }

            strSqMsg = strMsg;

            return ( sqDbh );
        }// <-- Function End : trSqDbConnectWithPassword

        /// <summary>
        /// Disconnection with the database
        /// </summary>
        /// <param name="sqCon">Database open object</param>
        public static void trSqDbDisconnect( SqliteConnection sqCon )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;


            try
            {
                // If sqCon is null, reading State throws and the outer empty catch swallows the
                // exception, which leaves strSqMsg empty. A connection that is not open is also
                // left alone with an empty message. Only an actual close attempt sets a Done or
                // Error text.
                if ( sqCon.State.ToString() == "Open" )
                {
                    try
                    {
                        sqCon.Close();

                        strMsg = "Done: Database closed!";
                    }// <-- Database close try
                    catch
                    {
                        strMsg = "Error: Failed to closed database!";
                    }
                }// <-- Check if database open
            }
            catch
            {
            }

            strSqMsg = strMsg;
        }// <-- Function End : trSqDbDisconnect

        /// <summary>
        /// Perform database table related functions
        /// </summary>
        /// <param name="sqCon">Database open object</param>
        /// <param name="strSqOpt">Function option</param>
        /// <param name="strSqTable">Table name</param>
        /// <returns>On success: Table list OR Table found OR "Done: Success"
        /// On false : Not Found OR "Error: ..."</returns>
        public static string trSqTableFunction( SqliteConnection sqCon, string strSqOpt, string strSqTable )
        {
            // The checks run in this order: a null connection, then the open state, then the
            // option. The option must equal "list", "check" or "drop" exactly, including case. Any
            // other option returns an error text.
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;

            if ( sqCon != null )
            {
                if ( sqCon.State.ToString() == "Open" )
                {
                    if ( strSqOpt == "list" )
                    {
                        // GetSchema("Tables") yields one row per table. Select() with no filter
                        // returns all of those rows as an array.
                        DataRow[] dtTables = sqCon.GetSchema("Tables").Select();

                        if ( dtTables.Length != 0 )
                        {
                            strMsg = string.Empty;

                            foreach ( DataRow drTable in dtTables )
                            {
                                // Each name is added with a leading ':' and the leading colon is
                                // trimmed afterwards. Example: tables users and logs give
                                // ":users:logs", then "users:logs".
                                strMsg = strMsg + ":" + drTable["Table_Name"].ToString();
                            }

                            strMsg = strMsg.TrimStart(':');
                        }
                        else
                        {
                            // This text has neither a Done nor an Error prefix, so callers that
                            // test prefixes match neither.
                            strMsg = "Database does not have any table!";
                        }
                    }// <-- List tables
                    else if ( strSqOpt == "check" )
                    {
                        // The lookup filters the schema DataTable with a filter expression and
                        // sends no query to the database. The result is "Found " or "Not Found "
                        // followed by the name, with no Done or Error prefix.
                        if ( sqCon.GetSchema("Tables").Select("Table_Name = '" + strSqTable + "'").Length != 0 )
                        {
                            strMsg = "Found " + strSqTable;
                        }
                        else
                        {
                            strMsg = "Not Found " + strSqTable;
                        }
                    }// <-- Checking table
                    else if ( strSqOpt == "drop" )
                    {
                        // The statement text is built in strMsg and then replaced by the execution
                        // result. IF EXISTS lets a missing table succeed, because
                        // trSqQueryExecution reports zero changed rows as Done for anything other
                        // than INSERT or UPDATE.
                        strMsg = "DROP TABLE IF EXISTS " + strSqTable;

                        strMsg = trSqQueryExecution(sqCon, strMsg);
                    }// <-- Drop table
                    else
                    {
                        strMsg = "Error: Invalid option defined!";
                    }
                }// <-- Check State
                else
                {
                    strMsg = "Error: Database connection lost!";
                }
            }// <-- Check sqCon
            else
            {
                strMsg = "Error: Please connect to database!";
            }

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trSqTableFunction

        /// <summary>
        /// Perform Select type of operations on database using query statement
        /// </summary>
        /// <param name="sqCon">Database obect</param>
        /// <param name="strQuery">Select query</param>
        /// <returns>DataTable</returns>
        public static DataTable trSqGetRowHash( SqliteConnection sqCon, string strQuery)
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;

            // A DataTable is always returned. It stays empty on every error path, so callers must
            // check strSqMsg to tell an empty result from a failure.
            DataTable dtResult = new DataTable();

            if ( string.IsNullOrEmpty(strQuery) )
            {
                strMsg = "Error: Query statement is empty!";
            }// <-- Check query
            else
            {
                if ( !strQuery.EndsWith(";") )
                {
                    // A missing trailing ';' is appended. Example: "SELECT * FROM t" becomes
                    // "SELECT * FROM t;".
                    strQuery = strQuery + ";";
                }// <-- Check and add ";" at the end of string

                // Null connection, then open state, are checked only after the query text. The
                // error that comes back therefore names the first check that failed in that order.
                if ( sqCon != null )
                {
                    if ( sqCon.State.ToString() == "Open" )
                    {
                        try
                        {
                            // The using blocks dispose both the command and the reader. Load reads
                            // the whole result set, so the row count is final once the block ends.
                            using ( SqliteCommand sqCmd = new SqliteCommand(strQuery, sqCon) )
                            using ( SqliteDataReader sqReader = sqCmd.ExecuteReader() )
                            {
                                dtResult.Clear();
                                dtResult.Load(sqReader);
                            }

                            // Example: three rows read give "Done: 3 items fetched !".
                            strMsg = "Done: " + dtResult.Rows.Count.ToString() + " items fetched !";
                        }// <-- Perform query execution
                        catch
                        {
                            // Every exception is reported with this text, whatever its real cause.
                            strMsg = "Error: Found syntax error!";
                        }
                    }// <-- Check state
                    else
                    {
                        strMsg = "Error: Database connection lost!";
                    }
                }// <-- Check sqCon
                else
                {
                    strMsg = "Error: Please connect to database!";
                }
            }// <-- Check query

            strSqMsg = strMsg;

            return ( dtResult );
        }// <-- Function End : trSqGetRowHash

        /// <summary>
        /// Perform Select type of operations on database using query statement
        /// </summary>
        /// <param name="sqCon">Database obect</param>
        /// <param name="strQuery">Select query</param>
        /// <returns>Row value OR "Done: Success"
        /// On false : "Error: ..."</returns>
        public static string trSqGetQueryResult( SqliteConnection sqCon, string strQuery )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;
            
            // The first column of the first row is returned as text and also stored in strSqMsg.
            // Errors come back in the same return value as "Error:" strings, so a stored value
            // that itself starts with "Error" looks the same as a failure.
            string strMsg = string.Empty;
            
            if ( string.IsNullOrEmpty(strQuery) )
            {
                strMsg = "Error: Query statement is empty!";
            }// <-- Check query
            else
            {
                if ( !strQuery.EndsWith(";") )
                {
                    // A ';' is appended when missing, as in trSqGetRowHash.
                    strQuery = strQuery + ";";
                }// <-- Check and add ";" at the end of string

                if ( sqCon != null )
                {
                    if ( sqCon.State.ToString() == "Open" )
                    {
                        try
                        {
                            SqliteCommand sqCmd = new SqliteCommand(strQuery, sqCon);

                            // ExecuteScalar gives null when no row comes back and DBNull when the
                            // first column is NULL.
                            object oResult = sqCmd.ExecuteScalar();

                            sqCmd.Dispose();

                            if ( oResult != null )
                            {
                                strMsg = oResult.ToString();
                            }// <-- Database contain value
                            else
                            {
                                // DBNull prints as an empty string too, so no row, a NULL value
                                // and an empty text value all end up as "".
                                strMsg = "";
                            }
                        }// <-- Perform query execution
                        catch
                        {
                            // Any exception from building or running the command ends here, and
                            // the command is not disposed on this path.
                            strMsg = "Error: Found syntax error!";
                        }
                    }// <-- Check state
                    else
                    {
                        strMsg = "Error: Database connection lost !";
                    }
                }// <-- Check sqCon
                else
                {
                    strMsg = "Error: Please connect to database!";
                }
            }// <-- Check query

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trSqGetQueryResult

        /// <summary>
        /// Execute a non-select query on the database
        /// </summary>
        /// <param name="sqCon">Database obect</param>
        /// <param name="strQuery">Database query</param>
        /// <returns>"Done: ..." : Success
        /// "Error: ..." : Error</returns>
        public static string trSqQueryExecution( SqliteConnection sqCon, string strQuery )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            // The result depends on the affected-row count from ExecuteNonQuery and on the keyword
            // the statement starts with.
            int iResult = 0; string strMsg = string.Empty;

            if ( string.IsNullOrEmpty(strQuery) )
            {
                strMsg = "Error: Query statement is empty!";
            }// <-- Check query
            else
            {
                if ( !strQuery.EndsWith(";") )
                {
                    // A ';' is appended when missing. The wrappers that call this method may
                    // already have added one.
                    strQuery = strQuery + ";";
                }// <-- Check and add ";" at the end of string

                if ( sqCon != null )
                {
                    if ( sqCon.State.ToString() == "Open" )
                    {
                        try
                        {
                            SqliteCommand sqCmd = new SqliteCommand(strQuery, sqCon);

                            // ExecuteNonQuery returns the number of rows the statement changed.
                            iResult = sqCmd.ExecuteNonQuery();
                            
                            sqCmd.Dispose();

                            // Example: an UPDATE matching two rows returns 2 and reports Done. The
                            // same UPDATE matching no row returns 0 and reports an error. The
                            // keyword test is case-sensitive, so a lower-case "update" that
                            // matches no row is reported as Done.
                            if ( iResult > 0 )
                            {
                                strMsg = "Done: Query executed!";
                            }
                            else if ( iResult == 0 && ( strQuery.StartsWith("INSERT") || strQuery.StartsWith("UPDATE") ) )
                            {
                                strMsg = "Error: Database not affected by query!";
                            }
                            else if ( iResult == 0 )
                            {
                                // Creating or dropping a table, or a delete that matched nothing,
                                // changes no rows and still succeeds.
                                strMsg = "Done: Query executed!";
                            }
                            else
                            {
                                // Reached only when the returned count is negative.
                                strMsg = "Error: Found error during query execution!";
                            }
                        }// <-- Perform Sqlite Query
                        catch
                        {
                            strMsg = "Error: Found syntax error!";
                        }
                    }// <-- Check state
                    else
                    {
                        strMsg = "Error: Database connection lost!";
                    }
                }// <-- Check sqCon
                else
                {
                    strMsg = "Error: Please connect to database!";
                }
            }// <-- Check query

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trSqQueryExecution

        /// <summary>
        /// Insert column values into database table
        /// </summary>
        /// <param name="sqCon">Database obect</param>
        /// <param name="strSqTable">SQL Table</param>
        /// <param name="strSqColumn">SQL Columns</param>
        /// <param name="strSqValue">SQL Values</param>
        /// <returns>"Done: ..." : Success
        /// "Error: ..." : Error</returns>
        public static string trSqInsertIntoTable( SqliteConnection sqCon, string strSqTable, string strSqColumn, string strSqValue )
        {
            // The columns and values are raw comma-separated SQL fragments. Only null is rejected,
            // so empty strings reach the database as given.
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty; string strQuery = string.Empty;

            string[] strSqColumns = strEmptyArray; string[] strSqValues = strEmptyArray;

            #region Pre-Condition

            if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }
            else if ( strSqColumn == null )
            {
                strMsg = "Error: Unspecified update item (" + strSqColumn + ")!";
            }
            else if ( strSqValue == null )
            {
                strMsg = "Error: Unspecified condition item (" + strSqValue + ")!";
            }
            else
            #endregion Pre-Condition
            {
                // Example: table "t", columns "a,b" and values "1,'x'" give "INSERT INTO t ( a,b )
                // VALUES ( 1,'x' );".
                strQuery = "INSERT INTO " + strSqTable + " ( " + strSqColumn + " ) VALUES ( " + strSqValue + " );";

                strMsg = trSqQueryExecution(sqCon, strQuery);

                // After a Done result, the insert is confirmed by counting the rows that match
                // every column and value pair, instead of relying only on the affected count.
                if ( strMsg.StartsWith("Done:") )
                {
                    strQuery = string.Empty;

                    // Both lists are split on every comma, so a quoted value that contains a comma
                    // becomes extra pieces. When the piece counts differ, the check is skipped and
                    // the insert's own Done message is returned unchanged.
                    strSqColumns = strSqColumn.Split(',');

                    strSqValues = strSqValue.Split(',');

                    if ( strSqColumns.Length == strSqValues.Length )
                    {
                        for ( int i = 0; i < strSqColumns.Length; i = i + 1 )
                        {
                            // IS is used instead of = so that a NULL value matches a NULL column.
                            // With the example above, the condition becomes "a IS 1 AND b IS 'x'".
                            strMsg = strSqColumns[i] + " IS " + strSqValues[i];

                            if ( i == 0 )
                            {
                                strQuery = strMsg;
                            }
                            else
                            {
                                strQuery = strQuery + " AND " + strMsg;
                            }
                        }

                        // trSqGetRowCount returns the count as text, or an "Error:" string, which
                        // the check below passes through unchanged.
                        strMsg = trSqGetRowCount(sqCon, strSqTable, strQuery);

                        if ( !strMsg.StartsWith("Error") )
                        {
                            if ( strMsg == null )
                            {
                                strMsg = "Erorr: Failed to insert into database!";
                            }
                            else if ( Convert.ToInt16(strMsg) > 0 )
                            {
                                strMsg = "Done: Data inserted into database!";
                            }
                            else
                            {
                                strMsg = "Error: Unknown error occur during insert!";
                            }
                        }
                    }
                }
                else
                {
                    // A failed insert statement is also copied to strSqErr.
                    strSqErr = strMsg;
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trSqInsertIntoTable

        /// <summary>
        /// Select number of rows available with or without condition
        /// </summary>
        /// <param name="sqCon">Database obect</param>
        /// <param name="strSqTable">SQL Table</param>
        /// <param name="strSqOpt">SQL Condition</param>
        /// <returns>Row count on success
        /// "Error: ..." on false</returns>
        public static string trSqGetRowCount( SqliteConnection sqCon, string strSqTable, string strSqOpt )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty; string strQuery = string.Empty;

            // ExecuteScalar reads only the first column, so the extra * columns do not affect the
            // result, which is the count. Example: table "t" with condition "a IS 1" gives "SELECT
            // COUNT(*), * FROM t WHERE a IS 1;" and returns a count such as "2".
            strQuery = "SELECT COUNT(*), * FROM " + strSqTable;

            // A null or empty condition counts every row in the table.
            if ( !string.IsNullOrEmpty(strSqOpt) )
            {
                strQuery = strQuery + " WHERE " + strSqOpt;
            }

            if ( !strQuery.EndsWith(";") )
            {
                strQuery = strQuery + ";";
            }

            // A null or closed connection comes back from trSqGetQueryResult as an "Error:" string
            // instead of a number.
            strMsg = trSqGetQueryResult(sqCon, strQuery);

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trSqGetRowCount

        /// <summary>
        /// Update a perticular column with specified value
        /// </summary>
        /// <param name="sqCon">Database obect</param>
        /// <param name="strSqTable">SQL Table</param>
        /// <param name="strSqItem">SQL Row Item</param>
        /// <param name="strSqOpt">SQL Condition</param>
        /// <returns>"Done: ..." on true
        /// "Error: ..." ep false</returns>
        public static string trSqUpdateRowItem( SqliteConnection sqCon, string strSqTable, string strSqItem, string strSqOpt )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            // Table, item and condition must all be non-null. The statement always contains a
            // WHERE clause, so an empty condition gives a syntax error instead of updating every
            // row.
            string strMsg = string.Empty, strQuery = string.Empty;

            string[] strSqItems = strEmptyArray;

            #region Pre-Condition

            if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }// <-- Check sqlTable
            else if ( strSqItem == null )
            {
                strMsg = "Error: Unspecified update item (" + strSqItem + ")!";
            }// <-- Check SQL item
            else if ( strSqOpt == null )
            {
                strMsg = "Error: Unspecified condition item (" + strSqOpt + ")!";
            }// <-- Check condition
            else
            #endregion Pre-Condition
            {
                // Example: table "t", item "name = 'Bob'" and condition "id = 3" give "UPDATE t
                // SET name = 'Bob' WHERE id = 3;". An UPDATE that matches no row is already
                // reported as an error by trSqQueryExecution.
                strQuery = "UPDATE " + strSqTable + " SET " + strSqItem + " WHERE " + strSqOpt + ";";

                strMsg = trSqQueryExecution(sqCon, strQuery);

                if ( strMsg.StartsWith("Done:") )
                {
                    // The first "column = value" pair is checked: spaces around '=' are allowed, a
                    // quoted value may hold '=' or ',' and ends at its closing quote.
                    Match mItem = Regex.Match(strSqItem, @"^\s*([^=\s]+)\s*=\s*(?:'((?:[^']|'')*)'|([^,]*))");

                    // Group 2 holds the text inside a quoted value, with doubled quotes turned
                    // back into single ones. Group 3 holds an unquoted value up to the first
                    // comma, trimmed. Example: "note = 'it''s, ok', n=4" gives ["note", "it's,
                    // ok"], and "n=4, m=1" gives ["n", "4"]. Only the first pair is checked.
                    strSqItems = new string[] { mItem.Groups[1].Value, mItem.Groups[2].Success ? mItem.Groups[2].Value.Replace("''", "'") : mItem.Groups[3].Value.Trim() };

                    // The column is read back with the same condition, and the value of the first
                    // matching row is returned as text.
                    strQuery = "SELECT " + strSqItems[0] + " FROM " + strSqTable + " WHERE " + strSqOpt + ";";

                    strMsg = trSqGetQueryResult(sqCon, strQuery);

                    // The comparison is exact string equality with the .NET text of the stored
                    // value. A value whose text form differs from the written text is reported as
                    // a failure even though the UPDATE ran.
                    if ( strMsg == strSqItems[1] )
                    {
                        strMsg = "Done: Item [" + strSqItems[0] + "] updated to [" + strSqItems[1] + "] !";
                    }
                    else
                    {
                        strMsg = "Error: Failed to update Item [" + strSqItems[0] + "] to [" + strSqItems[1] + "] from [" + strMsg + "] !";

                        strSqErr = strMsg;
                    }
                }
                else
                {
                    // Failures from the UPDATE itself are copied to strSqErr as well.
                    strSqErr = strMsg;
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trSqUpdateRowItem

        /// <summary>
        /// Delete rows from table
        /// </summary>
        /// <param name="sqCon">Database object</param>
        /// <param name="strSqTable">Database table</param>
        /// <param name="strSqOpt">Condition</param>
        /// <returns>"Done: ..." on true
        /// "Error: ..." otherwise</returns>
        public static string trSqDeleteFromTable( SqliteConnection sqCon, string strSqTable, string strSqOpt )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            // A condition is required. After the DELETE, the rows matching the same condition are
            // counted again.
            string strMsg = string.Empty, strQuery = string.Empty;

            if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }// <-- Check sqlTable
            else if ( strSqOpt == null )
            {
                strMsg = "Error: Unspecified condition item (" + strSqOpt + ")!";
            }// <-- Check condition
            else
            {
                strQuery = "DELETE FROM " + strSqTable + " WHERE " + strSqOpt + ";";

                strMsg = trSqQueryExecution(sqCon, strQuery);

                if ( strMsg.StartsWith("Done:") )
                {
                    strMsg = trSqGetRowCount(sqCon, strSqTable, strSqOpt);

                    // Only a count of exactly "0" counts as success. An "Error:" string from the
                    // count also goes to the failure branch.
                    if ( strMsg == "0" )
                    {
                        strMsg = "Done: Data deletion completed!";
                    }
                    else
                    {
                        strMsg = "Error: Failed to delete data from database!";

                        strSqErr = strMsg;
                    }
                }
                else
                {
                    strSqErr = strMsg;
                }

            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trSqDeleteFromTable



        #endregion StandardAPIs


        #region NetworkAPIs

        /// <summary>
        /// Perform database table related functions
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strSqOpt">Function option</param>
        /// <param name="strSqTable">Table name</param>
        /// <returns>On success: Table list OR Table found OR "Done: Success"
        /// On false : Not Found OR "Error: ..."</returns>
        public static string trNSqTableFunction( string strSqFile, string strSqOpt, string strSqTable )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            // Unlike trSqTableFunction, this method requires a table name even for "list", which
            // ignores it.
            string strMsg = string.Empty;

            #region Pre-Condition

            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }
            else if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }
            else if ( strSqOpt == null )
            {
                strMsg = "Error: Unspecified  option (" + strSqOpt + ")!";
            }
            else
            #endregion Pre-Condition
            {
                // The connect outcome is read from strSqMsg right after trSqDbConnect, before any
                // other call replaces it.
                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    if ( strSqOpt == "list" )
                    {
                        DataRow[] dtTables = sqDbh.GetSchema("Tables").Select();

                        if ( dtTables.Length != 0 )
                        {
                            strMsg = string.Empty;

                            foreach ( DataRow drTable in dtTables )
                            {
                                strMsg = strMsg + ":" + drTable["Table_Name"].ToString();
                            }

                            strMsg = strMsg.TrimStart(':');
                        }
                        else
                        {
                            strMsg = "Database does not have any table!";
                        }
                    }// <-- List tables
                    else if ( strSqOpt == "check" )
                    {
                        if ( sqDbh.GetSchema("Tables").Select("Table_Name = '" + strSqTable + "'").Length != 0 )
                        {
                            strMsg = "Found " + strSqTable;
                        }
                        else
                        {
                            strMsg = "Not Found " + strSqTable;
                        }
                    }// <-- Checking table
                    else if ( strSqOpt == "drop" )
                    {
                        strMsg = "DROP TABLE IF EXISTS " + strSqTable;

                        strMsg = trSqQueryExecution(sqDbh, strMsg);
                    }// <-- Drop table
                    else
                    {
                        strMsg = "Error: Invalid option defined!";
                    }

                    // The connection is closed only when the connect succeeded. As in
                    // trSqTableFunction, the list and check results carry no prefix.
                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    // The specific reason from trSqDbConnect is replaced by this generic text.
                    strMsg = "Error: Failed to access database!";
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqTableFunction

        /// <summary>
        /// Insert column values into database table
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strSqTable">SQL Table</param>
        /// <param name="strSqColumn">SQL Columns</param>
        /// <param name="strSqValue">SQL Values</param>
        /// <returns>"Done: ..." : Success
        /// "Error: ..." : Error</returns>
        public static string trNSqInsertIntoTable( string strSqFile, string strSqTable, string strSqColumn, string strSqValue )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;

            #region Pre-Condition

            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }
            else if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }
            else if ( strSqColumn == null )
            {
                strMsg = "Error: Unspecified update item (" + strSqColumn + ")!";
            }
            else if ( strSqValue == null )
            {
                strMsg = "Error: Unspecified condition item (" + strSqValue + ")!";
            }
            else
            #endregion Pre-Condition
            {
                // The same connect-then-read-strSqMsg order as in trNSqTableFunction decides
                // whether the insert runs.
                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    strMsg = trSqInsertIntoTable(sqDbh, strSqTable, strSqColumn, strSqValue);

                    // trSqDbDisconnect empties strSqErr on entry, so an insert error stored there
                    // does not survive this wrapper. Only the return value and strSqMsg carry it.
                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    strMsg = "Error: Failed to access database!";
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqInsertIntoTable

        /// <summary>
        /// Select number of rows available with or without condition
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strSqTable">SQL Table</param>
        /// <param name="strSqOpt">SQL Condition</param>
        /// <returns>Row count on success
        /// "Error: ..." on false</returns>
        public static string trNSqGetRowCount( string strSqFile, string strSqTable, string strSqOpt )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty; string strQuery = string.Empty;

            #region Pre-Condition

            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }
            else if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }
            else if ( strSqOpt == null )
            {
                strMsg = "Error: Unspecified  option (" + strSqOpt + ")!";
            }
            else
            #endregion Pre-Condition
            {
                // The condition must be non-null, but an empty one still counts the whole table.
                // The query is built as in trSqGetRowCount and runs on the connection opened here.
                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    strQuery = "SELECT COUNT(*), * FROM " + strSqTable;

                    if ( !string.IsNullOrEmpty(strSqOpt) )
                    {
                        strQuery = strQuery + " WHERE " + strSqOpt;
                    }

                    if ( !strQuery.EndsWith(";") )
                    {
                        strQuery = strQuery + ";";
                    }

                    // The count or error text is captured before trSqDbDisconnect empties
                    // strSqMsg.
                    strMsg = trSqGetQueryResult(sqDbh, strQuery);

                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    strMsg = "Error: Failed to access database!";
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqGetRowCount

        /// <summary>
        /// Update a perticular column with specified value
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strSqTable">SQL Table</param>
        /// <param name="strSqItem">SQL Row Item</param>
        /// <param name="strSqOpt">SQL Condition</param>
        /// <returns>"Done: ..." on true
        /// "Error: ..." ep false</returns>
        public static string trNSqUpdateRowItem( string strSqFile, string strSqTable, string strSqItem, string strSqOpt )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;

            #region Pre-Condition

            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }// <-- Check sqlFile
            else if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }// <-- Check sqlTable
            else if ( strSqItem == null )
            {
                strMsg = "Error: Unspecified update item (" + strSqItem + ")!";
            }// <-- Check SQL item
            else if ( strSqOpt == null )
            {
                strMsg = "Error: Unspecified condition item (" + strSqOpt + ")!";
            }// <-- Check condition
            else
            #endregion Pre-Condition
            {
                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    // Any error that trSqUpdateRowItem stores in strSqErr is emptied again by the
                    // trSqDbDisconnect call that follows.
                    strMsg = trSqUpdateRowItem(sqDbh, strSqTable, strSqItem, strSqOpt);

                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    strMsg = "Error: Failed to access database!";
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqUpdateRowItem

        /// <summary>
        /// Perform Select type of operations on database using query statement
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strQuery">Select query</param>
        /// <returns>Row value OR "Done: Success"
        /// On false : "Error: ..."</returns>
        public static string trNSqGetQueryResult( string strSqFile, string strQuery )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;
            
            string strMsg = string.Empty;

            #region Pre-Condition

            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }
            else if ( string.IsNullOrEmpty(strQuery) )
            {
                strMsg = "Error: Query statement is empty!";
            }
            else
            #endregion Pre-Condition
            {
                // The query is checked before connecting, and a Done connect means the state is
                // Open. So only the scalar logic of trSqGetQueryResult is repeated here.
                if ( !strQuery.EndsWith(";") )
                {
                    strQuery = strQuery + ";";
                }// <-- Check and add ";" at the end of string

                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    try
                    {
                        SqliteCommand sqCmd = new SqliteCommand(strQuery, sqDbh);

                        object oResult = sqCmd.ExecuteScalar();

                        sqCmd.Dispose();

                        if ( oResult != null )
                        {
                            strMsg = oResult.ToString();
                        }// <-- Database contain value
                        else
                        {
                            // As in trSqGetQueryResult, no row and a NULL value both give "".
                            strMsg = "";
                        }
                    }// <-- Perform query execution
                    catch
                    {
                        strMsg = "Error: Found syntax error!";
                    }

                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    strMsg = "Error: Failed to access database!";
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqGetQueryResult

        /// <summary>
        /// Get all tables from database file alphabetically arrange using file and query
        /// </summary>
        /// <param name="strSqFile">Database file path</param>
        /// <returns>Table names seperated with [|] symbol on success
        /// "Error: ..." on failure</returns>
        public static string trNSqGetTables( string strSqFile )
        {
            // The table names come from sqlite_master in name order.
            string strQuery = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name";

            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;

            #region Pre-Condition

            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }
            else if ( string.IsNullOrEmpty(strQuery) )
            {
                strMsg = "Error: Query statement is empty!";
            }
            else
            #endregion Pre-Condition
            {
                if ( !strQuery.EndsWith(";") )
                {
                    strQuery = strQuery + ";";
                }// <-- Check and add ";" at the end of string

                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    try
                    {
                        strMsg = "";

                        SqliteCommand sqCmd;

                        using ( sqCmd = new SqliteCommand(strQuery, sqDbh) )
                        {
                            using ( SqliteDataReader sqReader = sqCmd.ExecuteReader() )
                            {
                                while ( sqReader.Read() )
                                {
                                    // Each name is followed by '|'. Example: tables a and b give
                                    // "a|b|", with a trailing separator. A file with no tables
                                    // gives an empty string with no Done prefix.
                                    strMsg = strMsg + sqReader.GetString(0) + "|";
                                }
                            }// <-- Fetch tables from database file
                        }

                        sqCmd.Dispose();
                    }// <-- Perform query execution
                    catch
                    {
                        strMsg = "Error: Found syntax error!";
                    }

                    // The connection is closed after success and after a query error alike.
                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    strMsg = "Error: Failed to access database!";
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqGetTables

        /// <summary>
        /// Execute a non-select query on the database file
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strQuery">Database query</param>
        /// <returns>"Done: ..." : Success
        /// "Error: ..." : Error</returns>
        public static string trNSqQueryExecution( string strSqFile, string strQuery )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty;

            #region Pre-Condition

            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }
            else if ( string.IsNullOrEmpty(strQuery) )
            {
                strMsg = "Error: Query statement is empty!";
            }
            else
            #endregion Pre-Condition
            {
                if ( !strQuery.EndsWith(";") )
                {
                    // The ';' is added here and checked again in trSqQueryExecution, which
                    // produces the Done or Error result.
                    strQuery = strQuery + ";";
                }// <-- Check and add ";" at the end of string

                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    strMsg = trSqQueryExecution(sqDbh, strQuery);

                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    strMsg = "Error: Failed to access database!";
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqQueryExecution

        /// <summary>
        /// Delete rows from table
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strSqTable">Database table</param>
        /// <param name="strSqOpt">Condition</param>
        /// <returns>"Done: ..." on true
        /// "Error: ..." otherwise</returns>
        public static string trNSqDeleteFromTable( string strSqFile, string strSqTable, string strSqOpt )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty, strQuery = string.Empty;

            #region Pre-Condition

            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }
            else if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }
            else if ( strSqOpt == null )
            {
                strMsg = "Error: Unspecified condition item (" + strSqOpt + ")!";
            }
            else
            #endregion Pre-Condition
            {
                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    // The same statement and zero-count check as trSqDeleteFromTable, run on the
                    // connection opened here.
                    strQuery = "DELETE FROM " + strSqTable + " WHERE " + strSqOpt + ";";

                    strMsg = trSqQueryExecution(sqDbh, strQuery);

                    if ( strMsg.StartsWith("Done:") )
                    {
                        strMsg = trSqGetRowCount(sqDbh, strSqTable, strSqOpt);

                        if ( strMsg == "0" )
                        {
                            strMsg = "Done: Data deletion completed!";
                        }
                        else
                        {
                            strMsg = "Error: Failed to delete data from database!";

                            strSqErr = strMsg;
                        }
                    }
                    else
                    {
                        strSqErr = strMsg;
                    }

                    // trSqDbDisconnect empties strSqErr, so the values stored in it above do not
                    // survive this call.
                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    strMsg = "Error: Failed to access database!";

                    // This is the only path in this method that returns with strSqErr still set,
                    // because trSqDbDisconnect, which empties it, is not called here.
                    strSqErr = strMsg;
                }

            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqDeleteFromTable

        /// <summary>
        /// Perform Select type of operations on database file using query statement
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strQuery">Select query</param>
        /// <returns>DataTable</returns>
        public static DataTable trNSqGetRowHash( string strSqFile, string strQuery)
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            string strMsg = string.Empty; 

            // The returned table stays empty on every failure path.
            DataTable dtResult = new DataTable();

            #region Pre-Condition
            
            if ( strSqFile == null )
            {
                strMsg = "Error: Unspecified sqlFile (" + strSqFile + ")!";
            }
            else if ( string.IsNullOrEmpty(strQuery) )
            {
                strMsg = "Error: Query statement is empty!";
            }
            else
            #endregion Pre-Condition
            {
                if ( !strQuery.EndsWith(";") )
                {
                    strQuery = strQuery + ";";
                }// <-- Check and add ";" at the end of string

                sqDbh = trSqDbConnect(strSqFile);

                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    dtResult = trSqGetRowHash(sqDbh, strQuery);

                    // The status must be copied here, because trSqDbDisconnect next empties
                    // strSqMsg and writes its own close text.
                    strMsg = strSqMsg;

                    trSqDbDisconnect(sqDbh);
                }
                else
                {
                    strMsg = "Error: Failed to access database!";
                }
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( dtResult );
        }// <-- Function End : trNSqGetRowHash

        /// <summary>
        /// Update rows of a table with specified data
        /// </summary>
        /// <param name="strSqFile">SQL database file</param>
        /// <param name="strSqTable">SQL Table</param>
        /// <param name="strSqUpdateData">SQL Updated data</param>
        /// <param name="strSqCondition">SQL Condition</param>
        /// <returns>"Done: ..." on true
        /// "Error: ..." on false</returns>
        public static string trNSqUpdateIntoTable( string strSqFile, string strSqTable, string strSqUpdateData, string strSqCondition )
        {
            strSqMsg = string.Empty; strSqErr = string.Empty;

            // Only the result of trSqQueryExecution is used. The new values are not read back as
            // trSqUpdateRowItem does.
            string strMsg = string.Empty; string strQuery = string.Empty;

            #region Pre-Condition

            if ( strSqTable == null )
            {
                strMsg = "Error: Unspecified sqlTable (" + strSqTable + ")!";
            }
            else if ( strSqUpdateData == null )
            {
                strMsg = "Error: Unspecified update data (" + strSqUpdateData + ")!";
            }
            else if ( strSqCondition == null )
            {
                strMsg = "Error: Unspecified update condition (" + strSqCondition + ")!";
            }
            else
            #endregion Pre-Condition
            {
                sqDbh = trSqDbConnect(strSqFile);
                strMsg = strSqMsg;

                if ( strMsg.StartsWith("Done") )
                {
                    // Example: data "a = 1, b = 2" and condition "id = 3" give "UPDATE t SET a =
                    // 1, b = 2 WHERE id = 3;".
                    strQuery = "UPDATE " + strSqTable + " SET " + strSqUpdateData + " WHERE " + strSqCondition + ";";
                    strMsg = trSqQueryExecution(sqDbh, strQuery);

                    // Any result that is not Done is replaced by a generic access error, including
                    // an UPDATE that matched no row.
                    if ( !strMsg.StartsWith("Done:") )
                    {
                        strMsg = "Error: Failed to access database!";
                    }
                }

                // This call runs whether or not the connect succeeded. If the connect failed,
                // strMsg still holds the error text from trSqDbConnect, and the assignment below
                // puts it back into strSqMsg.
                trSqDbDisconnect(sqDbh);
            }// <-- Check pre-condition

            strSqMsg = strMsg;

            return ( strMsg );
        }// <-- Function End : trNSqUpdateIntoTable


        #endregion NetworkAPIs


        #endregion Service(s)
    }
}
