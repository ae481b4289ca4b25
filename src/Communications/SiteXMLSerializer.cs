using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using LORROLIO.Models;

namespace LORROLIO.Communications
{
    /// <summary>
    /// Reads the weather service's list of cities: city elements with id, name, country, area and
    /// region attributes. A city not yet updated gets the 1800-01-01 date.
    /// </summary>
    class SiteXMLSerializer : ISerializer
    {
        public void serialize(object obj, Stream stream)
        {
            throw new NotSupportedException();
        }

        public object deserialize(Stream stream)
        {
            List<Site> sites = new List<Site>();

            XmlTextReader xmlReader = new XmlTextReader(stream);
            xmlReader.XmlResolver = null;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.LocalName == "city")
                {
                    sites.Add(new Site(xmlReader["id"], xmlReader["name"], xmlReader["country"],
                        xmlReader["area"], xmlReader["region"], new DateTime(1800, 1, 1)));
                }
            }

            return sites;
        }
    }
}
