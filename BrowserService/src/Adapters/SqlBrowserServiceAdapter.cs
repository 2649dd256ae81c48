/*
 * Supplies the SQLite groundwork for browser adapters derived from this class. A static helper
 * turns a file path into a SQLite connection after rejecting empty or missing paths. An instance
 * check lists the database's tables and reports whether every required name is among them. The
 * helper never calls Open, so the caller opens the connection before the table check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace BrowserService.Adapters
{
    /// <summary>
    /// Abstract base class for SQL data file adapters.
    /// </summary>
    internal abstract class SqlBrowserServiceAdapter : BrowserServiceAdapterBase
    {
        //- PROTECTED METHODS --------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserService.Adapters.SqlBrowserServiceAdapter" /> class to the specified parameters.
        /// </summary>
        /// <param name="debugMessageHandler">Debug log message handler.</param>
        /// <param name="errorMessageHandler">Error log message handler.</param>
        /// <param name="exceptionMessageHandler">Exception log message handler.</param>
        protected SqlBrowserServiceAdapter(
            LogDebugMessage debugMessageHandler,
            LogErrorMessage errorMessageHandler,
            LogExceptionMessage exceptionMessageHandler)
            : base(debugMessageHandler, errorMessageHandler, exceptionMessageHandler)
        {
        }

        /// <summary>
        /// Gets a connection to a database file.
        /// </summary>
        /// <returns>The SQLite connection.</returns>
        /// <param name="filename">database filename.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="filename" /> must be specified.</exception>
        /// <exception cref="FileNotFoundException">database file is not found.</exception>
        protected static SQLiteConnection ConnectToDatabaseFile(string filename)
        {
            // Both null and empty paths throw ArgumentNullException; an empty string does not get
            // an ArgumentException.
            if (String.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException("filename", "filename must be valid.");
            }
            
            // File.Exists also returns false for a directory path or an inaccessible file, so
            // those cases surface as FileNotFoundException too.
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("database not found.", filename);
            }

            // The connection is created but not opened; the caller owns opening and disposing it.
            return new SQLiteConnection(String.Format("Data Source={0};Version=3", filename));
        }

        /// <summary>
        /// Has required DB tables.
        /// </summary>
        /// <returns><c>true</c>, if database tables found, <c>false</c> otherwise.</returns>
        /// <param name="connection">A SQLite connection object.</param>
        /// <param name="tables">A set of table names for tables that must exist for a given DB implementation.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <c>tables</c> is null.</exception>
        /// <exception cref="System.ArgumentException">Parameter <c>tables</c> is an empty collection.</exception>
        protected bool HasRequiredDbTables(SQLiteConnection connection, string[] tables)
        {
            if (tables == null)
            {
                throw new ArgumentNullException("tables");
            }

            if (tables.Length == 0)
            {
                throw new ArgumentException("Value cannot be an empty collection.", "tables");
            }

            try
            {
                // Filtering on type 'table' leaves out the indexes, views and triggers that
                // sqlite_master also lists; the ordering does not change the result.
                string sql = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name;";

                SQLiteCommand cmd = connection.CreateCommand();
                cmd.CommandText = sql;
                using (cmd)
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    // Working on a copy leaves the caller's array untouched. Example: required
                    // {"urls","visits"} against tables "meta","urls","visits" removes both names,
                    // leaving the list empty, so the method returns true.
                    List<string> requiredTables = new List<string>(tables);
                    while (reader.Read())
                    {
                        string name = reader.GetString(0);
                        if (requiredTables.Contains(name))
                        {
                            // List.Contains compares case-sensitively. If a name appears twice in
                            // the required tables, one copy survives the single match, so the
                            // result is false.
                            requiredTables.Remove(name);
                        }
                    }

                    return !requiredTables.Any();
                }
            }
            catch (InvalidOperationException exception)
            {
                // Only InvalidOperationException is caught, such as from querying an unopened
                // connection; after logging, the method returns false. Other exceptions propagate
                // to the caller.
                LogException("Error connecting to database.", exception);
            }

            return false;
        }
    }
}
