using System;
using System.IO;
using System.Xml;
using System.Drawing;

using LORROLIO.Models;
using LORROLIO.Utils;

namespace LORROLIO.Communications
{
    /// <summary>
    /// Singleton for the banner requests; every request sends the stored user name and password.
    /// </summary>
    class AdvertisingCommunication
    {
        private static string REQUEST_BANNER = "/advertising/banner";

        private static AdvertisingCommunication _instance = new AdvertisingCommunication();
        public static AdvertisingCommunication getInstance()
        {
            return _instance;
        }

        private AdvertisingCommunication()
        {
        }

        /// <summary>
        /// The current banner's link and image address, or null when the answer has none.
        /// </summary>
        public Advertising getAdvertising()
        {
            String connection = CommunicationService.PROTOCOL + CommunicationService.SERVER_NAME + REQUEST_BANNER;
            CommunicationService comm = new CommunicationService();
            Object result = comm.GETRequest(connection, Settings.getSettings().UserName, Settings.getSettings().UserPassword, new AdvertisingXMLSerializer());
            return result as Advertising;
        }

        /// <summary>
        /// Downloads the banner image from imgUrl.
        /// </summary>
        public Bitmap getImage(string imgUrl)
        {
            CommunicationService comm = new CommunicationService();
            Object result = comm.GETRequest(imgUrl, Settings.getSettings().UserName, Settings.getSettings().UserPassword, new ImageSerializer());
            return result as Bitmap;
        }
    }

    /// <summary>
    /// Reads the first Advertising element: &lt;Advertising url="..." imgUrl="..."/&gt;.
    /// </summary>
    class AdvertisingXMLSerializer : ISerializer
    {
        public void serialize(Object obj, Stream stream)
        {
        }

        public Object deserialize(Stream stream)
        {
            XmlTextReader reader = new XmlTextReader(stream);
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Advertising")
                {
                    Advertising adv = new Advertising();
                    adv.Url = reader.GetAttribute("url");
                    adv.ImgUrl = reader.GetAttribute("imgUrl");
                    return adv;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Reads the whole response into memory and makes a Bitmap of it.
    /// </summary>
    class ImageSerializer : ISerializer
    {
        public void serialize(Object obj, Stream stream)
        {
        }

        public Object deserialize(Stream stream)
        {
            MemoryStream memory = new MemoryStream();
            byte[] buffer = new byte[4096];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                memory.Write(buffer, 0, read);
            memory.Position = 0;
            return new Bitmap(memory);
        }
    }
}
