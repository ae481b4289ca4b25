/*
 * Builds request URLs for a weather service and parses the XML replies: a city search yields a
 * list of Site, a forecast yields a list of Weather, and registration yields a hash string. Every
 * URL starts with the protocol, CLIENT_HASH and SERVER_NAME. Search and forecast then add the
 * WeatherHash stored in settings, while getWeatherHash requests such a hash by sending the device
 * serial number. Requests carry no credentials and use a fresh CommunicationService each time.
 */
using System;
using System.Collections.Generic;
using System.Text;

using LORROLIO.Models;

namespace LORROLIO.Communications
{
    class WeatherCommunication
    {
        /// <summary>
        /// Begins with a dot because CLIENT_HASH is placed directly in front of it as the first
        /// label of the host name.
        /// </summary>
        public static string SERVER_NAME = ".services.gismeteo.ru/inform-service/";

        const string PROTOCOL = "http://";
        const string CLIENT_HASH = "YOUR_CLIENT_HASH";

        public static WeatherCommunication getInstance()
        {
            return _instance;
        }

        static WeatherCommunication _instance = new WeatherCommunication();

        /// <summary>
        /// Captured once when the singleton is built; WeatherHash is read from it anew on each
        /// call.
        /// </summary>
        LORROLIO.Utils.Settings settings = LORROLIO.Utils.Settings.getSettings();

        private WeatherCommunication()
        {

        }

        public List<Site> searchCity(string name)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(PROTOCOL);
            sb.Append(CLIENT_HASH);
            sb.Append(SERVER_NAME);
            sb.Append(settings.WeatherHash);
            sb.Append("/cities/?startsWith=");
            // Any '+' produced by the encoder is rewritten as %20.
            sb.Append(LORROLIO.Util.URLUTF8Encoder.Encode(name).Replace("+", "%20"));
            if (!String.IsNullOrEmpty(name))
            {
                // A first character outside the Unicode Cyrillic block U+0400–U+04FF asks for
                // English results. For example "Berlin" adds &lang=en, while a name that starts
                // with a Cyrillic letter does not; an empty name skips the check.
                if (name[0] < 0x400 || name[0] > 0x4FF) sb.Append("&lang=en");
            }
            CommunicationService cs = new CommunicationService();
            ISerializer siteXMLSerializer = new SiteXMLSerializer();
            object list = cs.GETRequest(sb.ToString(), null, null, siteXMLSerializer);
            // Anything other than a List<Site>, including null, comes back as null.
            if (list is List<Site>) return (List<Site>)list;

            return null;
        }

        public List<Weather> getWeather(string id)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(PROTOCOL);
            sb.Append(CLIENT_HASH);
            sb.Append(SERVER_NAME);
            sb.Append(settings.WeatherHash);
            sb.Append("/forecast/?city=");
            sb.Append(id);

            CommunicationService cs = new CommunicationService();
            ISerializer weatherXMLSerializer = new WeatherXMLSerializer();

            object list = cs.GETRequest(sb.ToString(), null, null, weatherXMLSerializer);
            if (list is List<Weather>) return (List<Weather>)list;

            return null;
        }

        public string getWeatherHash()
        {
            CommunicationService cs = new CommunicationService();
            LORROLIO.Native.DeviceInfo di = new LORROLIO.Native.DeviceInfo();
            string serialNumber = di.SerialNumber;

            // The registration URL has no WeatherHash segment, so it can be called before any hash
            // is stored.
            string url = PROTOCOL + CLIENT_HASH + SERVER_NAME +
                "register/?id=" + serialNumber;

            ISerializer serializer = new WeatherIDSerializer();
            object value = cs.GETRequest(url, null, null, serializer);
            // A failed or non-string reply yields an empty string, not null.
            if (value != null && value is string) return (string)value;
            else return "";
        }
    }
}
