/*
 * Stores the weather site list and each site's forecast points in two SQL Server Compact tables,
 * choosing the table by the type string of the data-access interface. Every public call opens its
 * own connection from SqlCeHelper and closes it on return. Sites keep their list order through a
 * position column written from the list index. Forecast points are serialized to one XML text per
 * site by a shared serializer. Saving sites and saving points each run in one transaction, but
 * neither touches the other table, so only deleteObject removes from both.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Xml.Serialization;

using LORROLIO.Models;

namespace LORROLIO.Storage
{
    /// <summary>
    /// Weather storage. Type "site": the whole List&lt;Site&gt; in weather_sites, one row per site
    /// in list order (name is not used). Type "weather": the List&lt;Weather&gt; of one site, named
    /// by the site id, kept as one XmlSerializer document in weather_points. Other types are
    /// ignored, or give null on read.
    /// </summary>
    public class SQLWeatherDataAccess : IDataAccess
    {
        public const string SITE = "site";
        public const string WEATHER = "weather";

        /// <summary>
        /// Built once and reused, since every read and write of points goes through the same
        /// List&lt;Weather&gt; type.
        /// </summary>
        private static XmlSerializer s_weatherSerializer = new XmlSerializer(typeof(List<Weather>));

        #region IDataAccess Members

        /// <summary>
        /// Null when nothing is stored under the type and name.
        /// </summary>
        public object getObject(string type, string name)
        {
            switch (type)
            {
                case SITE:
                    return getSites();
                case WEATHER:
                    return getWeather(name);
                default:
                    // Unknown types give null, the same as a type with nothing stored.
                    return null;
            }
        }

        public void setObject(string type, string name, object value)
        {
            switch (type)
            {
                case SITE:
                    // The value must be of the type the case casts to; anything else throws
                    // InvalidCastException before the database is touched.
                    saveSites((List<Site>)value);
                    break;
                case WEATHER:
                    saveWeather(name, (List<Weather>)value);
                    break;
            }
        }

        /// <summary>
        /// Deleting a site deletes its weather points too.
        /// </summary>
        public void deleteObject(string type, string name)
        {
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                SqlCeCommand cmd;
                // An unknown type opens the connection and runs nothing.
                switch (type)
                {
                    case SITE:
                        cmd = new SqlCeCommand("DELETE FROM weather_sites WHERE id=@Id", conn);
                        // For sites the name is the site id, which is also the key the weather
                        // rows use.
                        cmd.Parameters.AddWithValue("@Id", name);
                        cmd.ExecuteNonQuery();
                        deleteWeather(conn, name);
                        break;
                    case WEATHER:
                        deleteWeather(conn, name);
                        break;
                }
            }
        }

        #endregion

        private List<Site> getSites()
        {
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                List<Site> sites = new List<Site>();
                conn.Open();
                // Sorting by position returns the order saveSites wrote, since the rows carry no
                // other order.
                SqlCeCommand cmd = new SqlCeCommand("SELECT id, name, country, area, region, updated FROM weather_sites ORDER BY position", conn);
                SqlCeDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Id and updated are read directly; the four text columns may be NULL, so they
                    // go through getString.
                    sites.Add(new Site(reader.GetString(0), getString(reader, 1), getString(reader, 2),
                                       getString(reader, 3), getString(reader, 4), reader.GetDateTime(5)));
                }
                // An empty table gives null rather than an empty list, so callers recognize
                // nothing stored by null.
                return sites.Count > 0 ? sites : null;
            }
        }

        private string getString(SqlCeDataReader reader, int i)
        {
            return reader.IsDBNull(i) ? null : reader.GetString(i);
        }

        private object getParam(string value)
        {
            // Null strings are written as DBNull.Value, which ADO.NET sends as SQL NULL.
            if (value == null)
                return DBNull.Value;
            return value;
        }

        /// <summary>
        /// Replaces all site rows in one transaction; the weather points are left as they are.
        /// </summary>
        private void saveSites(List<Site> sites)
        {
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                SqlCeTransaction transaction = conn.BeginTransaction();

                // All rows are deleted first, so sites missing from the new list disappear while
                // their weather rows stay.
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM weather_sites", conn);
                cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();

                for (int i = 0; i < sites.Count; i++)
                {
                    Site site = sites[i];
                    cmd = new SqlCeCommand("INSERT INTO weather_sites (id, name, country, area, region, updated, position) " +
                                           "VALUES(@Id, @Name, @Country, @Area, @Region, @Updated, @Position)", conn);
                    cmd.Transaction = transaction;
                    cmd.Parameters.AddWithValue("@Id", site.Id);
                    cmd.Parameters.AddWithValue("@Name", getParam(site.Name));
                    cmd.Parameters.AddWithValue("@Country", getParam(site.Country));
                    cmd.Parameters.AddWithValue("@Area", getParam(site.Area));
                    cmd.Parameters.AddWithValue("@Region", getParam(site.Region));
                    cmd.Parameters.AddWithValue("@Updated", site.Updated);
                    // The index becomes the position: a list [A, B, C] is stored as 0, 1 and 2 and
                    // read back in that order.
                    cmd.Parameters.AddWithValue("@Position", i);
                    cmd.ExecuteNonQuery();
                }
                // Neither the delete nor the inserts become permanent before this commit.
                transaction.Commit();
            }
        }

        private List<Weather> getWeather(string siteId)
        {
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                SqlCeCommand cmd = new SqlCeCommand("SELECT points FROM weather_points WHERE site_id=@SiteId", conn);
                cmd.Parameters.AddWithValue("@SiteId", siteId);
                SqlCeDataReader reader = cmd.ExecuteReader();
                // Only the first row is read; a site with no row gives null.
                if (!reader.Read())
                    return null;
                using (StringReader text = new StringReader(reader.GetString(0)))
                {
                    return (List<Weather>)s_weatherSerializer.Deserialize(text);
                }
            }
        }

        private void saveWeather(string siteId, List<Weather> points)
        {
            // The points are serialized before the connection opens, so a serializing failure
            // leaves the table unchanged.
            StringWriter text = new StringWriter();
            s_weatherSerializer.Serialize(text, points);

            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                SqlCeTransaction transaction = conn.BeginTransaction();
                // Removing the old row in the same transaction as the insert keeps at most one
                // points row per site written here.
                deleteWeather(conn, siteId, transaction);

                SqlCeCommand cmd = new SqlCeCommand("INSERT INTO weather_points (site_id, points) VALUES(@SiteId, @Points)", conn);
                cmd.Transaction = transaction;
                cmd.Parameters.AddWithValue("@SiteId", siteId);
                cmd.Parameters.AddWithValue("@Points", text.ToString());
                cmd.ExecuteNonQuery();
                transaction.Commit();
            }
        }

        private void deleteWeather(SqlCeConnection conn, string siteId)
        {
            // Runs outside any transaction, for deleteObject's single statements.
            deleteWeather(conn, siteId, null);
        }

        private void deleteWeather(SqlCeConnection conn, string siteId, SqlCeTransaction transaction)
        {
            SqlCeCommand cmd = new SqlCeCommand("DELETE FROM weather_points WHERE site_id=@SiteId", conn);
            // A null transaction leaves the command on its own; otherwise the command joins the
            // caller's transaction.
            cmd.Transaction = transaction;
            cmd.Parameters.AddWithValue("@SiteId", siteId);
            cmd.ExecuteNonQuery();
        }
    }
}
