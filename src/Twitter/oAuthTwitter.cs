using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Twitter
{
    /// <summary>
    /// OAuth 1.0 client for Twitter with HMAC-SHA1 signatures and the PIN flow: request token,
    /// sign-in on the authorize page (the PIN is read from it), access token, signed status update.
    /// Token and TokenSecret hold the request token during the login and the access token after it.
    /// </summary>
    class oAuthTwitter
    {
        public const string REQUEST_TOKEN = "http://api.twitter.com/oauth/request_token";
        public const string AUTHORIZE = "http://api.twitter.com/oauth/authorize";
        public const string ACCESS_TOKEN = "http://api.twitter.com/oauth/access_token";
        public const string STATUS_UPDATE = "http://api.twitter.com/1/statuses/update.xml";
        const string UNRESERVED = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.~";
        const int REQUEST_TIMEOUT = 15000;

        private string m_consumerKey = "";
        private string m_consumerSecret = "";
        private string m_token = "";
        private string m_tokenSecret = "";

        public string ConsumerKey { get { return m_consumerKey; } set { m_consumerKey = value; } }
        public string ConsumerSecret { get { return m_consumerSecret; } set { m_consumerSecret = value; } }
        public string Token { get { return m_token; } set { m_token = value; } }
        public string TokenSecret { get { return m_tokenSecret; } set { m_tokenSecret = value; } }

        /// <summary>
        /// Gets a request token (out-of-band callback) and returns the authorize page address for it,
        /// or null on failure.
        /// </summary>
        public string getAuthUrl()
        {
            Token = "";
            TokenSecret = "";
            Dictionary<string, string> oauth = new Dictionary<string, string>();
            oauth.Add("oauth_callback", "oob");

            Dictionary<string, string> answer = parseAnswer(oAuthWebRequest("POST", REQUEST_TOKEN, oauth, null));
            if (!answer.ContainsKey("oauth_token") || !answer.ContainsKey("oauth_token_secret"))
                return null;

            Token = answer["oauth_token"];
            TokenSecret = answer["oauth_token_secret"];
            return AUTHORIZE + "?oauth_token=" + UrlEncode(Token);
        }

        /// <summary>
        /// Signs in on the authorize page and returns the PIN it shows, or "" on failure (a wrong
        /// password gives the sign-in page again, which has no PIN).
        /// </summary>
        public string getPIN(string authUrl, string login, string password)
        {
            string page = webRequest("GET", authUrl, null, null);
            if (page == null)
                return "";

            string authenticity = HtmlParser.parseAuthenticity(page);
            if (authenticity == "")
                return "";

            StringBuilder body = new StringBuilder("authenticity_token=").Append(UrlEncode(authenticity)).
                Append("&oauth_token=").Append(UrlEncode(Token)).
                Append("&").Append(UrlEncode("session[username_or_email]")).Append("=").Append(UrlEncode(login)).
                Append("&").Append(UrlEncode("session[password]")).Append("=").Append(UrlEncode(password));

            page = webRequest("POST", AUTHORIZE, body.ToString(), null);
            if (page == null)
                return "";
            return HtmlParser.parsePIN(page);
        }

        /// <summary>
        /// Exchanges the request token and the PIN for the access token. Token and TokenSecret are
        /// empty afterwards when this fails.
        /// </summary>
        public void getAccessToken(string pin)
        {
            Dictionary<string, string> oauth = new Dictionary<string, string>();
            oauth.Add("oauth_verifier", pin);

            Dictionary<string, string> answer = parseAnswer(oAuthWebRequest("POST", ACCESS_TOKEN, oauth, null));
            Token = answer.ContainsKey("oauth_token") ? answer["oauth_token"] : "";
            TokenSecret = answer.ContainsKey("oauth_token_secret") ? answer["oauth_token_secret"] : "";
        }

        /// <summary>
        /// Posts a status with the access token; returns the response body, "" on failure.
        /// </summary>
        public string SendTweet(string status)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            form.Add("status", status);
            string response = oAuthWebRequest("POST", STATUS_UPDATE, new Dictionary<string, string>(), form);
            return response == null ? "" : response;
        }

        /// <summary>
        /// Percent-encodes the UTF-8 bytes of a value as OAuth requires (RFC 3986): only letters,
        /// digits and "-_.~" stay, hex digits are upper case.
        /// </summary>
        internal static string UrlEncode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value == null ? "" : value))
            {
                if (UNRESERVED.IndexOf((char)b) >= 0)
                    sb.Append((char)b);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// METHOD&amp;encoded URL&amp;encoded parameters, the parameters encoded and sorted by name
        /// and value and joined with '&amp;'. The URL is given without its query; query parameters
        /// belong in parameters.
        /// </summary>
        internal static string SignatureBase(string method, string url, IDictionary<string, string> parameters)
        {
            List<KeyValuePair<string, string>> encoded = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> p in parameters)
                encoded.Add(new KeyValuePair<string, string>(UrlEncode(p.Key), UrlEncode(p.Value)));
            encoded.Sort(delegate(KeyValuePair<string, string> a, KeyValuePair<string, string> b)
            {
                int byName = String.CompareOrdinal(a.Key, b.Key);
                return byName != 0 ? byName : String.CompareOrdinal(a.Value, b.Value);
            });
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, string> p in encoded)
                pairs.Add(p.Key + "=" + p.Value);

            Uri uri = new Uri(url);
            string normalized = uri.Scheme.ToLowerInvariant() + "://" + uri.Host.ToLowerInvariant() +
                (uri.IsDefaultPort ? "" : ":" + uri.Port) + uri.AbsolutePath;
            return method.ToUpperInvariant() + "&" + UrlEncode(normalized) + "&" + UrlEncode(String.Join("&", pairs.ToArray()));
        }

        /// <summary>
        /// Base64 of HMAC-SHA1 over the base string, keyed with the encoded consumer secret and
        /// token secret joined by '&amp;'.
        /// </summary>
        internal static string Signature(string signatureBase, string consumerSecret, string tokenSecret)
        {
            HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(UrlEncode(consumerSecret) + "&" + UrlEncode(tokenSecret)));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
        }

        /// <summary>
        /// Sends a request signed with the consumer and the current token. oauth holds extra oauth_*
        /// values, form the body parameters. Returns the response body, or null on failure.
        /// </summary>
        private string oAuthWebRequest(string method, string url, Dictionary<string, string> oauth, Dictionary<string, string> form)
        {
            oauth.Add("oauth_consumer_key", ConsumerKey);
            oauth.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
            oauth.Add("oauth_signature_method", "HMAC-SHA1");
            oauth.Add("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
            if (!String.IsNullOrEmpty(Token))
                oauth.Add("oauth_token", Token);
            oauth.Add("oauth_version", "1.0");

            Dictionary<string, string> all = new Dictionary<string, string>(oauth);
            StringBuilder body = new StringBuilder();
            if (form != null)
            {
                foreach (KeyValuePair<string, string> p in form)
                {
                    all.Add(p.Key, p.Value);
                    body.Append(body.Length > 0 ? "&" : "").Append(UrlEncode(p.Key)).Append("=").Append(UrlEncode(p.Value));
                }
            }
            oauth.Add("oauth_signature", Signature(SignatureBase(method, url, all), ConsumerSecret, TokenSecret));

            StringBuilder header = new StringBuilder("OAuth ");
            foreach (KeyValuePair<string, string> p in oauth)
            {
                if (header.Length > 6) header.Append(", ");
                header.Append(UrlEncode(p.Key)).Append("=\"").Append(UrlEncode(p.Value)).Append("\"");
            }
            return webRequest(method, url, body.ToString(), header.ToString());
        }

        private string webRequest(string method, string url, string body, string authorization)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = REQUEST_TIMEOUT;
                if (authorization != null)
                    request.Headers.Add("Authorization", authorization);

                if (method == "POST")
                {
                    byte[] data = Encoding.UTF8.GetBytes(body == null ? "" : body);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = data.Length;
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>name=value&amp;... answers of the token requests; empty for null.</summary>
        private static Dictionary<string, string> parseAnswer(string answer)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (answer == null)
                return result;
            foreach (string pair in answer.Trim().Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    result[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return result;
        }
    }
}
