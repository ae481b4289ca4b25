/*
 * Publishes an entry's text to a vkontakte wall, using the credentials the user types. The
 * constructor cuts the content to 255 characters and loads a saved mid, sid and secret. Login runs
 * RealLogin on an AsyncAction, which scrapes form values across a chain of requests and saves the
 * session. RequestSettings then grants the app its setting and CheckSession raises OnLogin. A
 * captcha_sid in a response fetches an image and raises OnCaptcha, and SendCaptcha resubmits with
 * the answer. Send calls the wall.post API method with an MD5 signature.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LORROLIO.Models;
using LORROLIO.Storage;
using LORROLIO.Services;
using LORROLIO.Communications;
using LORROLIO.Exceptions;

namespace LORROLIO.Share
{
    class VkShare : IShare
    {
        private const string APP_ID = "<VK_APP_ID>";
        private const string SETTINGS_MID = "vk_mid";
        private const string SETTINGS_SID = "vk_sid";
        private const string SETTINGS_SECRET = "vk_secret";
        public event MessageSentHandler MessageSent;
        public event CaptchaHandler OnCaptcha;
        public event LoginComplete OnLogin;
        public event ErrorHandler OnLoginError;
        public event ErrorHandler OnSendError;
        public event ShortReferenceHandler OnShortReference;

        /// <summary>
        /// Scraped from the first login page in RealLogin and posted back in the login form.
        /// </summary>
        private string APP_HASH = "";
        private string m_al_test = "";

        /// <summary>
        /// NeedCapture sets these when a response asks for a captcha, GetCaptcha hands the image
        /// out, and SendCaptcha disposes it.
        /// </summary>
        private Bitmap captcha_img = null;
        private string captcha_sid = null;

        public Bitmap GetCaptcha()
        {
            return captcha_img;
        }

        public void SendCaptcha(string key)
        {
            // Cleared before sending, so that a captcha asked again keeps its new values.
            string sid = captcha_sid;
            captcha_sid = "";
            captcha_img.Dispose();
            captcha_img = null;

            // A non-empty sid makes RequestSettings skip loading the settings and reuse
            // m_settings_hash from the first pass, so this only works after a settings load has
            // run.
            RequestSettings(sid, key);
        }

        private string m_user = "";
        private string m_password = "";

        /// <summary>
        /// m_mid, m_sid and m_secret form the saved session, and all three must be non-empty for
        /// isAuthorization and SendAsync. m_s, m_l, m_p and m_remixsid are cookie values carried
        /// from one login step to the next.
        /// </summary>
        private string m_mid = "";
        private string m_sid = "";
        private string m_secret = "";
        private string m_expire = "";
        private string m_hash = "";
        private string m_s = "";
        private string m_l = "";
        private string m_p = "";
        private string m_remixsid = ""; 

        /// <summary>
        /// m_msg never exceeds GetMaxSymbols characters. m_url_short stays empty until
        /// GetShortReferer succeeds, so until then every GetMessage call starts the shortening
        /// again.
        /// </summary>
        private string m_msg = "";
        private string m_url = "";
        private string m_url_short = "";

        private AsyncAction GetShortRefererAction = null;
        private AsyncAction LoginAction = null;
        private AsyncAction SendAction = null;
        
        /// <summary>
        /// Hash scraped from the settings page and needed again when a captcha answer resubmits the
        /// save.
        /// </summary>
        private string m_settings_hash = null;

        public VkShare(Entry entry)
        {
            m_url = entry.m_link_Alt;

            LoginAction = new AsyncAction(RealLogin);
            SendAction = new AsyncAction(SendAsync);
            GetShortRefererAction = new AsyncAction(GetShortReferer);

            // Content of 300 characters, for example, keeps only its first 255.
            if (entry.m_content.Length > GetMaxSymbols())
                m_msg = entry.m_content.Substring(0, GetMaxSymbols());
            else
                m_msg = entry.m_content;

            // A session saved by an earlier login is restored here, so isAuthorization can be true
            // without logging in again.
            LoadSession();
        }

        public Bitmap GetImage()
        {
            return null;
        }

        public string GetTitle()
        {
            return "Вконтакте";
        }

        public string GetUserName()
        {
            return m_user;
        }

        public string GetPassword()
        {
            return m_password;
        }

        public void SetUserName(string name)
        {
            m_user = name;
        }

        public void SetPassword(string passwd)
        {
            m_password = passwd;
        }

        public string GetMessage()
        {
            // Returns the current text at once. The message with the shortened link is built later
            // on the action and announced through OnShortReference.
            if (!String.IsNullOrEmpty(m_url) && String.IsNullOrEmpty(m_url_short))
            {
                GetShortRefererAction.state.Add(m_url);
                GetShortRefererAction.start();
            }

            return m_msg;
        }

        public void SetMessage(string msg)
        {
            if (msg.Length > GetMaxSymbols())
                m_msg = msg.Substring(0, GetMaxSymbols());
            else
                m_msg = msg;
        }

        public int GetMaxSymbols()
        {
            return 255;
        }

        // логин через сет cookies
        private void RealLogin(AsyncAction async)
        {
            // сброс сессии
            m_sid = "";
            m_secret = "";
            m_mid = "";
            // The cleared session is stored at once, so a login that fails part way leaves no old
            // session in the store.
            SaveSession();

            // This request only fetches the login page so its form fields app_hash and al_test can
            // be scraped.
            WebResponse response = Request("http://vkontakte.ru/login.php?app=" + APP_ID + "&layout=popup&type=browser&settings=8192", null, null, "GET");
            if (response == null)
            {
                RaiseOnLoginError();
                return;
            }

            String page = ReadStream(response.GetResponseStream());
            response.Close();

            APP_HASH = ReadFormValue(page, "app_hash");
            m_al_test = ReadFormValue(page, "al_test");

            // Only the email and password are percent-escaped, and the scraped values are sent as
            // they are.
            StringBuilder request = new StringBuilder("act=login&").Append("app=" + APP_ID).Append("&").
                                              Append("app_hash=" + APP_HASH).Append("&").
                                              Append("vk=").Append("&").
                                              Append("al_test=").Append(m_al_test).Append("&").
                                              Append("captcha_key=").Append("&").
                                              Append("captcha_sid=").Append("&").
                                              Append("email=" + Uri.EscapeDataString(GetUserName())).Append("&").
                                              Append("pass=" + Uri.EscapeDataString(GetPassword())).Append("&").
                                              Append("permanent=1");

            StringBuilder cookies = new StringBuilder("remixmid=;").
                                              Append("remixsid=;").
                                              Append("remixgid=;").
                                              Append("remixemail=;").
                                              Append("remixpass=;");

            response = Request("https://login.vk.com/", request.ToString(), cookies.ToString(), "POST");

            // Only a 200 answer counts. Request does not follow redirects, so a redirect status
            // ends up in the failure branch.
            if (response != null && ((HttpWebResponse)response).StatusCode == HttpStatusCode.OK)
            {
                WebHeaderCollection header = response.Headers;
                String setCookies = header["Set-Cookie"];

                // An empty builder makes Request send no Cookie header on the next post.
                cookies = new StringBuilder();
                // The s, l and p cookies are kept for the cookie headers of the later steps.
                m_s = ReadCookie(setCookies, "s");
                m_l = ReadCookie(setCookies, "l");
                m_p = ReadCookie(setCookies, "p");

                page = ReadStream(response.GetResponseStream());
                response.Close();

                String s = ReadFormValue(page, "s");

                // The fields of the form in the answer page are posted back unchanged to the login
                // page.
                request = new StringBuilder().
                                Append("s=").Append(s).
                                Append("&").Append("act=").Append(ReadFormValue(page, "act")).
                                Append("&").Append("m=").Append(ReadFormValue(page, "m")).
                                Append("&").Append("permanent=").Append(ReadFormValue(page, "permanent")).
                                Append("&").Append("expire=").Append(ReadFormValue(page, "expire")).
                                Append("&").Append("app=").Append(ReadFormValue(page, "app")).
                                Append("&").Append("app_hash=").Append(ReadFormValue(page, "app_hash"));

                response = Request("http://vkontakte.ru/login.php", request.ToString(), cookies.ToString(), "POST");
                if (response == null)
                {
                    RaiseOnLoginError();
                    return;
                }

                page = ReadStream(response.GetResponseStream());
                response.Close();

                // Missing keys give empty strings, and the check below turns an empty sid, secret
                // or mid into an exception.
                m_mid = ReadJSON(page, "mid");
                m_sid = ReadJSON(page, "sid");
                m_secret = ReadJSON(page, "secret");
                m_expire = ReadJSON(page, "expire");
                m_hash = ReadJSON(page, "auth_hash");

                if (String.IsNullOrEmpty(m_sid) || String.IsNullOrEmpty(m_secret) || String.IsNullOrEmpty(m_mid))
                    throw new Exception("Не верный логин или пароль.");

                SaveSession();

                cookies = new StringBuilder().Append("s=").Append(m_s).Append(";").
                                              Append("l=").Append(m_l).Append(";").
                                              Append("p=").Append(m_p).Append(";").
                                              Append("remixsid=").Append(m_remixsid).Append(";");

                response = Request("http://login.vk.com/?vk=", null, cookies.ToString(), "GET");
                if (response == null)
                {
                    RaiseOnLoginError();
                    return;
                }

                page = ReadStream(response.GetResponseStream());
                response.Close();

                s = ReadFormValue(page, "s");
              
                // Only the Set-Cookie header of this answer is used, for remixsid, which the
                // settings requests send as a cookie; the body is never read.
                response = Request("http://vkontakte.ru/login.php?op=slogin", "s=" + s, null, "POST");
                if (response == null)
                {
                    RaiseOnLoginError();
                    return;
                }

                header = response.Headers;
                response.Close();

                setCookies = header["Set-Cookie"];

                m_remixsid = ReadCookie(setCookies, "remixsid");

                // The login goes straight on into the settings grant on the same action.
                RequestSettings();
            }
            else
            {
                RaiseOnLoginError();
                throw new Exception("Не верный логин или пароль.");
            }
        }

        private string ReadFormValue(string html, string name)
        {
            // Finds an element whose name or id attribute equals name, followed by whitespace and
            // a value attribute, and returns that value. Either quote style matches, so name="s"
            // value="abc" gives abc. Attributes in another order do not match, and no match
            // returns an empty string.
            Regex r = new Regex("(name=(\"|')(?<name>" + name + ")(\"|')|id=(\"|')(?<name>" + name + ")(\"|'))\\s+value=(\"|')(?<value>.*?)(\"|')", RegexOptions.ExplicitCapture);
            Match m = r.Match(html);
            return m.Groups["value"].Value;
        }

        private string ReadCookie(string header, string cookieName)
        {
            // Takes the text after cookieName= up to the next semicolon, so remixsid=x1; path=/
            // gives x1. The start-or-non-word boundary keeps a short name such as s from matching
            // the end of a longer name. A null header is treated as empty.
            Regex r = new Regex("(\\A|[^\\w])" + cookieName + "=(?<value>.*?);", RegexOptions.ExplicitCapture);
            Match m = r.Match(header ?? "");
            return m.Groups["value"].Value;
        }

        private string ReadJSON(string json, string keyName)
        {
            // Returns the text after "keyName": lazily up to the first comma or closing brace,
            // with optional quotes dropped. For {"mid":123,"sid":"ab"}, mid gives 123 and sid
            // gives ab, and a missing key gives an empty string.
            Regex r = new Regex("\"" + keyName + "\":(\"|)(?<value>.*?)(\"|)(,|})", RegexOptions.ExplicitCapture);
            Match m = r.Match(json);
            return m.Groups["value"].Value;
        }

        private void SaveSession()
        {
            // LoadSession reads back the same three keys, each stored with an empty first
            // argument.
            SQLSettingsDataAccess settings = SQLSettingsDataAccess.getInstance();

            settings.setObject("", SETTINGS_MID, m_mid);
            settings.setObject("", SETTINGS_SID, m_sid);
            settings.setObject("", SETTINGS_SECRET, m_secret);
        }

        private void LoadSession()
        {
            SQLSettingsDataAccess settings = SQLSettingsDataAccess.getInstance();

            m_mid = (string)settings.getObject("", SETTINGS_MID);
            m_sid = (string)settings.getObject("", SETTINGS_SID);
            m_secret = (string)settings.getObject("", SETTINGS_SECRET);
        }

        /// <summary>
        /// Sends the session as JSON in the query of the login success page, with mid and expire
        /// unquoted. The answer is closed unread, and OnLogin is raised whatever it held.
        /// </summary>
        private void CheckSession()
        {
            StringBuilder sb = new StringBuilder("http://vkontakte.ru/api/login_success.html?session={").
                                                        Append("\"mid\":").Append(m_mid).Append(",").
                                                        Append("\"secret\":").Append("\"").Append(m_secret).Append("\"").Append(",").
                                                        Append("\"sid\":").Append("\"").Append(m_sid).Append("\"").Append(",").
                                                        Append("\"expire\":").Append(m_expire).Append("}");

            // An empty body means Request writes no request body.
            WebResponse response = Request(sb.ToString(), "", null, "GET");
            if (response != null)
                response.Close();

            if (OnLogin != null)
                OnLogin();
        }

        private void RequestSettings()
        {
            RequestSettings("", "");
        }

        /// <summary>
        /// Grants the app its setting in two steps. Without a captcha sid it first loads the app
        /// settings page to read query.hash into m_settings_hash, then posts a save carrying that
        /// hash. With a captcha sid the load is skipped and the save also carries the sid and the
        /// key. A captcha in either answer raises OnCaptcha, and a successful save goes on to
        /// CheckSession.
        /// </summary>
        public void RequestSettings(string captchaSid, string captchaKey)
        {
            // настройки приложения
            StringBuilder cookies = new StringBuilder().Append("l=").Append(m_l).Append(";").
                                                        Append("p=").Append(m_p).Append(";").
                                                        Append("remixsid=").Append(m_remixsid).Append(";");

            if (String.IsNullOrEmpty(captchaSid))
            {
                string page = null;
                    WebResponse response = Request("http://vkontakte.ru/apps.php?act=a_load_settings", "id=" + APP_ID + "&mask=0&main=1", cookies.ToString(), "POST");
                try
                {
                    if (response != null && ((HttpWebResponse)response).StatusCode == HttpStatusCode.OK)
                    {
                        page = ReadStream(response.GetResponseStream());
                        response.Close();
                    }
                    else
                    {
                        RaiseOnLoginError();
                        throw new Exception("Приложение не смогло получить права на публикацию сообщения на вашей стене.");
                    }

                    // Even after a captcha is raised here, the hash is still read below and the
                    // save is still posted.
                    if (NeedCapture(page))
                        RaiseCaptcha();
                }
                finally
                {
                    if (response != null)
                        ((IDisposable)response).Dispose();
                }

                // Reads the hash from a script assignment of the form query.hash = '...', and no
                // match leaves it empty.
                Regex r = new Regex("query.hash\\s=\\s'(?<hash>.*?)'");
                Match m = r.Match(page);
                m_settings_hash = m.Groups["hash"].Value;
            }

            // сохраняем настройки - согласие предоставить доступ приложению
            String request = "";

            if (!String.IsNullOrEmpty(captchaSid))
                request = "addMember=1&app_settings_8192=1&hash=" + m_settings_hash + "&id=" + APP_ID + 
                          "&captcha_sid=" + captchaSid + "&captcha_key=" + captchaKey;
            else
                request = "addMember=1&app_settings_8192=1&hash=" + m_settings_hash + "&id=" + APP_ID;

            String page2 = null;
                WebResponse response1 = Request("http://vkontakte.ru/apps.php?act=a_save_settings", request, cookies.ToString(), "POST");
            try
            {
                if (response1 != null && ((HttpWebResponse)response1).StatusCode == HttpStatusCode.OK)
                {
                    page2 = ReadStream(response1.GetResponseStream());
                    response1.Close();

                    if (NeedCapture(page2))
                        RaiseCaptcha();
                    else
                    {
                        CheckSession();
                    }
                }
                else
                {
                    RaiseOnLoginError();
                    throw new Exception("Не удалось сохранить настройки.");
                }
            }
            finally
            {
                if (response1 != null)
                    ((IDisposable)response1).Dispose();
            }
        }

        /// <summary>
        /// Any captcha_sid in the content marks a captcha. The image is then downloaded with the
        /// remixsid cookie, and the previous image is disposed and replaced. captcha_sid is
        /// overwritten on every call and becomes empty when the content has none.
        /// </summary>
        private bool NeedCapture(string content)
        {
            captcha_sid = ReadJSON(content, "captcha_sid");

            if (!String.IsNullOrEmpty(captcha_sid))
            {
                string captcha_imgsrc = "http://api.vk.com/captcha.php?s=1&sid=" + captcha_sid;

                using (WebResponse response = Request(captcha_imgsrc, null, "remixsid=" + m_remixsid + ";", "GET"))
                {
                    if (response == null)
                    {
                        RaiseOnLoginError();
                        throw new Exception("Приложение не смогло получить права на публикацию сообщения на вашей стене.");
                    }
                    if (captcha_img != null)
                        captcha_img.Dispose();
                    captcha_img = new Bitmap(response.GetResponseStream());
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decodes the whole stream as UTF-8 in 512-byte chunks. One Decoder is kept across chunks,
        /// so a multi-byte character split at a chunk edge is joined on the next read. chars is
        /// sized with GetMaxCharCount so any one chunk always fits.
        /// </summary>
        private string ReadStream(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            byte[] data = new byte[512];
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(data.Length)];
            Decoder decoder = Encoding.UTF8.GetDecoder();
            int read = 1;

            while (read > 0)
            {
                read = stream.Read(data, 0, 512);

                if (read > 0)
                {
                    sb.Append(chars, 0, decoder.GetChars(data, 0, read, chars, 0));
                }
            }

            return sb.ToString();
        }

        public void Login()
        {
            LoginAction.start();
        }

        private void SendAsync(AsyncAction async)
        {
            // Sending needs a complete session, from an earlier login or one restored from the
            // store.
            if (String.IsNullOrEmpty(m_mid) || 
                String.IsNullOrEmpty(m_sid) || 
                String.IsNullOrEmpty(m_secret))
            {
                RaiseOnSendError();
                throw new Exception("Не верный логин или пароль.");
            }

            // The signature input is mid, then api_id, format, message, method and v in
            // alphabetical order as name=value with no separators, then the secret. The message is
            // unescaped here but escaped in the body, so mid 1 and secret s give
            // 1api_id=…format=XMLmessage=…method=wall.postv=3.0s.
            StringBuilder query = new StringBuilder(m_mid).
                                        Append("api_id=" + APP_ID).
                                        Append("format=" + "XML").
                                        Append("message=" + m_msg).
                                        Append("method=" + "wall.post").
                                        Append("v=3.0").
                                        Append(m_secret);

            // Lowercase hex MD5 of the UTF-8 bytes, always 32 characters.
            string sig = GetSig(query.ToString());

            StringBuilder request = new StringBuilder().
                                        Append("api_id=").Append(APP_ID).Append("&").
                                        Append("format=" + "XML").Append("&").
                                        Append("message=" + Uri.EscapeDataString(m_msg)).Append("&").
                                        Append("method=" + "wall.post").Append("&").
                                        Append("sid=").Append(m_sid).Append("&").
                                        Append("sig=").Append(sig).Append("&").
                                        Append("v=3.0");

            WebResponse response = Request("http://api.vkontakte.ru/api.php", request.ToString(), null, "POST");
            if (response == null)
            {
                RaiseOnSendError();
                return;
            }
            String result = ReadStream(response.GetResponseStream());
            response.Close();

            // The API answers a refused post (e.g. an expired session) with an error element.
            if (result.IndexOf("<error>") != -1)
                RaiseOnSendError();
            else if (MessageSent != null)
                MessageSent(this);
        }

        public void Send()
        {
            SendAction.start();
        }

        private string GetSig(string query)
        {
            MD5 md5 = MD5.Create();

            byte[] hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(query));

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sends one HTTP request with a 10-second timeout and returns its response. When
        /// GetResponse throws, which includes error statuses, the exception goes to
        /// ExceptionHandler and null is returned. Redirects are not followed, so callers see the
        /// redirect answer itself with its Set-Cookie header. Cookies go out as one raw Cookie
        /// header.
        /// </summary>
        private WebResponse Request(string url, string requestBody, string cookies, string methode)
        {
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.AllowAutoRedirect = false;
            request.Timeout = 10000;
            request.Method = methode;

            if (methode == "POST")
                request.ContentType = "application/x-www-form-urlencoded";
            else
                request.ContentType = "text/html";

            if (!String.IsNullOrEmpty(cookies))
            {
                request.Headers.Add("Cookie", cookies);
            }

            if (!String.IsNullOrEmpty(requestBody))
            {
                Encoding enc = Encoding.UTF8;
                // Uses the byte count rather than the string length, so Cyrillic text is sized
                // right; a two-letter Cyrillic word is 4 bytes.
                request.ContentLength = enc.GetByteCount(requestBody);

                Stream requestStream = null;
                try
                {
                    requestStream = request.GetRequestStream();
                    requestStream.Write(enc.GetBytes(requestBody), 0, (int)request.ContentLength);
                }
                finally
                {
                    if (requestStream != null)
                        requestStream.Close();
                }
            }

            WebResponse response = null;
            try
            {
                response = request.GetResponse();
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(this, e);
            }

            return response;
        }

        public bool isAuthorization()
        {
            if (String.IsNullOrEmpty(m_mid) || String.IsNullOrEmpty(m_sid) ||
                String.IsNullOrEmpty(m_secret))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Shortens the link and adds it to the message. If message, space and link together stay
        /// under 255, the link is appended after a space. Otherwise the message is cut so that it
        /// plus "... " plus the link fills 255: a 20-character link and a 250-character message
        /// give index 255-20-4=231, so 231+4+20=255.
        /// </summary>
        private void GetShortReferer(AsyncAction async)
        {
            // Only the first entry of the action's state is used, and m_url is overwritten with
            // it.
            m_url = (string)async.state[0];
            if (String.IsNullOrEmpty(m_url))
                return;
            
            m_url_short = BitLyCommunication.getInstance().getShortReference(m_url);
            if (String.IsNullOrEmpty(m_url_short))
                return;
            
            StringBuilder msg = new StringBuilder(m_msg);
            int max = GetMaxSymbols();

            if ((m_msg.Length + m_url_short.Length + 1) < max)
            {
                msg.Append(" ");
                msg.Append(m_url_short);
            }
            else
            {
                int index = max - m_url_short.Length - 4;
                int len = m_msg.Length - index;
                msg.Remove(index, len);
                msg.Append("... ");
                msg.Append(m_url_short);
            }
            
            // SetMessage enforces the 255 limit again, and OnShortReference then tells listeners
            // to fetch the new text.
            SetMessage(msg.ToString());

            RaiseShortReference();
        }

        /// <summary>
        /// These helpers raise their event only when it has subscribers, on whatever thread calls
        /// them.
        /// </summary>
        private void RaiseCaptcha()
        {
            if (OnCaptcha != null)
                OnCaptcha();
        }

        private void RaiseOnLoginError()
        {
            if (OnLoginError != null)
                OnLoginError();
        }

        private void RaiseOnSendError()
        {
            if (OnSendError != null)
                OnSendError();
        }

        private void RaiseShortReference()
        {
            if (OnShortReference != null)
                OnShortReference();
        }
    }
}
