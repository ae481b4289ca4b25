// Stands in for System.Data.SqlServerCe.SqlCeDataReader, reading SQLite rows as the SQL CE column types the schema declares.
using System;
using System.Data.SqlTypes;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Values are typed by the declared column type (NVARCHAR/NTEXT string, INT int, BIGINT long,
    /// BIT bool, DATETIME DateTime, FLOAT double, REAL float); an expression column without a
    /// declared type gives an int for whole numbers, as SQL CE does for count(*). The typed getters
    /// throw on NULL, and GetString throws on a value that is not text.
    /// </summary>
    public class SqlCeDataReader : IDisposable
    {
        private SqliteCommand m_command;
        private SqliteDataReader m_reader;

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader reader)
        {
            m_command = command;
            m_reader = reader;
        }

        public bool Read()
        {
            try
            {
                return Reader.Read();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        private SqliteDataReader Reader
        {
            get
            {
                if (m_reader == null)
                    throw new InvalidOperationException("The reader is closed.");
                return m_reader;
            }
        }

        public bool IsDBNull(int ordinal)
        {
            return Reader.IsDBNull(ordinal);
        }

        public object GetValue(int ordinal)
        {
            object value = Reader.GetValue(ordinal);
            if (value == null || value is DBNull)
                return DBNull.Value;

            string declared = (Reader.GetDataTypeName(ordinal) ?? "").ToUpperInvariant();
            if (declared.Length == 0)
            {
                if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
                    return (int)(long)value;
                return value;
            }
            if (declared.Contains("CHAR") || declared.Contains("TEXT"))
                return value is string ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (declared.StartsWith("BIT"))
                return value is string ? bool.Parse((string)value) : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            if (declared.StartsWith("BIGINT"))
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (declared.StartsWith("SMALLINT"))
                return Convert.ToInt16(value, CultureInfo.InvariantCulture);
            if (declared.StartsWith("TINYINT"))
                return Convert.ToByte(value, CultureInfo.InvariantCulture);
            if (declared.StartsWith("INT"))
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (declared.StartsWith("DATETIME"))
                return value is DateTime ? value : DateTime.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture), SqlCeParameter.DateTimeFormat, CultureInfo.InvariantCulture);
            if (declared.StartsWith("FLOAT"))
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (declared.StartsWith("REAL"))
                return Convert.ToSingle(value, CultureInfo.InvariantCulture);
            return value;
        }

        private object GetNotNull(int ordinal)
        {
            object value = GetValue(ordinal);
            if (value is DBNull)
                throw new SqlNullValueException();
            return value;
        }

        public string GetString(int ordinal)
        {
            object value = GetNotNull(ordinal);
            if (!(value is string))
                throw new InvalidCastException("Column " + ordinal + " holds " + value.GetType().Name + ", not text.");
            return (string)value;
        }

        public DateTime GetDateTime(int ordinal)
        {
            return (DateTime)GetNotNull(ordinal);
        }

        /// <summary>
        /// Convert.ToBoolean also turns numbers and "True"/"False" text into a bool, where
        /// SqlCeDataReader.GetBoolean throws InvalidCastException for a column that is not BIT.
        /// </summary>
        public bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(GetNotNull(ordinal), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Convert accepts any convertible value, so a BIGINT, BIT or numeric-text column gives an
        /// int here, where SqlCeDataReader throws InvalidCastException unless the column is INT; a
        /// long outside the int range throws OverflowException.
        /// </summary>
        public int GetInt32(int ordinal)
        {
            return Convert.ToInt32(GetNotNull(ordinal), CultureInfo.InvariantCulture);
        }

        public double GetDouble(int ordinal)
        {
            return Convert.ToDouble(GetNotNull(ordinal), CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            if (m_reader != null)
            {
                m_reader.Dispose();
                m_reader = null;
            }
            if (m_command != null)
            {
                m_command.Dispose();
                m_command = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
