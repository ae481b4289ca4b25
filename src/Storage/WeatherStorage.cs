/*
 * Static wrappers around SQLWeatherDataAccess that store and load the Site list and per-site
 * Weather lists, using the kinds "site" and "weather" with the site id as key. Each call creates
 * its own data-access object. The load methods return null when the stored object is missing or of
 * another type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using LORROLIO.Models;

namespace LORROLIO.Storage
{
    public class WeatherStorage
    {
        /// <summary>
        /// Saving the same list reference again passes it unchanged to setObject.
        /// </summary>
        public static void saveSites(List<Site> sites)
        {
            SQLWeatherDataAccess storage = new SQLWeatherDataAccess();

            // Sites are written as one list under a null key, and loadSites reads them back with
            // the same null key.
            storage.setObject("site",null,sites);
        }

        public static void saveWeatherPoints(string siteId, List<Weather> weather)
        {
            SQLWeatherDataAccess storage = new SQLWeatherDataAccess();

            storage.setObject("weather",siteId,weather);
        }

        public static void deleteSite(string siteId)
        {
            SQLWeatherDataAccess storage = new SQLWeatherDataAccess();

            storage.deleteObject("site", siteId);
        }

        public static List<Site> loadSites()
        {
            SQLWeatherDataAccess storage = new SQLWeatherDataAccess();
            object obj = storage.getObject("site", null);

            if (obj is List<Site>) return (List<Site>)obj;
            else return null;
        }

        public static List<Weather> loadWeatherPoints(string siteId)
        {
            SQLWeatherDataAccess storage = new SQLWeatherDataAccess();

            object obj = storage.getObject("weather",siteId);
            if (obj is List<Weather>) return (List<Weather>)obj;
            else return null;
        }
    }
}
