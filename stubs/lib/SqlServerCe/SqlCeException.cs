// Stands in for System.Data.SqlServerCe.SqlCeException, carrying the SQLite error it wraps.
using System;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message)
            : base(message)
        {
        }

        internal SqlCeException(Exception inner)
            : base(inner.Message, inner)
        {
        }
    }
}
