using System;
using System.IO;
using System.Reflection;
using System.Data.SqlServerCe;

namespace LORROLIO.Storage
{
    /// <summary>
    /// Hands out connections to the program's database file, which lives in the program's folder.
    /// The file is made from Resources.DataBaseShema the first time a connection is asked for while
    /// it is missing.
    /// </summary>
    class SqlCeHelper
    {
        public const string DATABASE_FILE = "ais.sdf";

        private static object s_lock = new object();
        private static string s_path = null;

        /// <summary>
        /// Returns a new, closed connection; callers open it and dispose it.
        /// </summary>
        public static SqlCeConnection getConnection()
        {
            string connectionString;
            lock (s_lock)
            {
                if (s_path == null)
                {
                    string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
                    s_path = Path.Combine(Path.GetDirectoryName(new Uri(codeBase).LocalPath), DATABASE_FILE);
                }
                connectionString = "Data Source=" + s_path;
                if (!File.Exists(s_path))
                    createDatabase(connectionString);
            }
            return new SqlCeConnection(connectionString);
        }

        /// <summary>
        /// The schema holds one statement per ';'. All of them run in one transaction; if one
        /// fails the half-made file is removed, so the next call tries again.
        /// </summary>
        private static void createDatabase(string connectionString)
        {
            SqlCeEngine engine = new SqlCeEngine(connectionString);
            engine.CreateDatabase();
            try
            {
                using (SqlCeConnection connection = new SqlCeConnection(connectionString))
                {
                    connection.Open();
                    SqlCeTransaction transaction = connection.BeginTransaction();
                    foreach (string statement in Properties.Resources.DataBaseShema.Split(';'))
                    {
                        if (statement.Trim().Length == 0)
                            continue;
                        SqlCeCommand cmd = new SqlCeCommand(statement, connection);
                        cmd.Transaction = transaction;
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception)
            {
                File.Delete(s_path);
                throw;
            }
        }
    }
}
