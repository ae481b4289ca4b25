using System;
using System.IO;
using System.Net;
using System.Text;
using LORROLIO.Util;

namespace LORROLIO.Facebook
{
    /// <summary>
    /// Signs in to Facebook through the mobile login form of the OAuth authorize page and posts to
    /// the user's wall through the Graph API. The access token lives as long as this object.
    /// </summary>
    class AuthFacebook
    {
        const string APP_ID = "YOUR_FB_APP_ID";
        const string APP_SECRET = "YOUR_FB_APP_SECRET";
        const string REDIRECT_URI = "http://www.facebook.com/connect/login_success.html";
        const string AUTHORIZE_URL = "http://graph.facebook.com/oauth/authorize";
        const string ACCESS_TOKEN_URL = "http://graph.facebook.com/oauth/access_token";
        const string FEED_URL = "http://graph.facebook.com/me/feed";
        const int REQUEST_TIMEOUT = 15000;

        private string m_key = "";

        public AuthFacebook()
        {
            ServicePointManager.CertificatePolicy = CertificatePolicy.getInstance();
        }

        /// <summary>
        /// The authorize page leads to the login form; the login answers with the page that sends
        /// the browser back to REDIRECT_URI with a code, which is exchanged for the access token.
        /// </summary>
        public bool authorize(string user, string password)
        {
            m_key = "";
            try
            {
                string page = request(AUTHORIZE_URL + "?client_id=" + APP_ID +
                    "&redirect_uri=" + URLUTF8Encoder.Encode(REDIRECT_URI) + "&scope=publish_stream&display=wap", null);

                string action = FacebookStringUtil.getValue1("action=\"", page);
                if (action == "")
                    return false;

                StringBuilder login = new StringBuilder("lsd=").Append(URLUTF8Encoder.Encode(FacebookStringUtil.getValue("lsd", page))).
                    Append("&next=").Append(FacebookStringUtil.normilizeUrl(FacebookStringUtil.getValue("next", page))).
                    Append("&email=").Append(URLUTF8Encoder.Encode(user)).
                    Append("&pass=").Append(URLUTF8Encoder.Encode(password));
                page = request(action, login.ToString());

                string code = FacebookStringUtil.getAccessCode("code=", page);
                if (code == "")
                    return false;

                string answer = request(ACCESS_TOKEN_URL + "?client_id=" + APP_ID +
                    "&redirect_uri=" + URLUTF8Encoder.Encode(REDIRECT_URI) +
                    "&client_secret=" + APP_SECRET + "&code=" + code, null);
                m_key = FacebookStringUtil.getAccessToken("access_token=", answer);
            }
            catch (Exception)
            {
                return false;
            }
            return m_key != "";
        }

        /// <summary>
        /// Posts message to the wall; true when Facebook answers with the new post's id.
        /// </summary>
        public bool sendMessage(string message)
        {
            try
            {
                string answer = request(FEED_URL, "access_token=" + URLUTF8Encoder.Encode(m_key) +
                    "&message=" + URLUTF8Encoder.Encode(message));
                return FacebookStringUtil.getValue1("\"id\":\"", answer) != "";
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string getFacebookKey()
        {
            return m_key;
        }

        /// <summary>
        /// GET when body is null, otherwise a form POST. Redirects are followed.
        /// </summary>
        private string request(string url, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = REQUEST_TIMEOUT;
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
