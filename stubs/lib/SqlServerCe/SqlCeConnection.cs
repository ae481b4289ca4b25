// Stands in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact), handing on to SQLite through Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to one database file, named by "Data Source=..." as SQL CE names it. Like SQL
    /// CE, opening a file that does not exist fails; SqlCeEngine.CreateDatabase makes it. Readers
    /// made on the connection are released when it closes, as SQL CE does.
    /// </summary>
    public class SqlCeConnection : IDisposable
    {
        private readonly string m_dataSource;
        private SqliteConnection m_connection;
        private readonly List<IDisposable> m_owned = new List<IDisposable>();

        public SqlCeConnection(string connectionString)
        {
            m_dataSource = ParseDataSource(connectionString);
        }

        internal static string ParseDataSource(string connectionString)
        {
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = part.Substring(0, eq).Trim();
                if (string.Equals(key, "Data Source", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(key, "DataSource", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(eq + 1).Trim().Trim('"', '\'');
            }
            throw new ArgumentException("The connection string names no Data Source.");
        }

        /// <summary>
        /// Connection string for SQLite. Write-ahead logging lets readers and a writer on other
        /// connections go on at once, as SQL CE's row locks do, and a busy file is waited for as
        /// SQL CE waits on locks.
        /// </summary>
        internal static string SqliteConnectionString(string dataSource, bool failIfMissing)
        {
            return "Data Source=" + dataSource + ";Version=3;Journal Mode=WAL;Default Timeout=30;FailIfMissing=" + (failIfMissing ? "True" : "False");
        }

        public void Open()
        {
            if (m_connection != null)
                throw new InvalidOperationException("The connection is already open.");
            if (!File.Exists(m_dataSource))
                throw new SqlCeException("The database file cannot be found. Check the path to the database. [ Data Source = " + m_dataSource + " ]");
            SqliteConnection connection = new SqliteConnection(SqliteConnectionString(m_dataSource, true));
            try
            {
                connection.Open();
                using (SqliteCommand pragma = new SqliteCommand("PRAGMA busy_timeout = 30000", connection))
                    pragma.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                connection.Dispose();
                throw new SqlCeException(e);
            }
            m_connection = connection;
        }

        public void Close()
        {
            if (m_connection == null)
                return;
            lock (m_owned)
            {
                // A reader still stepping would keep its statement, and the file, busy.
                for (int i = m_owned.Count - 1; i >= 0; i--)
                    m_owned[i].Dispose();
                m_owned.Clear();
            }
            m_connection.Dispose();
            m_connection = null;
        }

        public void Dispose()
        {
            Close();
        }

        public SqlCeTransaction BeginTransaction()
        {
            SqliteTransaction transaction;
            try
            {
                transaction = Sqlite.BeginTransaction();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
            return new SqlCeTransaction(transaction);
        }

        internal SqliteConnection Sqlite
        {
            get
            {
                if (m_connection == null)
                    throw new InvalidOperationException("The connection is not open.");
                return m_connection;
            }
        }

        internal void Own(IDisposable item)
        {
            lock (m_owned)
                m_owned.Add(item);
        }
    }
}
