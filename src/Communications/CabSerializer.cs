using System;
using System.IO;
using System.Reflection;

namespace LORROLIO.Communications
{
    /// <summary>
    /// Saves a downloaded program update to a file in the program's folder. Singleton, so the
    /// download form can follow the bytes written while CommunicationService reads the response.
    /// </summary>
    class CabSerializer : ISerializer
    {
        private const string FILE_NAME = "update.cab";
        private const int BUFFER_SIZE = 4096;

        private static CabSerializer s_instance = new CabSerializer();
        public static CabSerializer getInstance()
        {
            return s_instance;
        }

        private long m_downloadedSize = 0;

        private CabSerializer()
        {
        }

        /// <summary>
        /// Where the update is saved: FILE_NAME in the folder of the program's assembly.
        /// </summary>
        public string getFilePath()
        {
            string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
            return Path.Combine(Path.GetDirectoryName(new Uri(codeBase).LocalPath), FILE_NAME);
        }

        /// <summary>
        /// Bytes written so far by the running or last download.
        /// </summary>
        public long getDownloadedSize()
        {
            return m_downloadedSize;
        }

        public void serialize(Object obj, Stream stream)
        {
        }

        /// <summary>
        /// Writes the whole response to the file, replacing an earlier one, and returns true.
        /// </summary>
        public Object deserialize(Stream stream)
        {
            m_downloadedSize = 0;
            byte[] buffer = new byte[BUFFER_SIZE];
            using (FileStream file = new FileStream(getFilePath(), FileMode.Create, FileAccess.Write))
            {
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, read);
                    m_downloadedSize += read;
                }
            }
            return true;
        }
    }
}
