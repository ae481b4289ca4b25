using System;
using LORROLIO.Models;

namespace LORROLIO.Services
{
    /// <summary>
    /// Shares an entry by a plain method, e.g. through the phone's mail program.
    /// </summary>
    public delegate void ShareDelegate(Entry entry);

    /// <summary>
    /// Raised by a share when its login has succeeded.
    /// </summary>
    public delegate void LoginComplete();

    /// <summary>
    /// Raised by a share when the service asks for a captcha; the image is read with GetCaptcha.
    /// </summary>
    public delegate void CaptchaHandler();

    /// <summary>
    /// Raised by a share when a login or a send has failed.
    /// </summary>
    public delegate void ErrorHandler();

    /// <summary>
    /// Raised by a share when its message has been sent.
    /// </summary>
    public delegate void MessageSentHandler(object sender);

    /// <summary>
    /// Raised by a share when the short link has been added to its message.
    /// </summary>
    public delegate void ShortReferenceHandler();
}
