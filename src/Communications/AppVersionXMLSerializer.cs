/*
 * Turns an XML stream into an AppUpdateInfo by scanning for the first node named ClientVersion and
 * reading its version and url attributes; the serialize direction writes nothing.
 */
using System;
using System.IO;
using System.Xml;

using LORROLIO.Models;

namespace LORROLIO.Communications
{
    class AppVersionXMLSerializer : ISerializer
    {
        public void serialize(Object obj, Stream stream)
        { 

        }
        public Object deserialize(Stream stream)
        {
            XmlTextReader reader = new XmlTextReader(stream);
            // With no resolver, the reader won't fetch external resources such as DTDs referenced
            // by the reply.
            reader.XmlResolver = null;
            while (reader.Read())
            {
                // The first node with this name wins, and any later ones are never read.
                if (reader.Name == "ClientVersion") return parseVersion(reader);
            }

            // Null means the stream held no ClientVersion node.
            return null;
        }
        object parseVersion(XmlTextReader reader)
        {
            AppUpdateInfo ver = new AppUpdateInfo();
            // GetAttribute returns null for a missing attribute, so either field can end up null.
            ver.Version = reader.GetAttribute("version");
            ver.UpdateUrl = reader.GetAttribute("url");

            return ver;
        }
    }
}
