/*
 * Posts an entry's title, with a shortened link, to Twitter through the IShare interface. The
 * constructor trims the title to fit 140 characters. GetMessage starts a bit.ly shortening that
 * rewrites the message and raises OnShortReference. Login runs the OAuth steps (auth URL, then a
 * PIN from login and password, then an access token) and keeps the token pair in Settings. Send
 * later reads that pair back and posts the current message. Each step runs in its own AsyncAction
 * and reports its outcome through events.
 */
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using LORROLIO.Services;
using LORROLIO.Models;
using LORROLIO.Utils;

namespace LORROLIO.Share
{
    class TwitterShare : IShare
    {
        /// <summary>
        /// Post length limit, used for trimming and returned by GetMaxSymbols.
        /// </summary>
        private const int TW_MAX_POST_LENGTH = 140;
        private Twitter.oAuthTwitter m_oAuth;
        private string m_username = "";
        private string m_password = "";
        /// <summary>
        /// Settings holds the OAuth token pair between Login and Send, and isAuthorization checks
        /// it.
        /// </summary>
        private Settings settings = Settings.getSettings();
        private string m_message = "";
        private string m_url = "";
        /// <summary>
        /// Stays empty until a shortening succeeds; while it is empty, each GetMessage call with a
        /// link starts another shortening.
        /// </summary>
        private string m_url_small = "";

        private AsyncAction SendTweetAction = null;
        private AsyncAction LoginAction = null;
        private AsyncAction GetShortRefererAction = null;
        public TwitterShare(Entry entry)
        {
            m_oAuth = new Twitter.oAuthTwitter();
            m_oAuth.ConsumerKey = "YOUR_CONSUMER_KEY";
            m_oAuth.ConsumerSecret = "YOUR_CONSUMER_SECRET";

            SendTweetAction = new AsyncAction(SendTweet);
            LoginAction = new AsyncAction(RealLogin);
            GetShortRefererAction = new AsyncAction(GetShortReferer);

            m_url = entry.m_link_Alt;
            string full_str = entry.m_title;
            string add_str = "... ";
            // Example: a 150-character title becomes its first 136 characters plus "... ", 140
            // characters in total.
            if (full_str.Length > TW_MAX_POST_LENGTH)
                m_message = full_str.Substring(0, TW_MAX_POST_LENGTH - add_str.Length) + add_str;
            else
                m_message = full_str;

        }
        #region IShare Members

        public Bitmap GetImage()
        { return ControlsProperties.getInstance().TwitterImage; }

        public string GetTitle()
        { return "Twitter"; }

        public string GetUserName()
        { return m_username; }

        public string GetPassword()
        { return m_password; }

        public void SetUserName(string name)
        { m_username = name; }

        public void SetPassword(string passwd)
        { m_password = passwd; }

        public string GetMessage()
        {
            // The current message is returned at once. The shortened form arrives later through
            // OnShortReference, after which a new call returns it.
            if (!string.IsNullOrEmpty(m_url) && string.IsNullOrEmpty(m_url_small))
            {
                GetShortRefererAction.state.Add(m_url);
                GetShortRefererAction.start();
            }
            return m_message;
        }

        void GetShortReferer(AsyncAction async)
        {
            m_url = (string)async.state[0];
            if (string.IsNullOrEmpty(m_url))
                return;
            m_url_small = LORROLIO.Communications.BitLyCommunication.getInstance().getShortReference(m_url);
            if (string.IsNullOrEmpty(m_url_small))
                return;
            StringBuilder postBuilder = new StringBuilder(m_message);
            // If the message, a space and the link would reach 140 characters, the message is cut
            // so that message, "... " and link total 140. Example: a 20-character link gives
            // new_length 116, and 116 + 4 + 20 = 140.
            if (m_message.Length + m_url_small.Length + 1 >= TW_MAX_POST_LENGTH)
            {
                int new_length = TW_MAX_POST_LENGTH - m_url_small.Length - 4;
                int del_piece = m_message.Length - new_length;
                postBuilder.Remove(new_length, del_piece);
                postBuilder.Append("... ");
                postBuilder.Append(m_url_small);
            }
            else
            {
                // Otherwise the link is appended after a single space: a 100-character message and
                // a 20-character link give 121.
                postBuilder.Append(" ");
                postBuilder.Append(m_url_small);
            }
            SetMessage(postBuilder.ToString());
            RaiseShortReference();
        }

