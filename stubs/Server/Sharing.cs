// Stand-in for the sign-in and sharing services: bit.ly (api.bit.ly), Twitter (api.twitter.com), VK (vkontakte.ru, login.vk.com, api.vk.com, api.vkontakte.ru) and Facebook (graph/www/m.facebook.com).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.Server
{
    /// <summary>
    /// Knows one user on every service, hands out tokens and sessions from the requests it gets,
    /// checks OAuth and VK signatures, and records every accepted post in Posts.
    /// </summary>
    public class SharingServices
    {
        public const string Login = "test@example.com";
        public const string Password = "secret";
        const string USER_ID = "1001";
        const string HTML = "text/html; charset=utf-8";
        const string TEXT = "text/plain; charset=utf-8";
        const string XML = "text/xml; charset=utf-8";
        const string JSON = "application/json; charset=utf-8";

        /// <summary>Every accepted post, "service: text".</summary>
        public List<string> Posts = new List<string>();
        /// <summary>When set, VK asks for a captcha before it lets the application post.</summary>
        public bool AskCaptcha;
        /// <summary>The key drawn on the last captcha image VK gave out.</summary>
        public string LastCaptchaKey;

        // The registered applications: the program's consumer key / app id and their secrets.
        readonly Dictionary<string, string> m_twitterApps = new Dictionary<string, string> { { "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET" } };
        readonly Dictionary<string, string> m_facebookApps = new Dictionary<string, string> { { "YOUR_FB_APP_ID", "YOUR_FB_APP_SECRET" } };

        readonly object m_lock = new object();
        readonly Random m_random = new Random();

        class OAuthToken
        {
            public string Secret, Consumer, Authenticity, Verifier, User;
        }
        readonly Dictionary<string, OAuthToken> m_requestTokens = new Dictionary<string, OAuthToken>();
        readonly Dictionary<string, OAuthToken> m_accessTokens = new Dictionary<string, OAuthToken>();

        class VkSession
        {
            public string App, FormS, CookieS, L, P, Sid, Secret, SloginS, RemixSid, SettingsHash, CaptchaSid, CaptchaKey;
            public bool Allowed;
        }
        readonly List<VkSession> m_vk = new List<VkSession>();

        class FbGrant
        {
            public string App, RedirectUri;
        }
        readonly List<string> m_fbLsd = new List<string>();
        readonly Dictionary<string, FbGrant> m_fbCodes = new Dictionary<string, FbGrant>();
        readonly List<string> m_fbTokens = new List<string>();
        int m_nextPost = 1;

        public SharingServices(string dataDir)
        {
        }

        /// <summary>Answers a request to one of the sharing hosts; null for any other host.</summary>
        public HttpResponseData Handle(HttpRequestData r)
        {
            lock (m_lock)
            {
                switch (r.Host)
                {
                    case "api.bit.ly": return BitLy(r);
                    case "api.twitter.com": return Twitter(r);
                    case "vkontakte.ru":
                    case "login.vk.com":
                    case "api.vk.com":
                    case "api.vkontakte.ru": return Vk(r);
                    case "graph.facebook.com":
                    case "www.facebook.com":
                    case "m.facebook.com": return Facebook(r);
                    default: return null;
                }
            }
        }

        #region bit.ly

        /// <summary>/v3/shorten: the short link is the first six base-62 digits of the long link's MD5.</summary>
        HttpResponseData BitLy(HttpRequestData r)
        {
            if (r.Path != "/v3/shorten")
                return HttpResponseData.Text("NOT_FOUND", TEXT, 404);
            string longUrl = Arg(r.Query, "longUrl");
            // Any non-empty login and apiKey are accepted in this stub. bit.ly itself rejects an
            // API key that does not belong to the given login.
            if (Arg(r.Query, "login") == "" || Arg(r.Query, "apiKey") == "")
                return HttpResponseData.Text("MISSING_ARG_LOGIN", TEXT, 500);
            if (!longUrl.StartsWith("http://") && !longUrl.StartsWith("https://"))
                return HttpResponseData.Text("INVALID_URI", TEXT, 500);
            if (Arg(r.Query, "format") != "txt")
                return HttpResponseData.Text("INVALID_FORMAT", TEXT, 500);

            const string DIGITS = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(longUrl));
            StringBuilder code = new StringBuilder();
            for (int i = 0; i < 6; i++)
                code.Append(DIGITS[hash[i] % DIGITS.Length]);
            return HttpResponseData.Text("http://bit.ly/" + code + "\n", TEXT, 200);
        }

        #endregion

        #region Twitter

        HttpResponseData Twitter(HttpRequestData r)
        {
            if (r.Path == "/oauth/authorize")
                return r.Method == "POST" ? TwitterLogin(r) : TwitterAuthorizePage(Arg(r.Query, "oauth_token"), "");

            Dictionary<string, string> oauth = OAuthHeader(r);
            string consumerSecret;
            if (!m_twitterApps.TryGetValue(Arg(oauth, "oauth_consumer_key"), out consumerSecret))
                return HttpResponseData.Text("Invalid consumer key", TEXT, 401);
            string token = Arg(oauth, "oauth_token");
            OAuthToken t = null;

            if (r.Path == "/oauth/request_token")
            {
                if (Arg(oauth, "oauth_callback") == "" || !SignatureValid(r, oauth, consumerSecret, ""))
                    return HttpResponseData.Text("Failed to validate oauth signature and token", TEXT, 401);
                t = new OAuthToken { Secret = Hex(20), Consumer = oauth["oauth_consumer_key"] };
                token = Hex(20);
                m_requestTokens[token] = t;
                return HttpResponseData.Text("oauth_token=" + token + "&oauth_token_secret=" + t.Secret + "&oauth_callback_confirmed=true", TEXT, 200);
            }
            if (r.Path == "/oauth/access_token")
            {
                if (!m_requestTokens.TryGetValue(token, out t) || t.Verifier == null || t.Verifier != Arg(oauth, "oauth_verifier") ||
                    !SignatureValid(r, oauth, consumerSecret, t.Secret))
                    return HttpResponseData.Text("Invalid / expired Token", TEXT, 401);
                m_requestTokens.Remove(token);
                OAuthToken access = new OAuthToken { Secret = Hex(20), Consumer = t.Consumer, User = t.User };
                token = USER_ID + "-" + Hex(16);
                m_accessTokens[token] = access;
                return HttpResponseData.Text("oauth_token=" + token + "&oauth_token_secret=" + access.Secret +
                    "&user_id=" + USER_ID + "&screen_name=" + access.User.Split('@')[0], TEXT, 200);
            }
            if (r.Path == "/1/statuses/update.xml" && r.Method == "POST")
            {
                if (!m_accessTokens.TryGetValue(token, out t) || !SignatureValid(r, oauth, consumerSecret, t.Secret))
                    return HttpResponseData.Text("<hash><error>Could not authenticate you.</error></hash>", XML, 401);
                string status = Arg(r.Form, "status");
                if (status.Length == 0 || status.Length > 140)
                    return HttpResponseData.Text("<hash><error>Status is over 140 characters.</error></hash>", XML, 403);
                Posts.Add("twitter: " + status);
                return HttpResponseData.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<status><id>" + (m_nextPost++) +
                    "</id><text>" + Html(status) + "</text><user><id>" + USER_ID + "</id><screen_name>" + Html(t.User.Split('@')[0]) +
                    "</screen_name></user></status>", XML, 200);
            }
            return HttpResponseData.Text("Not found", TEXT, 404);
        }

        /// <summary>The page that asks the user to sign in and allow the application.</summary>
        HttpResponseData TwitterAuthorizePage(string token, string error)
        {
            OAuthToken t;
            if (!m_requestTokens.TryGetValue(token, out t))
                return HttpResponseData.Text("<html><body><p>Invalid / expired Token</p></body></html>", HTML, 403);
            t.Authenticity = Hex(20);
            return HttpResponseData.Text("<html><body>" + error +
                "<form action=\"http://api.twitter.com/oauth/authorize\" method=\"post\">\n" +
                "<input name=\"authenticity_token\" type=\"hidden\" value=\"" + t.Authenticity + "\" />\n" +
                "<input id=\"oauth_token\" name=\"oauth_token\" type=\"hidden\" value=\"" + Html(token) + "\" />\n" +
                "<input id=\"username_or_email\" name=\"session[username_or_email]\" type=\"text\" />\n" +
                "<input id=\"password\" name=\"session[password]\" type=\"password\" />\n" +
                "<input type=\"submit\" value=\"Allow\" />\n</form></body></html>", HTML, 200);
        }

        /// <summary>Sign-in on the authorize page: right credentials give the PIN (the verifier).</summary>
        HttpResponseData TwitterLogin(HttpRequestData r)
        {
            string token = Arg(r.Form, "oauth_token");
            OAuthToken t;
            if (!m_requestTokens.TryGetValue(token, out t) || t.Authenticity == null || t.Authenticity != Arg(r.Form, "authenticity_token"))
                return HttpResponseData.Text("<html><body><p>Invalid authenticity token</p></body></html>", HTML, 403);
            if (Arg(r.Form, "session[username_or_email]") != Login || Arg(r.Form, "session[password]") != Password)
                return TwitterAuthorizePage(token, "<div class=\"error\">Invalid user name or password</div>\n");
            t.User = Login;
            t.Verifier = m_random.Next(1000000, 9999999).ToString();
            // This stub always shows the PIN page, whatever oauth_callback the request token was
            // made with, and never keeps that callback. Twitter shows a PIN only for an oob
            // callback; for a callback URL it redirects there with oauth_token and oauth_verifier.
            return HttpResponseData.Text("<html><body><p>You've successfully granted access. Enter this PIN in the application.</p>\n" +
                "<div id=\"oauth_pin\">\n  " + t.Verifier + "\n</div>\n</body></html>", HTML, 200);
        }

        /// <summary>The oauth_* values of the Authorization header, decoded.</summary>
        static Dictionary<string, string> OAuthHeader(HttpRequestData r)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string header;
            if (r.Headers.TryGetValue("Authorization", out header) && header.StartsWith("OAuth "))
                foreach (Match m in Regex.Matches(header, "(\\w+)=\"([^\"]*)\""))
                    result[m.Groups[1].Value] = Uri.UnescapeDataString(m.Groups[2].Value);
            return result;
        }

        /// <summary>
        /// Recomputes the HMAC-SHA1 signature over method, URL and every query, form and oauth_*
        /// parameter (RFC 3986 encoded, sorted) and compares it with oauth_signature.
        /// </summary>
        static bool SignatureValid(HttpRequestData r, Dictionary<string, string> oauth, string consumerSecret, string tokenSecret)
        {
            if (Arg(oauth, "oauth_signature_method") != "HMAC-SHA1")
                return false;
            SortedDictionary<string, string> all = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (Dictionary<string, string> d in new Dictionary<string, string>[] { r.Query, r.Form, oauth })
                foreach (KeyValuePair<string, string> p in d)
                    if (p.Key != "oauth_signature" && p.Key != "realm")
                        all[Enc(p.Key)] = Enc(p.Value);
            StringBuilder parameters = new StringBuilder();
            foreach (KeyValuePair<string, string> p in all)
                parameters.Append(parameters.Length > 0 ? "&" : "").Append(p.Key).Append('=').Append(p.Value);
            string baseString = r.Method + "&" + Enc("http://" + r.Host + r.Path) + "&" + Enc(parameters.ToString());
            HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Enc(consumerSecret) + "&" + Enc(tokenSecret)));
            string expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            // Only the signature is compared; oauth_timestamp and oauth_nonce are never looked at,
            // so a stale or replayed request still passes in this stub. Twitter rejects a
            // timestamp far from its own clock and a nonce it has already seen.
            return expected == Arg(oauth, "oauth_signature");
        }

        static string Enc(string s)
        {
            const string UNRESERVED = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.~";
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (UNRESERVED.IndexOf((char)b) >= 0) sb.Append((char)b);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        #endregion

        #region VK

        HttpResponseData Vk(HttpRequestData r)
        {
            Dictionary<string, string> cookies = Cookies(r);
            if (r.Host == "vkontakte.ru" && r.Path == "/login.php")
            {
                if (r.Method == "GET")
                    return VkLoginPage(Arg(r.Query, "app"), "");
                if (Arg(r.Query, "op") == "slogin")
                {
                    VkSession slogin = m_vk.Find(delegate(VkSession v) { return v.SloginS != null && v.SloginS == Arg(r.Form, "s"); });
                    if (slogin == null)
                        return VkLoginPage(Arg(r.Form, "app"), "Сессия не найдена");
                    slogin.RemixSid = Hex(20);
                    slogin.SloginS = null;
                    HttpResponseData moved = HttpResponseData.Text("", HTML, 302);
                    moved.Headers.Add(new KeyValuePair<string, string>("Location", "http://vkontakte.ru/id" + USER_ID));
                    moved.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", "remixsid=" + slogin.RemixSid + "; path=/; domain=.vkontakte.ru"));
                    return moved;
                }
                // The second step of the login: the form of login.vk.com comes back with its s.
                VkSession s = m_vk.Find(delegate(VkSession v) { return v.FormS != null && v.FormS == Arg(r.Form, "s"); });
                if (s == null)
                    return HttpResponseData.Text("{\"error\":\"invalid s\"}", HTML, 200);
                s.FormS = null;
                s.Sid = Hex(16);
                s.Secret = Hex(5);
                return HttpResponseData.Text("{\"mid\":" + USER_ID + ",\"secret\":\"" + s.Secret + "\",\"sid\":\"" + s.Sid +
                    "\",\"expire\":0,\"auth_hash\":\"" + Hex(8) + "\"}", HTML, 200);
            }
            if (r.Host == "login.vk.com" && r.Method == "POST")
            {
                string app = Arg(r.Form, "app");
                if (Arg(r.Form, "app_hash") != AppHash(app) || Arg(r.Form, "email") != Login || Arg(r.Form, "pass") != Password)
                {
                    HttpResponseData back = HttpResponseData.Text("", HTML, 302);
                    back.Headers.Add(new KeyValuePair<string, string>("Location", "http://vkontakte.ru/login.php?app=" + Uri.EscapeDataString(app) + "&m=1"));
                    return back;
                }
                VkSession s = new VkSession { App = app, FormS = Hex(10), CookieS = Hex(8), L = USER_ID, P = Hex(12) };
                m_vk.Add(s);
                HttpResponseData page = HttpResponseData.Text("<html><body><form method=\"post\" action=\"http://vkontakte.ru/login.php\">\n" +
                    Hidden("s", s.FormS) + Hidden("act", "auth_result") + Hidden("m", "4") + Hidden("permanent", Arg(r.Form, "permanent")) +
                    Hidden("expire", "0") + Hidden("app", app) + Hidden("app_hash", AppHash(app)) + "</form></body></html>", HTML, 200);
                foreach (string c in new string[] { "s=" + s.CookieS, "l=" + s.L, "p=" + s.P })
                    page.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", c + "; path=/; domain=.login.vk.com"));
                return page;
            }
            if (r.Host == "login.vk.com")
            {
                // Back from the application: the login cookies give the key for the session login.
                VkSession s = m_vk.Find(delegate(VkSession v) { return v.CookieS == Arg(cookies, "s") && v.L == Arg(cookies, "l") && v.P == Arg(cookies, "p"); });
                if (s == null)
                    return VkLoginPage("", "Сессия не найдена");
                s.SloginS = Hex(10);
                return HttpResponseData.Text("<html><body><form method=\"post\" action=\"http://vkontakte.ru/login.php?op=slogin\">\n" +
                    Hidden("s", s.SloginS) + "</form></body></html>", HTML, 200);
            }
            if (r.Host == "vkontakte.ru" && r.Path == "/apps.php")
                return VkAppSettings(r, cookies);
            if (r.Host == "api.vk.com" && r.Path == "/captcha.php")
            {
                VkSession s = m_vk.Find(delegate(VkSession v) { return v.CaptchaSid != null && v.CaptchaSid == Arg(r.Query, "sid"); });
                if (s == null)
                    return HttpResponseData.Text("", TEXT, 404);
                return new HttpResponseData { ContentType = "image/bmp", Body = DrawDigits(s.CaptchaKey) };
            }
            if (r.Host == "vkontakte.ru" && r.Path == "/api/login_success.html")
            {
                string session = Arg(r.Query, "session");
                bool known = m_vk.Exists(delegate(VkSession v) { return v.Sid != null && session.Contains("\"sid\":\"" + v.Sid + "\""); });
                return HttpResponseData.Text("<html><body>" + (known ? "login_success" : "login_failure") + "</body></html>", HTML, 200);
            }
            if (r.Host == "api.vkontakte.ru" && r.Path == "/api.php")
                return VkApi(r);
            return HttpResponseData.Text("Not found", TEXT, 404);
        }

        HttpResponseData VkLoginPage(string app, string error)
        {
            return HttpResponseData.Text("<html><body>" + error + "<form method=\"post\" action=\"https://login.vk.com/\">\n" +
                Hidden("act", "login") + Hidden("app", app) + Hidden("app_hash", AppHash(app)) + Hidden("al_test", m_random.Next(1, 100).ToString()) +
                Hidden("captcha_sid", "") + Hidden("captcha_key", "") +
                "<input type=\"text\" name=\"email\" value=\"\" />\n<input type=\"password\" name=\"pass\" value=\"\" />\n</form></body></html>", HTML, 200);
        }

        /// <summary>
        /// a_load_settings gives the hash of the settings form; a_save_settings with that hash lets
        /// the application post, after a captcha when AskCaptcha is set.
        /// </summary>
        HttpResponseData VkAppSettings(HttpRequestData r, Dictionary<string, string> cookies)
        {
            VkSession s = m_vk.Find(delegate(VkSession v) { return v.RemixSid != null && v.RemixSid == Arg(cookies, "remixsid") && v.L == Arg(cookies, "l") && v.P == Arg(cookies, "p"); });
            if (s == null || Arg(r.Form, "id") != s.App)
                return HttpResponseData.Text("Access denied", TEXT, 403);
            if (Arg(r.Query, "act") == "a_load_settings")
            {
                s.SettingsHash = Hex(9);
                return HttpResponseData.Text("<div>Разрешить приложению публиковать записи на стене</div>\n<script type=\"text/javascript\">var query = {}; query.hash = '" +
                    s.SettingsHash + "'; query.id = '" + s.App + "';</script>", HTML, 200);
            }
            if (Arg(r.Query, "act") != "a_save_settings" || s.SettingsHash == null || Arg(r.Form, "hash") != s.SettingsHash)
                return HttpResponseData.Text("Access denied", TEXT, 403);
            if (AskCaptcha && (s.CaptchaSid == null || Arg(r.Form, "captcha_sid") != s.CaptchaSid ||
                !String.Equals(Arg(r.Form, "captcha_key"), s.CaptchaKey, StringComparison.OrdinalIgnoreCase)))
            {
                s.CaptchaSid = m_random.Next(100000000, 999999999).ToString();
                s.CaptchaKey = LastCaptchaKey = m_random.Next(10000, 99999).ToString();
                return HttpResponseData.Text("{\"captcha_sid\":\"" + s.CaptchaSid + "\",\"captcha_img\":\"http://api.vk.com/captcha.php?s=1&sid=" + s.CaptchaSid + "\"}", HTML, 200);
            }
            s.CaptchaSid = null;
            s.Allowed = Arg(r.Form, "app_settings_8192") == "1";
            return HttpResponseData.Text("{\"ok\":1,\"settings\":" + (s.Allowed ? 8192 : 0) + "}", HTML, 200);
        }

        /// <summary>api.php: sig is md5(mid + the sorted name=value pairs without sid and sig + secret).</summary>
        HttpResponseData VkApi(HttpRequestData r)
        {
            VkSession s = m_vk.Find(delegate(VkSession v) { return v.Sid != null && v.Sid == Arg(r.Form, "sid"); });
            if (s == null)
                return VkError(3, "Unknown session");
            SortedDictionary<string, string> all = new SortedDictionary<string, string>(r.Form, StringComparer.Ordinal);
            all.Remove("sid");
            all.Remove("sig");
            StringBuilder sb = new StringBuilder(USER_ID);
            foreach (KeyValuePair<string, string> p in all)
                sb.Append(p.Key).Append('=').Append(p.Value);
            sb.Append(s.Secret);
            if (Md5(sb.ToString()) != Arg(r.Form, "sig"))
                return VkError(4, "Incorrect signature");
            // wall.post is the only method this stub knows; every other method gets error 3 here,
            // while the VK API serves many more.
            if (Arg(r.Form, "method") != "wall.post")
                return VkError(3, "Unknown method passed");
            if (!s.Allowed)
                return VkError(7, "Permission to perform this action is denied by user");
            Posts.Add("vk: " + Arg(r.Form, "message"));
            return HttpResponseData.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<response><post_id>" + (m_nextPost++) + "</post_id></response>", XML, 200);
        }

        static HttpResponseData VkError(int code, string message)
        {
            return HttpResponseData.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<error><error_code>" + code + "</error_code><error_msg>" +
                message + "</error_msg></error>", XML, 200);
        }

        static string AppHash(string app)
        {
            return Md5("app_hash:" + app).Substring(0, 16);
        }

        static string Hidden(string name, string value)
        {
            return "<input type=\"hidden\" name=\"" + name + "\" value=\"" + value + "\" />\n";
        }

        static Dictionary<string, string> Cookies(HttpRequestData r)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string header;
            if (r.Headers.TryGetValue("Cookie", out header))
                foreach (string pair in header.Split(';'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                        result[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
                }
            return result;
        }

        /// <summary>A 24-bit BMP with the digits drawn in a 3x5 dot font, six pixels a dot.</summary>
        static byte[] DrawDigits(string digits)
        {
            string[] font = { "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001",
                              "111100111001111", "111100111101111", "111001010010010", "111101111101111", "111101111001111" };
            const int DOT = 6, MARGIN = 6;
            int width = MARGIN + digits.Length * (3 * DOT + MARGIN), height = 5 * DOT + 2 * MARGIN;
            int stride = (width * 3 + 3) & ~3;
            byte[] bmp = new byte[54 + stride * height];
            Action<int, int> put = delegate(int at, int value) { BitConverter.GetBytes(value).CopyTo(bmp, at); };
            bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
            put(2, bmp.Length); put(10, 54); put(14, 40); put(18, width); put(22, height);
            bmp[26] = 1; bmp[28] = 24; put(34, stride * height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int cell = x - MARGIN, n = cell / (3 * DOT + MARGIN), col = (cell % (3 * DOT + MARGIN)) / DOT, row = (y - MARGIN) / DOT;
                    bool ink = cell >= 0 && n < digits.Length && col < 3 && y >= MARGIN && row < 5 && font[digits[n] - '0'][row * 3 + col] == '1';
                    int at = 54 + (height - 1 - y) * stride + x * 3;
                    bmp[at] = bmp[at + 1] = bmp[at + 2] = (byte)(ink ? 40 : 235);
                }
            return bmp;
        }

        #endregion

        #region Facebook

        HttpResponseData Facebook(HttpRequestData r)
        {
            if (r.Host == "graph.facebook.com" && r.Path == "/oauth/authorize")
            {
                // Any non-empty redirect_uri is accepted in this stub. Facebook rejects a
                // redirect_uri that does not match the site URL or domain set up for the
                // application.
                if (!m_facebookApps.ContainsKey(Arg(r.Query, "client_id")) || Arg(r.Query, "redirect_uri") == "")
                    return FbError("Invalid client_id or redirect_uri");
                StringBuilder self = new StringBuilder("http://graph.facebook.com/oauth/authorize");
                char separator = '?';
                foreach (KeyValuePair<string, string> p in r.Query)
                {
                    self.Append(separator).Append(Enc(p.Key)).Append('=').Append(Enc(p.Value));
                    separator = '&';
                }
                HttpResponseData moved = HttpResponseData.Text("", HTML, 302);
                moved.Headers.Add(new KeyValuePair<string, string>("Location", "http://m.facebook.com/login.php?app_id=" +
                    Enc(r.Query["client_id"]) + "&next=" + Enc(self.ToString())));
                return moved;
            }
            if (r.Host == "m.facebook.com" && r.Path == "/login.php")
            {
                if (r.Method == "GET")
                    return FbLoginPage(Arg(r.Query, "next"), "");
                string next = Arg(r.Form, "next");
                if (!m_fbLsd.Remove(Arg(r.Form, "lsd")))
                    return FbLoginPage(next, "<div id=\"login_error\">Please try again.</div>\n");
                if (Arg(r.Form, "email") != Login || Arg(r.Form, "pass") != Password)
                    return FbLoginPage(next, "<div id=\"login_error\">Incorrect email/password combination.</div>\n");
                // Signed in: the authorize request in next is answered with a code for its redirect_uri.
                int q = next.IndexOf('?');
                Dictionary<string, string> authorize = HttpRequestData.ParseUrlEncoded(q < 0 ? "" : next.Substring(q + 1));
                if (!next.StartsWith("http://graph.facebook.com/oauth/authorize?") || !m_facebookApps.ContainsKey(Arg(authorize, "client_id")))
                    return HttpResponseData.Text("<html><body>Logged in</body></html>", HTML, 200);
                string code = "2." + Hex(8) + "|" + USER_ID + "-" + Hex(4);
                m_fbCodes[code] = new FbGrant { App = authorize["client_id"], RedirectUri = Arg(authorize, "redirect_uri") };
                string target = (authorize["redirect_uri"] + "?code=" + Uri.EscapeDataString(code)).Replace("/", "\\/").Replace("%", "\\u0025");
                return HttpResponseData.Text("<html><head><script type=\"text/javascript\">window.location.replace(\"" + target +
                    "\");</script></head><body></body></html>", HTML, 200);
            }
            if (r.Host == "graph.facebook.com" && r.Path == "/oauth/access_token")
            {
                string secret;
                FbGrant grant;
                string code = Arg(r.Query, "code");
                if (!m_facebookApps.TryGetValue(Arg(r.Query, "client_id"), out secret) || secret != Arg(r.Query, "client_secret") ||
                    !m_fbCodes.TryGetValue(code, out grant) || grant.App != r.Query["client_id"] || grant.RedirectUri != Arg(r.Query, "redirect_uri"))
                    return FbError("Error validating verification code.");
                // Codes are kept here until they are used, with no time limit. Facebook's
                // authorization codes expire a short time after they are issued.
                m_fbCodes.Remove(code);
                string token = Hex(24);
                m_fbTokens.Add(token);
                // The reply announces expires=5183, but tokens in m_fbTokens are never removed or
                // timed out in this stub. Facebook's tokens stop working once that lifetime has
                // run out.
                return HttpResponseData.Text("access_token=" + token + "&expires=5183", TEXT, 200);
            }
            if (r.Host == "graph.facebook.com" && r.Path == "/me/feed" && r.Method == "POST")
            {
                string message = Arg(r.Form, "message");
                // Any token issued here may post, whatever scope was asked for at authorize.
                // Facebook also requires the user to have granted the application a publishing
                // permission before a post to /me/feed succeeds.
                if (!m_fbTokens.Contains(Arg(r.Form, "access_token")))
                    return FbError("Invalid OAuth access token.");
                if (message.Length == 0 || message.Length > 420)
                    return FbError("(#100) The message must be 1 to 420 characters long");
                Posts.Add("facebook: " + message);
                return HttpResponseData.Text("{\"id\":\"" + USER_ID + "_" + (m_nextPost++) + "\"}", JSON, 200);
            }
            if (r.Host == "www.facebook.com" && r.Path == "/connect/login_success.html")
                return HttpResponseData.Text("<html><body>Success</body></html>", HTML, 200);
            return HttpResponseData.Text("Not found", TEXT, 404);
        }

        HttpResponseData FbLoginPage(string next, string error)
        {
            string lsd = Hex(4);
            m_fbLsd.Add(lsd);
            return HttpResponseData.Text("<html><body>" + error + "<form method=\"post\" action=\"http://m.facebook.com/login.php\">\n" +
                "<input type=\"hidden\" name=\"lsd\" value=\"" + lsd + "\" autocomplete=\"off\" />\n" +
                "<input type=\"hidden\" name=\"next\" value=\"" + Html(next) + "\" />\n" +
                "<input type=\"text\" name=\"email\" value=\"\" />\n<input type=\"password\" name=\"pass\" />\n" +
                "<input type=\"submit\" name=\"login\" value=\"Log In\" />\n</form></body></html>", HTML, 200);
        }

        static HttpResponseData FbError(string message)
        {
            return HttpResponseData.Text("{\"error\":{\"type\":\"OAuthException\",\"message\":\"" + message + "\"}}", JSON, 400);
        }

        #endregion

        static string Arg(Dictionary<string, string> d, string name)
        {
            string value;
            return d.TryGetValue(name, out value) ? value : "";
        }

        string Hex(int bytes)
        {
            byte[] b = new byte[bytes];
            m_random.NextBytes(b);
            return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
        }

        static string Md5(string s)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();
        }

        static string Html(string s)
        {
            return System.Net.WebUtility.HtmlEncode(s);
        }
    }
}
