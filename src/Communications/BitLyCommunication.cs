/*
 * Builds a shorten request for a link-shortening service, with the login, the key and the encoded
 * long link in the query and plain text as the answer format. It sends the request once with a
 * timeout and accepts the answer only if it looks like a link. One shared instance serves all
 * callers and keeps no state between calls.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using LORROLIO.Util;

namespace LORROLIO.Communications
{
    /// <summary>
    /// Shortens article links through the bit.ly API (v3 shorten, plain-text answer).
    /// </summary>
    class BitLyCommunication
    {
        const string PROTOCOL = "http://";
        const string SERVER_NAME = "api.bit.ly";
        const string REQUEST_SHORTEN = "/v3/shorten";
        const string LOGIN = "YOUR_BITLY_LOGIN";
        const string API_KEY = "YOUR_BITLY_API_KEY";
        /// <summary>
        /// HttpWebRequest.Timeout counts milliseconds, so a server that does not answer is given up
        /// after ten seconds.
        /// </summary>
        const int REQUEST_TIMEOUT = 10000;

        private static BitLyCommunication s_instance = new BitLyCommunication();

        public static BitLyCommunication getInstance()
        {
            return s_instance;
        }

        private BitLyCommunication()
        {
        }

        /// <summary>
        /// Returns the short link for url, or null when the service cannot be reached or refuses.
        /// </summary>
        public string getShortReference(string url)
        {
            StringBuilder uri = new StringBuilder(PROTOCOL).Append(SERVER_NAME).Append(REQUEST_SHORTEN).
                Append("?login=").Append(LOGIN).
                Append("&apiKey=").Append(API_KEY).
                Append("&longUrl=").Append(URLUTF8Encoder.Encode(url)).
                Append("&format=txt");
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri.ToString());
                request.Timeout = REQUEST_TIMEOUT;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string shortUrl = reader.ReadToEnd().Trim();
                    if (shortUrl.StartsWith(PROTOCOL))
                        return shortUrl;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
