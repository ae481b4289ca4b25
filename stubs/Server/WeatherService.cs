// Stand-in for the weather service (the host the program builds from WeatherCommunication.SERVER_NAME): registration hash, city search and forecasts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Stubs.Server
{
    /// <summary>
    /// Paths under /inform-service/: register/?id=SERIAL gives the hash (response/hash); {hash}/cities/?startsWith=
    /// lists seeded cities; {hash}/forecast/?city=ID gives a fact point and forecast points every
    /// 6 hours around now, computed from the city's climate columns and the date.
    /// </summary>
    public class WeatherService
    {
        /// <summary>The host is the client hash label followed by this suffix.</summary>
        public const string HOST_SUFFIX = ".services.gismeteo.ru";
        const string ROOT = "inform-service";
        const string TEXT = "text/plain; charset=utf-8";
        const string SECRET = "stand-in weather";

        class City
        {
            public string Id, Name, Latin, Country, CountryEn, Area, Region, RegionEn;
            public double MeanTemperature, SeasonAmplitude;
        }

        readonly List<City> m_cities = new List<City>();

        public WeatherService(string dataDir)
        {
            // id, name, Latin name, country, country (en), area, region, region (en), mean °C, seasonal amplitude °C
            foreach (string[] row in DataFile.Read(dataDir, "cities.txt", 10))
            {
                m_cities.Add(new City
                {
                    Id = row[0], Name = row[1], Latin = row[2], Country = row[3], CountryEn = row[4],
                    Area = row[5], Region = row[6], RegionEn = row[7],
                    MeanTemperature = Double.Parse(row[8], CultureInfo.InvariantCulture),
                    SeasonAmplitude = Double.Parse(row[9], CultureInfo.InvariantCulture)
                });
            }
        }

        public bool IsHost(string host)
        {
            return host.EndsWith(HOST_SUFFIX, StringComparison.Ordinal);
        }

        static string Md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The hash of a device: 16 hex digits from its id and 8 check digits, so that any hash
        /// this service gave out is recognised again, also after a restart.
        /// </summary>
        public static string HashFor(string deviceId)
        {
            string head = Md5Hex(deviceId).Substring(0, 16);
            return head + Md5Hex(SECRET + head).Substring(0, 8);
        }

        static bool IsValidHash(string hash)
        {
            return hash.Length == 24 && Md5Hex(SECRET + hash.Substring(0, 16)).Substring(0, 8) == hash.Substring(16);
        }

        public HttpResponseData Handle(HttpRequestData req)
        {
            string[] seg = req.Path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (seg.Length < 2 || seg[0] != ROOT)
                return HttpResponseData.Text("Not found: " + req.Path, TEXT, 404);

            if (seg.Length == 2 && seg[1] == "register")
            {
                string id;
                if (!req.Query.TryGetValue("id", out id) || id.Length == 0)
                    return HttpResponseData.Text("id is required", TEXT, 400);
                return XmlDoc.Reply(XmlDoc.Write(w =>
                {
                    w.WriteStartElement("response");
                    w.WriteElementString("hash", HashFor(id));
                    w.WriteEndElement();
                }));
            }

            if (seg.Length == 3 && (seg[2] == "cities" || seg[2] == "forecast"))
            {
                if (!IsValidHash(seg[1]))
                    return HttpResponseData.Text("Unknown client hash", TEXT, 403);
                if (seg[2] == "cities")
                    return Cities(req);
                return Forecast(req);
            }
            return HttpResponseData.Text("Not found: " + req.Path, TEXT, 404);
        }

        // The cities whose Russian or Latin name starts with startsWith, case-insensitive; names
        // in Latin with lang=en:
        // <cities>
        //   <city id="27612" name="Москва" country="Россия" area="" region="Москва" />
        //   ...
        // </cities>
        HttpResponseData Cities(HttpRequestData req)
        {
            string prefix;
            if (!req.Query.TryGetValue("startsWith", out prefix))
                prefix = "";
            prefix = prefix.Trim();
            string lang;
            bool english = req.Query.TryGetValue("lang", out lang) && lang == "en";

            List<City> found = new List<City>();
            foreach (City c in m_cities)
            {
                if (c.Name.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase) ||
                    c.Latin.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                    found.Add(c);
            }
            return XmlDoc.Reply(XmlDoc.Write(w =>
            {
                w.WriteStartElement("cities");
                foreach (City c in found)
                {
                    w.WriteStartElement("city");
                    w.WriteAttributeString("id", c.Id);
                    w.WriteAttributeString("name", english ? c.Latin : c.Name);
                    w.WriteAttributeString("country", english ? c.CountryEn : c.Country);
                    w.WriteAttributeString("area", c.Area);
                    w.WriteAttributeString("region", english ? c.RegionEn : c.Region);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }));
        }

        City FindCity(string id)
        {
            foreach (City c in m_cities)
                if (c.Id == id)
                    return c;
            return null;
        }

        /// <summary>0 night (0-5 h), 1 morning (6-11 h), 2 day (12-17 h), 3 evening (18-23 h).</summary>
        static int PartOfDay(DateTime d)
        {
            return d.Hour / 6;
        }

        /// <summary>A number 0..n-1 fixed by the city, the time point and a salt.</summary>
        static int Pick(City c, DateTime d, string salt, int n)
        {
            string hex = Md5Hex(c.Id + "|" + d.ToString("yyyyMMddHH", CultureInfo.InvariantCulture) + "|" + salt);
            return (int)(Convert.ToUInt32(hex.Substring(0, 8), 16) % (uint)n);
        }

        // The fact at the current hour, then forecasts at 3, 9, 15 and 21 h up to the end of the
        // day after tomorrow:
        // <response>
        //   <location id="27612" name="Москва">
        //     <fact valid="2024-05-01T14:00:00" tod="2">
        //       <values t="12" p="745" hum="60" ws="3" wd="4" cl="1" pt="1" pr="1" />
        //     </fact>
        //     <forecast valid="2024-05-01T15:00:00" tod="2">
        //       <values ... />
        //     </forecast>
        //     ...
        //   </location>
        // </response>
        HttpResponseData Forecast(HttpRequestData req)
        {
            string id;
            req.Query.TryGetValue("city", out id);
            City city = id == null ? null : FindCity(id);
            if (city == null)
                return HttpResponseData.Text("Unknown city " + id, TEXT, 404);

            DateTime now = DateTime.Now;
            DateTime fact = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            List<DateTime> points = new List<DateTime>();
            for (DateTime d = now.Date.AddHours(3); d < now.Date.AddDays(3); d = d.AddHours(6))
                if (d > fact)
                    points.Add(d);

            return XmlDoc.Reply(XmlDoc.Write(w =>
            {
                w.WriteStartElement("response");
                w.WriteStartElement("location");
                w.WriteAttributeString("id", city.Id);
                w.WriteAttributeString("name", city.Name);
                WritePoint(w, "fact", city, fact);
                foreach (DateTime d in points)
                    WritePoint(w, "forecast", city, d);
                w.WriteEndElement();
                w.WriteEndElement();
            }));
        }

        static void WritePoint(XmlWriter w, string element, City c, DateTime d)
        {
            // Season: coldest around 15 January, warmest around mid-July; warmer by day.
            double season = -Math.Cos(2 * Math.PI * (d.DayOfYear - 15) / 365.0);
            double daily = -Math.Cos(2 * Math.PI * (d.Hour - 3) / 24.0) * 4;
            int t = (int)Math.Round(c.MeanTemperature + c.SeasonAmplitude * season + daily + Pick(c, d, "t", 5) - 2);
            int cloud = Pick(c, d, "cl", 4);
            int falls = cloud < 2 ? 0 : (t <= 0 ? 2 : 1);
            int drops = falls == 0 ? 0 : 1 + Pick(c, d, "pr", 3);

            w.WriteStartElement(element);
            w.WriteAttributeString("valid", d.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            w.WriteAttributeString("tod", PartOfDay(d).ToString(CultureInfo.InvariantCulture));
            w.WriteStartElement("values");
            w.WriteAttributeString("t", t.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("p", (740 + Pick(c, d, "p", 21)).ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("hum", (45 + Pick(c, d, "hum", 50)).ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("ws", Pick(c, d, "ws", 11).ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("wd", Pick(c, d, "wd", 8).ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("cl", cloud.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("pt", falls.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("pr", drops.ToString(CultureInfo.InvariantCulture));
            w.WriteEndElement();
            w.WriteEndElement();
        }
    }
}
