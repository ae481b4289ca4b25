/*
 * Sends HTTP GET and POST requests and turns the reply into a result. A GET reply goes to an
 * ISerializer that parses the response stream, while a POST returns only the HTTP status code. The
 * four instance wrappers differ only in method, content type and whether a caller timeout replaces
 * the 15-second default, and all of them go through the static request method. A download parsed
 * by CabSerializer also leaves its reported length in the shared static APP_DOWNLOAD_SIZE, where
 * other code can read it after the call returns.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;

namespace LORROLIO.Communications
{
    class CommunicationService
    {
        #region Communication constants

        /// <summary>
        /// Milliseconds, so the default wait is 15 seconds.
        /// </summary>
        private const int REQUEST_TIMEOUT = 15000;

        public static String PROTOCOL = "https://";
        public static String SERVER_NAME = "s.feeds-portal.example";
        public static String METHOD_GET = "GET";
        public static String METHOD_POST = "POST";

        #endregion
		/// <summary>
		/// Set from the Content-Length of the last response parsed by CabSerializer;
		/// HttpWebResponse reports -1 when the server sends no length.
		/// </summary>
		public static long APP_DOWNLOAD_SIZE;

        #region GET and POST Request Wrapper

        public object GETRequest(string url, string user, string psswd, ISerializer s, int timeout)
        {
            return request(url, METHOD_GET, null, null, user, psswd, s, timeout);
        }

        public object GETRequest(string url, string user, string psswd, ISerializer s)
        {
            return request(url, METHOD_GET, null, null, user, psswd, s, REQUEST_TIMEOUT);
        }

        public object POSTRequest(string url, string body, string user, string psswd, int timeout)
        {
            // No serializer is passed, so the result is the HttpStatusCode of the reply.
            return request(url, METHOD_POST, "application/x-www-form-urlencoded", body, user, psswd, null, timeout);
        }

        public object POSTRequest(string url, string body, string user, string psswd)
        {
            return request(url, METHOD_POST, "application/x-www-form-urlencoded", body, user, psswd, null, REQUEST_TIMEOUT);
        }

        #endregion

        #region Communication method

        /**
         * Общий метод GET и POST-соединений с сервером
         */
        public static Object request(String url, String method, String contentType, string requestBody, string userName, string password, ISerializer serializer, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = timeout;
            // Under Mono, a cancel that aborts the thread during a request leaves its connection group
            // stuck, and later requests to that server wait there until they time out: each request takes its own group.
            request.ConnectionGroupName = Guid.NewGuid().ToString();
            request.ContentType = contentType;
            request.Accept = contentType;

			// The custom user agent is sent only when the URL contains either server name; the
			// names are used as regular expression patterns and may match anywhere in the URL.
			Regex regex = new Regex(SERVER_NAME);
			Match match = regex.Match(url);
            regex = new Regex(WeatherCommunication.SERVER_NAME);
			Match weatherMatch = regex.Match(url);
            if (match.Success || weatherMatch.Success)
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                // Carries the assembly version as Major.Minor.Build, for example 1.4.210 for
                // version 1.4.210.0.
                StringBuilder userAgent = new StringBuilder("priteBex/WM6 ").Append(ver.Major).Append(".").Append(ver.Minor).Append(".").Append(ver.Build);
				request.UserAgent = userAgent.ToString();
            }

            // Credentials are attached only when both name and password are non-empty, and only
            // for Basic authentication against this exact URI.
            if (!String.IsNullOrEmpty(userName) && !String.IsNullOrEmpty(password))
            {
                NetworkCredential myNetworkCredential = new NetworkCredential(userName, password);
                CredentialCache myCredentialCache = new CredentialCache();
                myCredentialCache.Add(new Uri(url), "Basic", myNetworkCredential);
                request.Credentials = myCredentialCache;
            }

            if (!String.IsNullOrEmpty(requestBody))
            {
                Encoding streamEncoding = Encoding.UTF8;
                // The length is counted in UTF-8 bytes, not characters: a body of "q=б" is three
                // characters but four bytes, since the Cyrillic letter takes two.
                request.ContentLength = streamEncoding.GetByteCount(requestBody);
                request.ContentType = contentType;
                Stream stream = null;
                try
                {
                    stream = request.GetRequestStream();
                    stream.Write(streamEncoding.GetBytes(requestBody), 0, (int)request.ContentLength);
                }
                finally
                {
                    // Closing the request stream finishes the body before GetResponse is called
                    // below.
                    if (stream != null) stream.Close();
                }
            }

            Object result = null;
            // GetResponse throws a WebException for error statuses such as 404, so a failing call
            // surfaces as an exception rather than as a returned code.
            using (WebResponse response = request.GetResponse())
            {
                if (serializer != null)
                {
					if (serializer is CabSerializer)
					{
						// Read from the headers before the body stream is consumed.
						APP_DOWNLOAD_SIZE = response.ContentLength;
					}
                    result = serializer.deserialize(response.GetResponseStream());
                }
                else result = ((HttpWebResponse)response).StatusCode;
            }
            return result;
        }
        #endregion
    }
}
