// Stands in for System.Data.SqlServerCe.SqlCeEngine: makes a new, empty database file, a SQLite one.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        private readonly string m_dataSource;

        public SqlCeEngine(string connectionString)
        {
            m_dataSource = SqlCeConnection.ParseDataSource(connectionString);
        }

        /// <summary>Fails, as SQL CE does, when the file already exists.</summary>
        public void CreateDatabase()
        {
            if (File.Exists(m_dataSource))
                throw new SqlCeException("File already exists. Try using a different database name. [ File name = " + m_dataSource + " ]");
            // SQLite's side files left by a removed database would otherwise be read into the new one.
            foreach (string suffix in new string[] { "-wal", "-shm", "-journal" })
                File.Delete(m_dataSource + suffix);
            try
            {
                using (SqliteConnection connection = new SqliteConnection(SqlCeConnection.SqliteConnectionString(m_dataSource, false)))
                {
                    connection.Open();
                    // SQLite writes the file lazily; a pragma that stores the header makes it exist.
                    using (SqliteCommand cmd = new SqliteCommand("PRAGMA user_version = 1", connection))
                        cmd.ExecuteNonQuery();
                }
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }
    }
}
