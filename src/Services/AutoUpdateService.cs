using System;
using System.Threading;
using System.Windows.Forms;

using LORROLIO.Models;
using LORROLIO.Utils;
using LORROLIO.Exceptions;
using LORROLIO.Communications;

namespace LORROLIO.Services
{
    /// <summary>
    /// Singleton for the two kinds of updating: the content auto-update (MainMenuService.UpdateAll
    /// whenever Settings.UpdateInterval has passed since Settings.UpdateLast) and the check of the
    /// program's own version on the server.
    /// </summary>
    class AutoUpdateService
    {
        /// <summary>
        /// How often the running auto-update looks at the interval again.
        /// </summary>
        private const int CHECK_PERIOD = 60000;

        public event AppUpdateHandler beginAppDownload = null;

        private static AutoUpdateService s_instance = new AutoUpdateService();
        public static AutoUpdateService getInstance()
        {
            return s_instance;
        }

        private AsyncAction m_autoUpdateAction = null;
        private AsyncAction m_appUpdateAction = null;
        private AsyncAction m_appUpdateForceAction = null;

        private AutoUpdateService()
        {
            m_autoUpdateAction = new AsyncAction(autoUpdate);
            m_appUpdateAction = new AsyncAction(appUpdate);
            m_appUpdateForceAction = new AsyncAction(appUpdateForce);
            m_autoUpdateAction.AsyncStatusChanged += new AsyncServiceDelegate(AsyncAction_AsyncStatusChanged);
            m_appUpdateAction.AsyncStatusChanged += new AsyncServiceDelegate(AsyncAction_AsyncStatusChanged);
            m_appUpdateForceAction.AsyncStatusChanged += new AsyncServiceDelegate(AsyncAction_AsyncStatusChanged);
        }

        private void AsyncAction_AsyncStatusChanged(object sender, AsyncStatus status)
        {
            if (status.Exception != null)
                ExceptionHandler.Handle(this, status.Exception);
        }

        private void RaiseBeginAppDownload(string updateUrl)
        {
            if (beginAppDownload != null)
                beginAppDownload(this, updateUrl);
        }

        #region Content auto-update

        /// <summary>
        /// Starts the auto-update in the background; a call while it runs does nothing.
        /// </summary>
        public void AutoUpdateAsync()
        {
            m_autoUpdateAction.start();
        }

        /// <summary>
        /// Stops the auto-update and the update of all components it may have started.
        /// </summary>
        public void AutoUpdateCancel()
        {
            m_autoUpdateAction.cancel();
            MainMenuService.getInstance().CancelUpdateAll();
        }

        private void autoUpdate(AsyncAction async)
        {
            while (!async.cancelFlag)
            {
                if (isContentUpdateDue(DateTime.Now))
                {
                    Settings.getSettings().UpdateLast = DateTime.Now;
                    MainMenuService.getInstance().UpdateAll();
                }
                Thread.Sleep(CHECK_PERIOD);
            }
        }

        /// <summary>
        /// A zero interval means the auto-update is off.
        /// </summary>
        internal bool isContentUpdateDue(DateTime now)
        {
            TimeSpan interval = Settings.getSettings().UpdateInterval;
            return interval > TimeSpan.Zero && now - Settings.getSettings().UpdateLast >= interval;
        }

        #endregion

        #region Program update

        /// <summary>
        /// Checks the program's version when Settings.AutoUpdateApp is on, at most once a day.
        /// </summary>
        public void getAppUpdatedAsync()
        {
            m_appUpdateAction.start();
        }

        /// <summary>
        /// Checks the program's version at once and tells the user when it is current.
        /// </summary>
        public void getAppUpdatedForceAsync()
        {
            m_appUpdateForceAction.start();
        }

        private void appUpdate(AsyncAction async)
        {
            if (isAppCheckDue(DateTime.Now))
                checkAppVersion(false);
        }

        private void appUpdateForce(AsyncAction async)
        {
            checkAppVersion(true);
        }

        internal bool isAppCheckDue(DateTime now)
        {
            return Settings.getSettings().AutoUpdateApp && now - Settings.getSettings().LastAutoUpdateApp >= TimeSpan.FromDays(1);
        }

        private void checkAppVersion(bool tellCurrent)
        {
            AppUpdateInfo info = AutoUpdateCommunication.getInstance().getAppUpdate();
            if (info == null)
                return;
            Settings.getSettings().LastAutoUpdateApp = DateTime.Now;
            if (isNewer(info.Version, LORROLIO.Utils.Utils.GetVersion()))
                RaiseBeginAppDownload(info.UpdateUrl);
            else if (tellCurrent)
                MessageBox.Show("У вас последняя версия программы");
        }

        /// <summary>
        /// Compares versions part by part, e.g. "2.0.31" is newer than "2.0.30" and "2.1" newer than
        /// "2.0.30".
        /// </summary>
        internal static bool isNewer(string serverVersion, string currentVersion)
        {
            return new Version(serverVersion) > new Version(currentVersion);
        }

        #endregion
    }
}
