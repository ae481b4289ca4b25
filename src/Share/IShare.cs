using System;
using System.Drawing;
using LORROLIO.Services;

namespace LORROLIO.Share
{
    /// <summary>
    /// A service an article can be published to. ShareSend edits and sends the message, ShareLogin
    /// signs in, CaptchaForm answers a captcha. Login and Send work in the background and report
    /// through the events.
    /// </summary>
    public interface IShare
    {
        Bitmap GetImage();
        string GetTitle();

        string GetUserName();
        string GetPassword();
        void SetUserName(string name);
        void SetPassword(string passwd);

        string GetMessage();
        void SetMessage(string msg);
        int GetMaxSymbols();

        void Login();
        void Send();
        bool isAuthorization();

        Bitmap GetCaptcha();
        void SendCaptcha(string key);

        event LoginComplete OnLogin;
        event CaptchaHandler OnCaptcha;
        event ErrorHandler OnLoginError;
        event ErrorHandler OnSendError;
        event MessageSentHandler MessageSent;
        event ShortReferenceHandler OnShortReference;
    }
}
