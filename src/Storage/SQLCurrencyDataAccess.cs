/*
 * Stores currency rates in the SQL Server Compact table currencies and reads them back as a
 * CurrencyRate array. Each method opens its own connection from SqlCeHelper and disposes it on
 * exit. setObject replaces the whole table, so a later getObject returns the last saved set. The
 * type and name arguments are ignored, and deleteObject leaves the table unchanged.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data;

using LORROLIO.Utils;
using LORROLIO;
using LORROLIO.Models;

namespace LORROLIO.Storage
{
    class SQLCurrencyDataAccess : IDataAccess
    {
        #region IDataAccess Members

        public object getObject(string type, string name)
        {
            using (SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                List<CurrencyRate> res = new List<CurrencyRate>();
                conn.Open();
                // Columns are read by position: 0 (the Id) is skipped, and 1 to 6 map to symbol,
                // rate, nominal, delta, date and lastUpdate, so the table's column order must
                // match.
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM currencies", conn);
                SqlCeDataReader reader = cmd.ExecuteReader();
                bool found = false;
                while (reader.Read())
                {
                    found = true;
                    CurrencyRate rate = new CurrencyRate();
                    rate.symbol = reader.GetString(1);
                    // Doubles are narrowed to float.
                    rate.rate = (float)reader.GetDouble(2);
                    rate.nominal = (float)reader.GetDouble(3);
                    rate.delta = (float)reader.GetDouble(4);
                    rate.date = reader.GetDateTime(5);
                    rate.lastUpdate = reader.GetDateTime(6);

                    res.Add(rate);
                }
                // An empty table yields null, not an empty array.
                if (found)
                    return res.ToArray();
                else
                    return null;
            }
        }

        public void setObject(string type, string name, object value)
        {
            // A null value still runs the DELETE before Rates.Length throws, leaving the table
            // empty.
            CurrencyRate[] Rates = (CurrencyRate[])value;

            using(SqlCeConnection conn = SqlCeHelper.getConnection())
            {
                conn.Open();
                
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM currencies", conn);
                cmd.ExecuteNonQuery();
                for (int i = 0; i < Rates.Length; i++)
                {
                    // Id is the array index, so three rates get Ids 0, 1 and 2; a failing insert
                    // leaves the earlier rows in place.
                    cmd = new SqlCeCommand("INSERT INTO currencies VALUES(@Id,@Symbol,@Rate,@Nominal,@Delta,@Date,@Lastupdate)", conn);
                    cmd.Parameters.Add(new SqlCeParameter("@Id", i));
                    cmd.Parameters.Add(new SqlCeParameter("@Symbol", Rates[i].symbol));
                    cmd.Parameters.Add(new SqlCeParameter("@Rate", Rates[i].rate));
                    cmd.Parameters.Add(new SqlCeParameter("@Nominal", Rates[i].nominal));
                    cmd.Parameters.Add(new SqlCeParameter("@Delta", Rates[i].delta));
                    cmd.Parameters.Add(new SqlCeParameter("@Date", Rates[i].date));
                    cmd.Parameters.Add(new SqlCeParameter("@Lastupdate", Rates[i].lastUpdate));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void deleteObject(string type, string name)
        {
        }

        #endregion
    }
}
