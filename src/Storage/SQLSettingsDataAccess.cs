using System.Data.SqlServerCe;

namespace LORROLIO.Storage
{
    /// <summary>
    /// Settings as name/value rows of the settings table. type is not used: every setting is a
    /// string under its name.
    /// </summary>
    public class SQLSettingsDataAccess : IDataAccess
    {
        private static SQLSettingsDataAccess s_instance = new SQLSettingsDataAccess();

        private SQLSettingsDataAccess()
        {
        }

        public static SQLSettingsDataAccess getInstance()
        {
            return s_instance;
        }

        #region IDataAccess Members

        /// <summary>
        /// The stored string, or null when the setting has no row.
        /// </summary>
        public object getObject(string type, string name)
        {
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                SqlCeCommand cmd = new SqlCeCommand("SELECT value FROM settings WHERE name=@Name", conn);
                cmd.Parameters.AddWithValue("@Name", name);
                SqlCeDataReader reader = cmd.ExecuteReader();
                if (reader.Read() && !reader.IsDBNull(0))
                    return reader.GetString(0);
                return null;
            }
        }

        /// <summary>
        /// Stores value as a string under name; a null value removes the setting, so that it reads
        /// back as null.
        /// </summary>
        public void setObject(string type, string name, object value)
        {
            if (value == null)
            {
                deleteObject(type, name);
                return;
            }

            // One writer at a time, so two threads storing a new setting do not both insert it.
            lock (this)
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                SqlCeCommand cmd = new SqlCeCommand("UPDATE settings SET value=@Value WHERE name=@Name", conn);
                cmd.Parameters.AddWithValue("@Name", name);
                cmd.Parameters.AddWithValue("@Value", value.ToString());
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd = new SqlCeCommand("INSERT INTO settings (name, value) VALUES(@Name, @Value)", conn);
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.Parameters.AddWithValue("@Value", value.ToString());
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void deleteObject(string type, string name)
        {
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM settings WHERE name=@Name", conn);
                cmd.Parameters.AddWithValue("@Name", name);
                cmd.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
