/*
 * Shares an entry's title and link on Facebook through the IShare contract. The constructor cuts
 * the title to fit the 420-character post limit and wraps login, sending and link shortening in
 * AsyncAction objects. Each public call pushes its arguments into that action's state list and
 * starts it, and the callback reports the outcome by raising OnLogin, MessageSent, OnLoginError,
 * OnSendError or OnShortReference. User name and password must be set before Login, because Login
 * reads them from the fields at call time.
 */
using System;
using System.Drawing;

using System.Text;
using System.Drawing.Imaging;

using LORROLIO.Communications;
using LORROLIO.Models;
using LORROLIO.Services;
using LORROLIO.Util;

using LORROLIO.Share;

namespace LORROLIO.Facebook
{
    class FbShare: IShare
    {
        private const Int32 FB_MAX_POST_LENGTH = 420;
        private AuthFacebook m_auth = null;
        private string m_user = null;
        private string m_psw = null;
        private string m_msg = "";
        private string m_url = "";
        private string m_url_small = "";

        public FbShare(Entry entry)
        {
            m_auth = new AuthFacebook();
            m_url = entry.m_link_Alt;
            string body = entry.m_title;
            String added = "... ";
            if (body.Length > FB_MAX_POST_LENGTH)
            {
                // A longer title is cut so the result is exactly the limit: a 500-character title
                // becomes its first 416 characters plus the four-character suffix, 420 in all.
                m_msg = body.Substring(0, FB_MAX_POST_LENGTH - added.Length) + added;
            }
            else
            {
                m_msg = body;
            }

            // Each action is built once and reused, and its callback reads its arguments by
            // position from state.
            LoginAction = new AsyncAction(RealLogin);
            MessageSendAction = new AsyncAction(MessageSend);
            GetShortRefererAction = new AsyncAction(GetShortReferer); 

            
        }

        public Bitmap GetImage()
        {
            return null;
        }

        public String GetTitle()
        {
            return "Facebook";
        }

        public string GetUserName()
        {
            return m_user;
        }

        public string GetPassword()
        {
            return m_psw;
        }

        public void SetUserName(string name)
        {
            m_user = name;
        }

        public void SetPassword(string passwd)
        {
            m_psw = passwd;
        }


        public String GetMessage()
        {            
            // Shortening starts only when there is a link and no short form yet. The message
            // returned here is the one before the short link is added; OnShortReference signals
            // when the updated text is ready.
            if (!String.IsNullOrEmpty(m_url) && String.IsNullOrEmpty(m_url_small))
            {                
                GetShortRefererAction.state.Add(m_url);
                GetShortRefererAction.start();                
            }         
            return m_msg;
        }

        void GetShortReferer(AsyncAction async)
        {
            m_url = (string)async.state[0];
            if (String.IsNullOrEmpty(m_url)) return;            
            m_url_small = BitLyCommunication.getInstance().getShortReference(m_url);
            // If the shortener returns nothing, the message stays as it is and no event is raised.
            if (String.IsNullOrEmpty(m_url_small)) return;            
            StringBuilder builder = new StringBuilder(m_msg);
            // если с прибавлением такой длинной строки(ссылки) длина сообщения больше чем макс. 
            //то обрезаем ее и добавляем  ссылку
            if (m_msg.Length + m_url_small.Length + 1 >= FB_MAX_POST_LENGTH)
            {
                // Truncation keeps the post at the limit: a 410-character message with a
                // 20-character short link gives 431 ≥ 420, so 396 characters are kept, then the
                // four-character suffix and the link, 420 in total.
                int countLeftSymbols = FB_MAX_POST_LENGTH - m_url_small.Length - 4;//минус 4 - добавленные символы
                int countForDelSymbols = m_msg.Length - countLeftSymbols;
                builder.Remove(countLeftSymbols, countForDelSymbols);                
                builder.Append("... ");
                builder.Append(m_url_small);
            }
            else
            {
                // When the link fits, it follows after a single space.
                builder.Append(" ");
                builder.Append(m_url_small);
            }
            SetMessage(builder.ToString());
            raiseShortReferer();
        }
                

        public void SetMessage(string msg)
        {
            m_msg = msg;
        }

        public int GetMaxSymbols()
        {
            return FB_MAX_POST_LENGTH;
        }
        AsyncAction LoginAction = null;
        AsyncAction MessageSendAction = null;
        AsyncAction GetShortRefererAction = null;
        public void Login()
        {
            // State order matters: RealLogin reads the user name at index 0 and the password at
            // index 1.
            LoginAction.state.Add(m_user);
            LoginAction.state.Add(m_psw);
            LoginAction.start();
        }

        void RealLogin(AsyncAction async)
        {
            bool result = m_auth.authorize(                  
                (String)async.state[0],
                (String)async.state[1]);
            if (result) raiseLogin();
            else raiseLoginError();            
        }

        public void Send()
        {
            MessageSendAction.state.Add(m_msg);
            MessageSendAction.start(); 
        }

        void MessageSend(AsyncAction async)
        {
            bool result = m_auth.sendMessage((string)(async.state[0]));

            if (result) raiseMessage();
            else raiseSendError();  
        }        

        public bool isAuthorization()
        {
            // Authorization is judged only by whether the auth object holds a non-empty Facebook
            // key.
            if (!String.IsNullOrEmpty(m_auth.getFacebookKey()))
                return true;
            else
                return false;
        }

        public Bitmap GetCaptcha()
        {
            // Captcha is not part of this flow, and both captcha calls throw
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public void SendCaptcha(string key)
        {
            throw new NotSupportedException();
        }

        public event LORROLIO.Services.LoginComplete OnLogin;

        private void raiseLogin()
        {
            // Each raise helper checks for subscribers first; handlers run on the thread that
            // executes the AsyncAction callback.
            if (OnLogin != null)
                OnLogin();
        }

        public event LORROLIO.Services.MessageSentHandler MessageSent;

        private void raiseMessage() 
        {
            if (MessageSent != null)
                MessageSent(this);
        }

        public event LORROLIO.Services.ErrorHandler OnLoginError;

        public event LORROLIO.Services.ErrorHandler OnSendError;

        public event LORROLIO.Services.CaptchaHandler OnCaptcha;

        public event LORROLIO.Services.ShortReferenceHandler OnShortReference;

        private void raiseShortReferer()
        {
            if (OnShortReference != null)
                OnShortReference();     
        }

        private void raiseLoginError()
        {
            if (OnLoginError != null)
                OnLoginError();
        }

        private void raiseSendError()
        {
            if (OnSendError != null)
                OnSendError();
        }
    }
}
