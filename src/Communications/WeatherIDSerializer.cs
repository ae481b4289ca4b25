/*
 * Reads an XML reply and returns the text of the first node named "hash", or null when the
 * document ends without one; writing is a no-op.
 */
using System.IO;
using System.Xml;
using LORROLIO.Models;

namespace LORROLIO.Communications
{
    class WeatherIDSerializer : ISerializer
    {
        public void serialize(object obj, Stream stream) 
        {
        }

        public object deserialize(Stream stream)
        {
            XmlTextReader xml = new XmlTextReader(stream);
            while (xml.Read()) 
            {
                if (xml.LocalName == "hash") 
                {
                    return xml.ReadString();
                }
            }

            return null;
        }
    }
}
