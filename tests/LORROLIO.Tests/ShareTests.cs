/*
 * Drives each sharer through its public steps (GetMessage, Login, SendCaptcha, Send) and checks
 * both the order of the events the share raises and what the server's SharingServices records as
 * posted. These calls return before their outcome, which arrives later as an event, so the Events
 * helper queues events and lets a test wait for them one at a time. Every test runs against the
 * fixture's StubServer, and the "Server" collection keeps xUnit from running these tests in
 * parallel with other tests in that collection. The last three tests call the OAuth signing and
 * the page parsers directly, using plain HTTP fetches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using LORROLIO.Facebook;
using LORROLIO.Models;
using LORROLIO.Share;
using LORROLIO.Utils;
using Stubs.Server;
using Twitter;

namespace LORROLIO.Tests
{
    /// <summary>
    /// The sharers driven as ShareSend and ShareLogin drive them (GetMessage, Login, SendCaptcha,
    /// Send, then waiting for the share's events), against the sharing stand-ins.
    /// </summary>
    [Collection("Server")]
    public class ShareTests
    {
        /// <summary>
        /// The entry's alternate link: the email body must contain it after its prefix line, and
        /// the other sharers replace it with a short link.
        /// </summary>
        const string LINK = "http://news.example/2024/article-1";
        readonly SharingServices m_sharing;
        readonly StubServer m_server;

        public ShareTests(ServerFixture fixture)
        {
            m_server = fixture.Server;
            m_sharing = fixture.Server.Sharing;
            // xUnit builds a new instance for every test, so this turns captcha off again before
            // each test, including after the VK test turns it on.
            m_sharing.AskCaptcha = false;
        }

        /// <summary>
        /// Sets only the title, the content and the alternate link; every other Entry field keeps
        /// its default.
        /// </summary>
        static Entry NewEntry(string title, string content)
        {
            Entry entry = new Entry();
            entry.m_title = title;
            entry.m_content = content;
            entry.m_link_Alt = LINK;
            return entry;
        }

        [Fact]
        public void EmailComposesTitleContentLinkAndTheProgramsLine()
        {
            // Binds the private static sendViaPhone of EntityForm to ShareDelegate through
            // reflection. If the name or binding flags stop matching, GetMethod returns null and
            // CreateDelegate throws before anything is shared.
            LORROLIO.Services.ShareDelegate sendViaPhone = (LORROLIO.Services.ShareDelegate)Delegate.CreateDelegate(typeof(LORROLIO.Services.ShareDelegate),
                typeof(LORROLIO.Forms.EntityForm).GetMethod("sendViaPhone", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic));
            TextWriter stdout = Console.Out;
            StringWriter composed = new StringWriter();
            // The mail is composed onto the console, so stdout is redirected into a StringWriter.
            // The finally restores it, because Console.SetOut is process-wide and a failing Share
            // would otherwise leave later output going to this writer.
            Console.SetOut(composed);
            try { Sharer.Create(sendViaPhone, "Электронная почта", NewEntry("Заголовок", "Текст статьи")).Share(); }
            finally { Console.SetOut(stdout); }

            string mail = composed.ToString();
            Assert.StartsWith("Subject: Заголовок", mail);
            Assert.Contains("Текст статьи", mail);
            Assert.Contains("Ссылка на оригинальную статью " + LINK, mail);
            Assert.Contains("Это соообщение создано", mail);
            // Closes every form whose title starts with the Subject line so the share's window
            // does not outlive the test. The list is copied first because closing a form changes
            // OpenForms while it is being enumerated.
            foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                if (f.Text.StartsWith("Subject: ")) f.Close();
        }

        /// <summary>Records the events of a share in order; Next waits for the next one.</summary>
        class Events
        {
            /// <summary>
            /// Every event name in arrival order; m_taken counts how many of them Next has already
            /// returned.
            /// </summary>
            readonly List<string> m_names = new List<string>();
            int m_taken;

            public Events(IShare share)
            {
                share.OnLogin += delegate { Add("login"); };
                share.OnLoginError += delegate { Add("loginError"); };
                share.OnCaptcha += delegate { Add("captcha"); };
                share.MessageSent += delegate { Add("sent"); };
                share.OnSendError += delegate { Add("sendError"); };
                share.OnShortReference += delegate { Add("shortReference"); };
            }

            void Add(string name)
            {
                // Events can be raised on other threads. PulseAll must be called while holding the
                // same lock Next waits on, or it throws.
                lock (m_names)
                {
                    m_names.Add(name);
                    Monitor.PulseAll(m_names);
                }
            }

            public string Next()
            {
                lock (m_names)
                {
                    // Wait releases the lock while blocked and retakes it before returning, so the
                    // loop rechecks the count. After 20 s with no new event it returns "timeout",
                    // and the Assert.Equal then fails on that name instead of hanging. Example:
                    // after "login" and then "sent" arrive, the first Next returns "login" and
                    // m_taken becomes 1.
                    while (m_taken == m_names.Count)
                        if (!Monitor.Wait(m_names, 20000))
                            return "timeout";
                    return m_names[m_taken++];
                }
            }
        }

        /// <summary>GET, or a form POST when form is given; the response body.</summary>
        static string Fetch(string url, string form)
        {
            // No CookieContainer is set, so nothing carries over between calls; the multi-step
            // page tests pass their tokens in form fields instead.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (form != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }
            // GetResponse throws WebException on an error status, so a failed step fails the test
            // right there.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        [Fact]
        public void TwitterAddsShortLinkLogsInWithPinAndTweets()
        {
            // Clears the stored Twitter token so the share starts unauthorized, which the next
            // assert checks.
            Settings.getSettings().TwitterKeyToken = null;
            TwitterShare share = new TwitterShare(NewEntry("Цены на нефть выросли", ""));
            Events events = new Events(share);
            Assert.False(share.isAuthorization());

            // The first GetMessage starts the shortening, and its result is ignored. The
            // shortReference event marks that the short link has arrived, and only then does
            // GetMessage end with it.
            share.GetMessage();
            Assert.Equal("shortReference", events.Next());
            Assert.Matches("^Цены на нефть выросли http://bit\\.ly/\\w{6}$", share.GetMessage());

            // A wrong password on a share of its own: ShareLogin's retry may come while the first
            // login thread is still ending.
            TwitterShare wrong = new TwitterShare(NewEntry("", ""));
            Events wrongEvents = new Events(wrong);
            wrong.SetUserName(SharingServices.Login);
            wrong.SetPassword("wrong");
            wrong.Login();
            // Only this share's own recorder is checked, so its loginError cannot be confused with
            // the events of the other share.
            Assert.Equal("loginError", wrongEvents.Next());

            share.SetUserName(SharingServices.Login);
            share.SetPassword(SharingServices.Password);
            share.Login();
            Assert.Equal("login", events.Next());
            Assert.True(share.isAuthorization());

            share.Send();
            Assert.Equal("sent", events.Next());
            // Posts entries are the service name, a colon and a space, then the text exactly as
            // sent.
            Assert.Contains("twitter: " + share.GetMessage(), m_sharing.Posts);
        }

        [Fact]
        public void VkReportsARefusedPostThenLogsInThroughCaptchaAndPosts()
        {
            m_sharing.AskCaptcha = true;
            // A percent sign, an ampersand and a plus, all of which must reach the post unchanged
            // after form encoding.
            string content = "Ставка 7.5% & прогноз +1";
            // A stored session the server no longer knows: the post is refused, and a send form
            // closed before the refusal does not stop its report.
            foreach (string name in new[] { "vk_mid", "vk_sid", "vk_secret" })
                LORROLIO.Storage.SQLSettingsDataAccess.getInstance().setObject("", name, "1");
            Entry entry = NewEntry("", content);
            // With no alternate link the post is the content alone, which is what the final Posts
            // check expects.
            entry.m_link_Alt = null;
            VkShare share = new VkShare(entry);
            ShareSend form = new ShareSend(share);
            form.Show();
            form.Close();
            // The recorder is attached only after the form is closed, so the sendError it receives
            // is the report that still goes out.
            Events events = new Events(share);
            share.Send();
            Assert.Equal("sendError", events.Next());

            share.SetUserName(SharingServices.Login);
            share.SetPassword(SharingServices.Password);

            share.Login();
            Assert.Equal("captcha", events.Next());
            // The captcha image must be a real picture that is wider than it is tall.
            Assert.True(share.GetCaptcha().Width > share.GetCaptcha().Height);
            // A wrong key gets a new captcha, whose key is then the one that counts.
            share.SendCaptcha("0");
            Assert.Equal("captcha", events.Next());
            // LastCaptchaKey is the key of the most recently issued captcha, which is the one that
            // counts after the wrong attempt.
            share.SendCaptcha(m_sharing.LastCaptchaKey);
            Assert.Equal("login", events.Next());
            // The server's threads add to Requests while requests are handled, so reading it takes
            // the same lock. Entries read as method, URL and status.
            lock (m_server.Requests)
                Assert.Contains("POST https://login.vk.com/ 200", m_server.Requests);
            // A brand-new VkShare reports itself authorized, which shows that the login saved its
            // session where new shares look for it.
            Assert.True(new VkShare(NewEntry("", "")).isAuthorization());

            share.Send();
            Assert.Equal("sent", events.Next());
            Assert.Contains("vk: " + content, m_sharing.Posts);
        }

        [Fact]
        public void FacebookCapsMessageAt420WithShortLinkAndPosts()
        {
            // A 500-character title is longer than the cap, so it must be cut.
            FbShare share = new FbShare(NewEntry(new string('а', 500), ""));
            Events events = new Events(share);
            Assert.False(share.isAuthorization());

            share.GetMessage();
            Assert.Equal("shortReference", events.Next());
            string message = share.GetMessage();
            // The cap is 420 characters: 396 letters, plus "..." (3), plus a space (1), plus a
            // 20-character short link.
            Assert.Matches("^а{396}\\.\\.\\. http://bit\\.ly/\\w{6}$", message);

            share.SetUserName(SharingServices.Login);
            share.SetPassword(SharingServices.Password);
            share.Login();
            Assert.Equal("login", events.Next());
            Assert.True(share.isAuthorization());

            share.Send();
            Assert.Equal("sent", events.Next());
            Assert.Contains("facebook: " + message, m_sharing.Posts);
        }

        [Fact]
        public void TwitterCutsLongTitleTo140BeforeAndAfterTheShortLink()
        {
            // A 200-character title is over the 140-character limit both before and after
            // shortening.
            TwitterShare share = new TwitterShare(NewEntry(new string('x', 200), ""));
            Events events = new Events(share);
            // The stand-in answers the shortening only once its lock is let go, so the link cannot come before this message is read.
            lock (typeof(SharingServices).GetField("m_lock", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_sharing))
                Assert.Equal(new string('x', 136) + "... ", share.GetMessage());

            Assert.Equal("shortReference", events.Next());
            // After the link arrives the message is still 140 characters: 116 characters, plus
            // "..." (3), plus a space (1), plus a 20-character link.
            Assert.Matches("^x{116}\\.\\.\\. http://bit\\.ly/\\w{6}$", share.GetMessage());
        }

        [Fact]
        public void OAuthSignsTheTwitterDocumentationExample()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("status", "Hello Ladies + Gentlemen, a signed OAuth request!");
            parameters.Add("include_entities", "true");
            parameters.Add("oauth_consumer_key", "xvz1evFS4wEEPTGEFPHBog");
            parameters.Add("oauth_nonce", "kYjzVBB8Y0ZFabxSWbWovY3uYSQ2pTgmZeNu2VS4cg");
            parameters.Add("oauth_signature_method", "HMAC-SHA1");
            parameters.Add("oauth_timestamp", "1318622958");
            parameters.Add("oauth_token", "379629081-TrCcUDmFiGpMDrEGElAFRpVFFO2IwXVlP3tqZFKd");
            parameters.Add("oauth_version", "1.0");

            // The signature base is the method, the percent-encoded URL, and the parameters sorted
            // by name and joined with = and &, all encoded once more. That second encoding is why
            // a space in status appears as %2520.
            string signatureBase = oAuthTwitter.SignatureBase("POST", "https://api.twitter.com/1.1/statuses/update.json", parameters);

            Assert.Equal("POST&https%3A%2F%2Fapi.twitter.com%2F1.1%2Fstatuses%2Fupdate.json&include_entities%3Dtrue%26" +
                "oauth_consumer_key%3Dxvz1evFS4wEEPTGEFPHBog%26oauth_nonce%3DkYjzVBB8Y0ZFabxSWbWovY3uYSQ2pTgmZeNu2VS4cg%26" +
                "oauth_signature_method%3DHMAC-SHA1%26oauth_timestamp%3D1318622958%26" +
                "oauth_token%3D379629081-TrCcUDmFiGpMDrEGElAFRpVFFO2IwXVlP3tqZFKd%26oauth_version%3D1.0%26" +
                "status%3DHello%2520Ladies%2520%252B%2520Gentlemen%252C%2520a%2520signed%2520OAuth%2520request%2521", signatureBase);
            // Signs the base with the two secrets and compares the result to a fixed base64 value.
            Assert.Equal("hCtSmYh+iHYCEqBWrE7C7hYmtUk=", oAuthTwitter.Signature(signatureBase,
                "kAcSOqF21Fu85e7zjz7ZN2U4ZRhfV3WpwPAoE3Z7kBw", "LsukesMgRwP8rfpOu3erTl4C94tRXMEQjU6YOh0gV"));
        }

        [Fact]
        public void HtmlParserReadsTheAuthorizePagesOfTwitter()
        {
            oAuthTwitter oauth = new oAuthTwitter();
            oauth.ConsumerKey = "YOUR_CONSUMER_KEY";
            oauth.ConsumerSecret = "YOUR_CONSUMER_SECRET";
            // getAuthUrl must run before oauth.Token is read on the next line, since the login
            // form sends that token.
            string page = Fetch(oauth.getAuthUrl(), null);
            string login = "&oauth_token=" + oauth.Token + "&session%5Busername_or_email%5D=test%40example.com&session%5Bpassword%5D=";

            // Each POST uses the authenticity token parsed from the page just fetched, so the
            // wrong-password reply supplies the token for the second attempt. parsePIN returns an
            // empty string when the page holds no PIN.
            page = Fetch(oAuthTwitter.AUTHORIZE, "authenticity_token=" + HtmlParser.parseAuthenticity(page) + login + "wrong");
            Assert.Equal("", HtmlParser.parsePIN(page));
            page = Fetch(oAuthTwitter.AUTHORIZE, "authenticity_token=" + HtmlParser.parseAuthenticity(page) + login + "secret");
            Assert.Matches("^\\d{7}$", HtmlParser.parsePIN(page));
        }

        [Fact]
        public void FacebookStringUtilReadsTheLoginPagesOfFacebook()
        {
            string redirect = "&redirect_uri=http%3A%2F%2Fwww.facebook.com%2Fconnect%2Flogin_success.html";
            string page = Fetch("http://graph.facebook.com/oauth/authorize?client_id=YOUR_FB_APP_ID" + redirect, null);
            // getValue1 reads the form action after the given prefix; getValue reads a named
            // field's value.
            Assert.Equal("http://m.facebook.com/login.php", FacebookStringUtil.getValue1("action=\"", page));
            string next = FacebookStringUtil.normilizeUrl(FacebookStringUtil.getValue("next", page));
            // After normilizeUrl, the next value unescapes back to the full authorize URL, so it
            // can be posted as it is.
            Assert.Equal("http://graph.facebook.com/oauth/authorize?client_id=YOUR_FB_APP_ID" + redirect, Uri.UnescapeDataString(next));

            page = Fetch("http://m.facebook.com/login.php", "lsd=" + FacebookStringUtil.getValue("lsd", page) + "&next=" + next +
                "&email=test%40example.com&pass=secret");
            string code = FacebookStringUtil.getAccessCode("code=", page);
            // The access code is two parts joined by %7C, which is an escaped vertical bar.
            Assert.Matches("^[\\w.-]+%7C[\\w.-]+$", code);
            string answer = Fetch("http://graph.facebook.com/oauth/access_token?client_id=YOUR_FB_APP_ID" + redirect +
                "&client_secret=YOUR_FB_APP_SECRET&code=" + code, null);
            // The token answer must yield 48 lowercase hex digits after the access_token= prefix.
            Assert.Matches("^[0-9a-f]{48}$", FacebookStringUtil.getAccessToken("access_token=", answer));
        }
    }
}
