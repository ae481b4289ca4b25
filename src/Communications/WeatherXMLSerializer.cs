/*
 * Reads a weather XML stream into a list of Weather objects; writing is not supported. deserialize
 * walks the whole document with one reader and remembers the id of the latest location element. It
 * passes each fact or forecast element to parseWeatherValues, which reads that element's
 * attributes and its values child through nested subtree readers. Each Weather is then stamped
 * with the remembered id, so an element belongs to whichever location comes before it in document
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LORROLIO.Models;
using System.Xml;

namespace LORROLIO.Communications 
{
    class WeatherXMLSerializer : ISerializer 
    {
        public void serialize(object obj, Stream stream)
        {
            // Only reading is implemented, so every call to serialize throws.
            throw new NotSupportedException();
        }

        public object deserialize(Stream stream)
        {
            List<Weather> weathers = new List<Weather>();

            XmlTextReader xmlReader = new XmlTextReader(stream);

            // Holds the id of the most recent location element, and stays empty for a fact or
            // forecast that comes before any location.
            String SiteID = "";
            while(xmlReader.Read()) {
                // When you find the element you're looking for
                if(xmlReader.LocalName == "location")
                    SiteID = xmlReader["id"];

                // A fact and a forecast take the same path, and each match adds one Weather in
                // document order.
                if (xmlReader.LocalName == "fact" || xmlReader.LocalName == "forecast")
                {
                    Weather weather = parseWeatherValues(xmlReader);
                    weather.SiteID = SiteID;
                    weathers.Add(weather);
                }
            }

            // The list is returned as object to fit ISerializer, so callers cast it back to
            // List<Weather>.
            return weathers;
        }

        /// <summary>
        /// Fills one Weather from the current element and its children, so the values read last win
        /// if several values children are present.
        /// </summary>
        private Weather parseWeatherValues(XmlTextReader textReader)
        {
            Weather weather = new Weather();

            // Read children with an XMLReader subtree
            XmlReader subReader = textReader.ReadSubtree();

            while (subReader.Read())
            {
                string date = subReader["valid"];
                // The T separator in the valid timestamp becomes a space before DateTime.Parse, so
                // yyyy-MM-ddTHH:mm is read as yyyy-MM-dd HH:mm.
                date = date.Replace("T", " ");
                weather.Date = DateTime.Parse(date);
                weather.PartOfDay = Int32.Parse(subReader["tod"]);
                // Create another XMLReader, this time for the children of
                // of the current element
                XmlReader subReader2 = subReader.ReadSubtree();

                while (subReader2.Read())
                {
                    // Only values elements are read. Temperature and wind speed use the invariant
                    // culture so a decimal point parses on any device locale, while the rest are
                    // plain integers.
                    if (subReader2.LocalName == "values")
                    {
                        //Read 'values'
                        weather.Temperature = Single.Parse(subReader2["t"], CultureInfo.InvariantCulture);
                        weather.Pressure = Int32.Parse(subReader2["p"]);
                        weather.Humidity = Int32.Parse(subReader2["hum"]);
                        weather.WindSpeed = Single.Parse(subReader2["ws"], CultureInfo.InvariantCulture);
                        weather.WindDirection = Int32.Parse(subReader2["wd"]);
                        weather.CloudCover = Int32.Parse(subReader2["cl"]);
                        weather.Falls = Int32.Parse(subReader2["pt"]);
                        weather.Drops = Int32.Parse(subReader2["pr"]);
                    }
                }
            }

            return weather;
        }
    }
}
