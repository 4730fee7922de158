/*
 * Base for the service's SQLite databases: each derived class names its file and supplies its
 * schema. Every call opens its own connection to the file beside the service, runs one statement
 * with positional @p0, @p1 and so on parameters, and closes it again. Query reads all rows into a
 * list before the connection closes, and GetRowWhere and InsertRow build on Query and Execute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace wsDnfService
{
    /// <summary>
    /// An SQLite database file beside the service. Every statement takes its values as parameters;
    /// table and column names come from the service's own code.
    /// </summary>
    public abstract class DatabaseService : IDatabaseService
    {
        private readonly string mConnectionString;

        static DatabaseService()
        {
            // The native provider is set once per process in the static constructor, before any
            // connection can be opened.
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
        }

        protected DatabaseService(string fileName)
        {
            mConnectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(Configuration.CurrentDirectory, fileName) }.ToString();
        }

        /// <summary>
        /// The CREATE TABLE IF NOT EXISTS statements of this database.
        /// </summary>
        protected abstract string[] Schema { get; }

        public virtual void Initialize()
        {
            // Runs on every start; the statements must be safe to repeat against an existing file.
            foreach (var statement in Schema)
            {
                Execute(statement);
            }
        }

        public void InsertRow(string table, List<object> values, bool replaceIfExists = true)
        {
            // Values bind in column order: for two values this builds "INSERT OR REPLACE INTO t
            // VALUES (@p0,@p1)", so the list must match the table's column count and order.
            var names = string.Join(",", values.Select((v, i) => "@p" + i));
            Execute($"INSERT OR {(replaceIfExists ? "REPLACE" : "IGNORE")} INTO {table} VALUES ({names})", values.ToArray());
        }

        /// <summary>
        /// The given columns of the first row whose column equals the value; empty when none does.
        /// </summary>
        public List<string> GetRowWhere(string table, List<string> columns, string whereColumn, string equalsValue)
        {
            // LIMIT 1 picks a single row when several match; each value is converted to a string,
            // with SQL NULL as null.
            var rows = Query($"SELECT {string.Join(",", columns)} FROM {table} WHERE {whereColumn} = @p0 LIMIT 1",
                reader => Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i))).ToList(),
                equalsValue);
            // No match gives an empty list, never null.
            return rows.FirstOrDefault() ?? new List<string>();
        }

        protected SqliteConnection Open()
        {
            var connection = new SqliteConnection(mConnectionString);
            connection.Open();
            return connection;
        }

        protected static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < values.Length; i++)
            {
                // Parameter names line up with the @pN names built by InsertRow and written into
                // SQL; null binds as SQL NULL through DBNull.Value.
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        protected int Execute(string sql, params object[] values)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            {
                // Returns the number of rows changed; the connection is closed when the call ends.
                return command.ExecuteNonQuery();
            }
        }

        protected List<T> Query<T>(string sql, Func<SqliteDataReader, T> read, params object[] values)
        {
            var rows = new List<T>();
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The read callback must copy the values out, since the reader and connection
                    // are disposed once the loop ends.
                    rows.Add(read(reader));
                }
            }
            return rows;
        }
    }
}
