// Stands in for System.Data.SqlServerCe.SqlCeCommand, running the given SQL on SQLite and giving results typed as SQL CE gives them.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand
    {
        private readonly string m_text;
        private readonly SqlCeConnection m_connection;
        private readonly SqlCeParameterCollection m_parameters = new SqlCeParameterCollection();
        private SqlCeTransaction m_transaction;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            m_text = commandText;
            m_connection = connection;
        }

        public SqlCeParameterCollection Parameters { get { return m_parameters; } }

        public SqlCeTransaction Transaction
        {
            get { return m_transaction; }
            set { m_transaction = value; }
        }

        private SqliteCommand Prepare()
        {
            SqliteCommand cmd = new SqliteCommand(m_text, m_connection.Sqlite);
            if (m_transaction != null)
                cmd.Transaction = m_transaction.Sqlite;
            foreach (SqlCeParameter p in m_parameters.Items)
                cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.ToSqliteValue()));
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Prepare())
            {
                try
                {
                    return cmd.ExecuteNonQuery();
                }
                catch (SqliteException e)
                {
                    throw new SqlCeException(e);
                }
            }
        }

        /// <summary>
        /// The first column of the first row, or null without rows. Typed as the reader types it,
        /// so count(*) comes back as int.
        /// </summary>
        public object ExecuteScalar()
        {
            using (SqlCeDataReader reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        /// <summary>The reader stays open until it is closed or its connection closes.</summary>
        public SqlCeDataReader ExecuteReader()
        {
            SqliteCommand cmd = Prepare();
            SqliteDataReader reader;
            try
            {
                reader = cmd.ExecuteReader();
            }
            catch (SqliteException e)
            {
                cmd.Dispose();
                throw new SqlCeException(e);
            }
            SqlCeDataReader result = new SqlCeDataReader(cmd, reader);
            m_connection.Own(result);
            return result;
        }
    }
}
