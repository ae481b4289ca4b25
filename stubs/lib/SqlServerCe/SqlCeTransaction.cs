// Stands in for System.Data.SqlServerCe.SqlCeTransaction, handing on to a SQLite transaction.
using System;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>A transaction on one connection; disposing it without Commit rolls back.</summary>
    public class SqlCeTransaction : IDisposable
    {
        private SqliteTransaction m_transaction;

        internal SqlCeTransaction(SqliteTransaction transaction)
        {
            m_transaction = transaction;
        }

        internal SqliteTransaction Sqlite { get { return m_transaction; } }

        /// <summary>
        /// This stub has no Rollback, which SQL CE's SqlCeTransaction offers.
        /// </summary>
        public void Commit()
        {
            if (m_transaction == null)
                throw new InvalidOperationException("The transaction has already been committed or rolled back.");
            try
            {
                m_transaction.Commit();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
            m_transaction = null;
        }

        public void Dispose()
        {
            if (m_transaction != null)
            {
                m_transaction.Dispose();
                m_transaction = null;
            }
        }
    }
}