        public void SetMessage(string msg)
        { m_message = msg; }

        public int GetMaxSymbols()
        { return TW_MAX_POST_LENGTH; }

        public void Login()
        {
            // The username goes in first and the password second, matching state[0] and state[1]
            // in RealLogin.
            LoginAction.state.Add(m_username);
            LoginAction.state.Add(m_password);

            LoginAction.start();


        }
        public void RealLogin(AsyncAction async)
        {
            // A null auth URL, an empty PIN, or an empty token or secret each raises OnLoginError
            // and stops; only a full token pair is stored in settings.
            string authUrl = m_oAuth.getAuthUrl();
            if (authUrl == null)
            {
                RaiseLoginError();
                return;
            }
            string login = (string)async.state[0];
            string password = (string)async.state[1];

            string pin = m_oAuth.getPIN(authUrl, login, password);
            if (string.IsNullOrEmpty(pin))
            {
                RaiseLoginError();
                return;
            }

            m_oAuth.getAccessToken(pin);
            if (string.IsNullOrEmpty(m_oAuth.Token) || string.IsNullOrEmpty(m_oAuth.TokenSecret))
            {
                RaiseLoginError();
                return;
            }
            settings.TwitterKeyToken = m_oAuth.Token;
            settings.TwitterKeyTokenSecret = m_oAuth.TokenSecret;
            RaiseLogin();
        }

        public void Send()
        {
            // The message is captured at call time, so a SetMessage after Send does not change
            // what is posted.
            SendTweetAction.state.Add(m_message);
            SendTweetAction.start();
        }

        void SendTweet(AsyncAction async)
        {
            string status = (string)async.state[0];

            // The token pair is read from settings rather than kept from the last login, so a pair
            // saved earlier can be reused.
            m_oAuth.Token = settings.TwitterKeyToken;
            m_oAuth.TokenSecret = settings.TwitterKeyTokenSecret;

            if (string.IsNullOrEmpty(m_oAuth.Token) || string.IsNullOrEmpty(m_oAuth.TokenSecret))
            {
                System.Windows.Forms.MessageBox.Show("Невозможно отправить сообщение");
                RaiseSendError();
                return;
            }

            string resp = m_oAuth.SendTweet(status);
            // An empty response counts as a failed send.
            if (string.IsNullOrEmpty(resp))
                RaiseSendError();
            else
                RaiseMessageSent();

        }

        /// <summary>
        /// Reports only whether a token pair is stored; it does not check the pair with the server.
        /// </summary>
        public bool isAuthorization()
        {
            if (string.IsNullOrEmpty(settings.TwitterKeyToken) || string.IsNullOrEmpty(settings.TwitterKeyTokenSecret))
                return false;
            return true;
        }

        public event LoginComplete OnLogin;
        public event CaptchaHandler OnCaptcha;
        public event ErrorHandler OnLoginError;
        public event ErrorHandler OnSendError;
        public event MessageSentHandler MessageSent;
        public event ShortReferenceHandler OnShortReference;
        /// <summary>
        /// No captcha step is used here: GetCaptcha returns null and SendCaptcha does nothing.
        /// </summary>
        public Bitmap GetCaptcha() { return null; }
        public void SendCaptcha(string key) { }
        #endregion

        #region private functions

        void RaiseMessageSent()
        {
            if (MessageSent != null)
                MessageSent(this);
        }

        void RaiseLogin()
        {
            if (OnLogin != null)
                OnLogin();
        }

        void RaiseLoginError()
        {
            if (OnLoginError != null)
                OnLoginError();
        }

        void RaiseSendError()
        {
            if (OnSendError != null)
                OnSendError();
        }
        void RaiseShortReference()
        {
            if (OnShortReference != null)
            {
                OnShortReference();
            }
        }

        #endregion
    }
}
