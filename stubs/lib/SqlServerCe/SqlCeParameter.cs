// Stands in for System.Data.SqlServerCe.SqlCeParameter and SqlCeParameterCollection, turning values into what SQLite stores.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace System.Data.SqlServerCe
{
    public class SqlCeParameter
    {
        /// <summary>How DATETIME values are written: sortable text that SQLite orders by time.</summary>
        internal const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        private readonly string m_name;
        private readonly SqlDbType m_type;
        private readonly bool m_typeGiven;
        private readonly int m_size;
        private object m_value;

        public SqlCeParameter(string parameterName, object value)
        {
            m_name = parameterName;
            m_value = value;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType, int size)
        {
            m_name = parameterName;
            m_type = dbType;
            m_typeGiven = true;
            m_size = size;
        }

        /// <summary>
        /// ParameterName has only a getter in this stub, while SQL CE's SqlCeParameter also lets it
        /// be set.
        /// </summary>
        public string ParameterName { get { return m_name; } }

        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// The value as SQLite stores it: text, a 64-bit integer, a double, a blob or NULL. A
        /// string parameter with a Size sends only its first Size characters, as SQL CE does.
        /// </summary>
        internal object ToSqliteValue()
        {
            object value = m_value;
            if (value == null || value == DBNull.Value)
                return DBNull.Value;

            if (m_typeGiven && IsStringType(m_type) && !(value is string))
                value = Convert.ToString(value, CultureInfo.InvariantCulture);

            if (value is string)
            {
                string s = (string)value;
                if (m_typeGiven && m_size > 0 && s.Length > m_size)
                    s = s.Substring(0, m_size);
                return s;
            }
            if (value is DateTime)
                return ((DateTime)value).ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is byte || value is short || value is int || value is long)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is float || value is double || value is decimal)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (value is Guid)
                return value.ToString();
            if (value is byte[])
                return value;
            throw new ArgumentException("No mapping exists from object type " + value.GetType().FullName + " to a known managed provider native type.");
        }

        private static bool IsStringType(SqlDbType type)
        {
            return type == SqlDbType.NText || type == SqlDbType.NVarChar || type == SqlDbType.NChar ||
                   type == SqlDbType.Text || type == SqlDbType.VarChar || type == SqlDbType.Char;
        }
    }

    /// <summary>
    /// This stub's collection can only add; SQL CE's SqlCeParameterCollection also has an indexer,
    /// Count, Contains, Remove and Clear.
    /// </summary>
    public class SqlCeParameterCollection
    {
        private readonly List<SqlCeParameter> m_items = new List<SqlCeParameter>();

        public SqlCeParameter Add(SqlCeParameter value)
        {
            m_items.Add(value);
            return value;
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlCeParameter(parameterName, value));
        }

        internal List<SqlCeParameter> Items { get { return m_items; } }
    }
}
