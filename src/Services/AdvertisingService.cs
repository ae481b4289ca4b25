using System;
using System.Drawing;

using LORROLIO.Models;
using LORROLIO.Exceptions;
using LORROLIO.Communications;

namespace LORROLIO.Services
{
    /// <summary>
    /// Singleton that downloads the current banner in the background and keeps its image and link
    /// for the forms. Its errors go to ExceptionHandler, which keeps them silent.
    /// </summary>
    class AdvertisingService
    {
        public event AdvertisingHandler OnImageDownload = null;

        private static AdvertisingService s_instance = new AdvertisingService();
        public static AdvertisingService getInstance()
        {
            return s_instance;
        }

        private AsyncAction m_downloadAction = null;
        private Bitmap m_img = null;
        private string m_imgUrl = null;

        private AdvertisingService()
        {
            m_downloadAction = new AsyncAction(downloadImage);
            m_downloadAction.AsyncStatusChanged += new AsyncServiceDelegate(AsyncAction_AsyncStatusChanged);
        }

        private void AsyncAction_AsyncStatusChanged(object sender, AsyncStatus status)
        {
            if (status.Exception != null)
                ExceptionHandler.Handle(this, status.Exception);
        }

        /// <summary>
        /// Each form is told on its own, so one failing handler (a form already gone) does not keep
        /// the banner from the others.
        /// </summary>
        private void RaiseImageDownload()
        {
            if (OnImageDownload == null)
                return;
            foreach (AdvertisingHandler handler in OnImageDownload.GetInvocationList())
            {
                try
                {
                    handler(this);
                }
                catch (Exception e)
                {
                    ExceptionHandler.Handle(this, e);
                }
            }
        }

        /// <summary>
        /// Starts the download; a call while one runs does nothing, and that one's event reaches
        /// every subscriber.
        /// </summary>
        public void DownloadImageAsync()
        {
            m_downloadAction.start();
        }

        /// <summary>
        /// The event is raised only when an image came, so getImg is never null in its handlers.
        /// </summary>
        private void downloadImage(AsyncAction async)
        {
            AdvertisingCommunication comm = AdvertisingCommunication.getInstance();
            Advertising adv = comm.getAdvertising();
            if (adv == null || adv.ImgUrl == null)
                return;
            Bitmap img = comm.getImage(adv.ImgUrl);
            if (img == null)
                return;
            m_img = img;
            m_imgUrl = adv.Url;
            RaiseImageDownload();
        }

        public Bitmap getImg()
        {
            return m_img;
        }

        /// <summary>
        /// The banner's link, opened when it is clicked.
        /// </summary>
        public string getImgUrl()
        {
            return m_imgUrl;
        }
    }
}
