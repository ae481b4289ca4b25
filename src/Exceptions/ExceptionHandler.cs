/*
 * Turns an exception into a message box for the user, chosen by the exception type and by the
 * object that reported it. Thread aborts and errors from the advertising service or its
 * communication class are dropped silently. Network failures map to fixed Russian messages by
 * WebException status and HTTP code, and a Win32Exception from the auto-update service gets a
 * file-opening message. Anything else shows its own Message text.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.ComponentModel;
using System.Threading;
using LORROLIO.Services;
using LORROLIO.Communications;

namespace LORROLIO.Exceptions
{
    class ExceptionHandler
    {
        public static void Handle(object sender, Exception e)
        {
            if (e is ThreadAbortException)
                return;

            if (sender is AdvertisingService || sender is AdvertisingCommunication)
                return;

            if (e is WebException)
            {
                if (((WebException)e).Status == WebExceptionStatus.ConnectFailure)
                {
                    showMessage("Не удалось соединиться с сервером");
                }
                else if (((WebException)e).Status == WebExceptionStatus.Timeout)
                {
                    showMessage("Время ожидания вышло");
                }
                else if (((WebException)e).Status == WebExceptionStatus.ProtocolError)
                {
                    // A protocol error carries the HTTP response: 401 and 403 both ask the user to
                    // fix credentials in settings, 404 says the server is temporarily down, the
                    // listed 5xx codes say it is unavailable or overloaded, and any other code
                    // falls back to the generic connection message.
                    switch (((HttpWebResponse)((WebException)e).Response).StatusCode)
                    {
                        case HttpStatusCode.Forbidden: showMessage("Доступ запрещен. Укажите правильные email и пароль или зарегистрируйтесь в меню \"Настройки\" - \"Учетная запись\""); return;
                        case HttpStatusCode.Unauthorized: showMessage("Доступ запрещен. Укажите правильные email и пароль или зарегистрируйтесь в меню \"Настройки\" - \"Учетная запись\""); return;
                        case HttpStatusCode.NotFound: showMessage("Сервер айСтрим временно недоступен. Попробуйте позже."); return;
                        case HttpStatusCode.InternalServerError: 
                        case HttpStatusCode.NotImplemented: 
                        case HttpStatusCode.BadGateway: 
                        case HttpStatusCode.ServiceUnavailable:
                        case HttpStatusCode.GatewayTimeout:
                        case HttpStatusCode.HttpVersionNotSupported:
                            showMessage("Сервер айСтрим недоступен или перегружен. Попробуйте позже.");
                            return;
                        default: showMessage("Подключение к интернету недоступно, прервано либо не настроено."); 
                            return;
                    }                  
                    
                }
                else
                {
                    showMessage("Подключение к интернету недоступно, прервано либо не настроено.");
                }
            }
            else if (sender is AutoUpdateService && e is Win32Exception)
            {
                showMessage("Произошла ошибка при открытии файла");
            }
            else
                showMessage(e.Message);            
        }

        private static void showMessage(string msg)
        {
            // MessageBox.Show is modal, so Handle blocks the calling thread until the user
            // dismisses the message.
            MessageBox.Show(msg);
        }
    }
}
