/*
 * Tests the main menu's update-all chain and the auto-update service against a shared test server.
 * Record collects the distinct status messages the menu raises. Check hooks beginAppDownload to
 * capture any offered download url. Wait polls a condition, and Dialog closes the program's
 * message box from a second thread and returns its text. FakeService and FakeComponent hold each
 * update open until the test releases it, so order, cancellation and error handling can be watched
 * step by step. Services and settings are singletons, so each test puts back what it changes, and
 * Dispose unhooks the recorder and restores the server's version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using LORROLIO.Communications;
using LORROLIO.Controllers;
using LORROLIO.Forms;
using LORROLIO.Services;
using LORROLIO.UIControls;
using LORROLIO.Util;
using LORROLIO.Utils;

namespace LORROLIO.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these don't race others over
    /// the server and the singletons.
    /// </summary>
    [Collection("Server")]
    public class UpdateTests : IDisposable
    {
        readonly ServerFixture m_fx;
        readonly Settings s = Settings.getSettings();
        readonly MainMenuService menu = MainMenuService.getInstance();
        readonly AutoUpdateService auto = AutoUpdateService.getInstance();
        /// <summary>
        /// Kept so Dispose can remove exactly the delegate Record added; it stays null when Record
        /// was not called, and removing null from an event does nothing.
        /// </summary>
        AsyncServiceDelegate m_record;

        public UpdateTests(ServerFixture fx) { m_fx = fx; }

        public void Dispose()
        {
            menu.AsyncStatusChanged -= m_record;
            // Tests that raise the advertised version leave it changed; this resets it to 2.0.30,
            // the value the version checks compare against.
            m_fx.Server.ClientVersion = "2.0.30";
        }

        /// <summary>The main menu's components, as MainMenuForm lists them.</summary>
        static List<IComponent> MainMenuComponents()
        {
            return new List<IComponent> { new NewsComponent("news"), new WeatherComponent(), new CurrencyComponent(),
                new NewsComponent("afisha"), new SettingsComponent(), new AboutComponent() };
        }

        /// <summary>The distinct status messages MainMenuService reports from now on.</summary>
        List<string> Record()
        {
            List<string> msgs = new List<string>();
            // The handler may run on worker threads, hence the lock; empty messages and repeats
            // are dropped, so each status appears once, in first-seen order.
            m_record = delegate(object sender, AsyncStatus st) { lock (msgs) if (st.Message != "" && !msgs.Contains(st.Message)) msgs.Add(st.Message); };
            menu.AsyncStatusChanged += m_record;
            return msgs;
        }

        /// <summary>Starts a version check; the url of beginAppDownload, or null when none came in ms.</summary>
        string Check(Action start, int ms)
        {
            string url = null;
            AppUpdateHandler h = delegate(object sender, string u) { url = u; };
            auto.beginAppDownload += h;
            start();
            // The result is ignored: on timeout url simply stays null, which callers treat as "no
            // download offered".
            Wait.Until(() => url != null, ms);
            // Unhooked so a late event cannot write into this call's local.
            auto.beginAppDownload -= h;
            return url;
        }

        [Fact]
        public void UpdateAll_RefreshesNewsWeatherAndCurrenciesInTurn()
        {
            List<string> msgs = Record();
            menu.Components = MainMenuComponents();
            menu.UpdateAll();
            // Waits up to 30 s for the last message and for the menu to go idle; the expected list
            // shows that settings and about add no message.
            Assert.True(Wait.Until(() => msgs.Contains("Обновление Валюты") && !menu.getStatus().isInProcess, 30000));
            Assert.Equal(new[] { "Обновление Новости", "Обновление Погода", "Обновление Валюты" }, msgs.ToArray());
        }

        [Fact]
        public void AutoUpdate_AfterTheInterval_RefreshesContent_CancelStopsIt()
        {
            List<string> msgs = Record();
            menu.Components = MainMenuComponents();
            s.UpdateInterval = TimeSpan.FromHours(1);
            // An interval of one hour with the last update two hours back makes a content update
            // due.
            s.UpdateLast = DateTime.Now.AddHours(-2);
            auto.AutoUpdateAsync();
            Assert.True(Wait.Until(() => msgs.Contains("Обновление Новости"), 10000));
            // Running the update must move UpdateLast to about now.
            Assert.True(DateTime.Now - s.UpdateLast < TimeSpan.FromMinutes(1));
            auto.AutoUpdateCancel();
            Assert.False(menu.getStatus().isInProcess);
            // A zero interval turns content updates off again for the other tests.
            s.UpdateInterval = new TimeSpan();
        }

        [Fact]
        public void ForcedCheck_NewerVersion_DownloadFormSavesAndOpensFile_SameVersion_UserTold()
        {
            m_fx.Server.ClientVersion = "2.0.31";
            string url = Check(auto.getAppUpdatedForceAsync, 10000);
            Assert.StartsWith("https://s.feeds-portal.example/download/", url);

            // As MainMenuForm shows it. Opening the file fails here (no opener on PATH): reported.
            string path = CabSerializer.getInstance().getFilePath();
            File.Delete(path);
            AppDownloadForm form = new AppDownloadForm(url);
            Assert.Equal("Произошла ошибка при открытии файла", Dialog.During(() =>
            {
                FormManager.ShowForm(null, form);
                // DoEvents lets the form run its handlers while this thread waits, up to 15 s, for
                // it to close itself.
                Wait.Until(() => { Application.DoEvents(); return form.IsDisposed; }, 15000);
            }));
            long size = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "download", "aistream.cab")).Length;
            // The saved file must match the served file's size and the size the program records.
            Assert.Equal(size, new FileInfo(path).Length);
            Assert.Equal(size, CommunicationService.APP_DOWNLOAD_SIZE);

            m_fx.Server.ClientVersion = LORROLIO.Utils.Utils.GetVersion();
            // When the server offers the program's own version, the forced check must show the
            // up-to-date message and never raise beginAppDownload, so url stays null.
            Assert.Equal("У вас последняя версия программы", Dialog.During(() => url = Check(auto.getAppUpdatedForceAsync, 2000)));
            Assert.Null(url);
        }

        [Fact]
        public void DailyCheck_RunsOnceADay()
        {
            m_fx.Server.ClientVersion = "2.0.31";
            s.AutoUpdateApp = true;
            // With auto-update on and the last check two days ago, the daily check is due.
            s.LastAutoUpdateApp = DateTime.Now.AddDays(-2);
            Assert.NotNull(Check(auto.getAppUpdatedAsync, 10000));
            Assert.True(DateTime.Now - s.LastAutoUpdateApp < TimeSpan.FromMinutes(1));
            // The first run moved LastAutoUpdateApp to now, so a second call the same day offers
            // nothing.
            Assert.Null(Check(auto.getAppUpdatedAsync, 1500));
            s.AutoUpdateApp = false;
        }

        [Fact]
        public void Rules_VersionComparison_DailyCheck_Interval()
        {
            Assert.True(AutoUpdateService.isNewer("2.0.31", "2.0.30"));
            Assert.True(AutoUpdateService.isNewer("2.1", "2.0.30"));
            Assert.False(AutoUpdateService.isNewer("2.0.30", "2.0.30"));
            // Parts compare as numbers, not text: 4 < 30 makes 2.0.4 older even though "4" > "3"
            // as characters, and 2.1 wins on its second part.
            Assert.False(AutoUpdateService.isNewer("2.0.4", "2.0.30"));

            DateTime now = DateTime.Now;
            s.AutoUpdateApp = false; s.LastAutoUpdateApp = now.AddDays(-2);
            Assert.False(auto.isAppCheckDue(now));
            s.AutoUpdateApp = true;
            Assert.True(auto.isAppCheckDue(now));
            s.LastAutoUpdateApp = now.AddHours(-23);
            // The check is due only when it is enabled; a check 23 hours ago is too recent, while
            // two days ago is due.
            Assert.False(auto.isAppCheckDue(now));
            s.AutoUpdateApp = false;

            s.UpdateInterval = new TimeSpan(); s.UpdateLast = now.AddDays(-1);
            Assert.False(auto.isContentUpdateDue(now));                 // zero interval: off
            s.UpdateInterval = TimeSpan.FromHours(1);
            Assert.True(auto.isContentUpdateDue(now));
            s.UpdateLast = now.AddMinutes(-10);
            // Ten minutes since the last update is under the one-hour interval, so nothing is due.
            Assert.False(auto.isContentUpdateDue(now));
            s.UpdateInterval = new TimeSpan();
        }

        [Fact]
        public void UpdateAll_SkipsComponentsWithoutUpdateableService_RunsTheRestInTurn()
        {
            FakeService a = new FakeService(), b = new FakeService();
            List<string> msgs = Record();
            menu.Components = new List<IComponent> { new FakeComponent("A", a), new AboutComponent(), new FakeComponent("B", b) };
            menu.UpdateAll();
            // A's update blocks on Release, so B must not start before A ends; the components run
            // strictly one after another.
            Assert.False(b.Started);
            a.Release.Set();
            Assert.True(Wait.Until(() => b.Started, 5000));
            b.Release.Set();
            Assert.True(Wait.Until(() => b.Finished && !menu.getStatus().isInProcess, 5000));
            // AboutComponent gives no updateable service and adds no message, so only A and B
            // report.
            Assert.Equal(new[] { "Обновление A", "Обновление B" }, msgs.ToArray());
        }

        [Fact]
        public void CancelUpdateAll_StopsTheRunningComponentAndTheChain()
        {
            FakeService a = new FakeService(), b = new FakeService();
            menu.Components = new List<IComponent> { new FakeComponent("A", a), new FakeComponent("B", b) };
            menu.UpdateAll();
            menu.CancelUpdateAll();
            // The pause gives a chain that wrongly went on time to finish A or start B before the
            // check.
            Thread.Sleep(300);
            Assert.False(a.Finished || b.Started || menu.getStatus().isInProcess);
        }

        [Fact]
        public void UpdateAll_ErrorIsReportedAndStopsTheChain()
        {
            FakeService a = new FakeService { Fail = true }, b = new FakeService();
            menu.Components = new List<IComponent> { new FakeComponent("A", a), new FakeComponent("B", b) };
            menu.UpdateAll();
            // Releasing A lets its action throw; the exception text appears in a message box,
            // which During captures.
            Assert.Equal("broken", Dialog.During(() => a.Release.Set()));
            Thread.Sleep(300);
            Assert.False(b.Started || menu.getStatus().isInProcess);
        }

        /// <summary>Works like the real services: update() runs an AsyncAction, here until released.</summary>
        class FakeService : IAsyncService, IUpdateable
        {
            public event AsyncServiceDelegate AsyncStatusChanged;
            /// <summary>
            /// A manual-reset event stays set once signalled, so a released update never blocks
            /// again.
            /// </summary>
            public ManualResetEvent Release = new ManualResetEvent(false);
            /// <summary>
            /// Written on the action's thread and read on the test thread, hence volatile.
            /// </summary>
            public volatile bool Started, Finished, Fail;
            AsyncAction m_action;
            public FakeService()
            {
                // Finished is set before the throw, so a failing run still counts as finished; the
                // cancel test expects a cancelled one to stay false.
                m_action = new AsyncAction(delegate(AsyncAction x) { Release.WaitOne(); Finished = true; if (Fail) throw new Exception("broken"); });
                // Forwards the action's status, including any exception, as the service's own, so
                // the menu sees progress and errors.
                m_action.AsyncStatusChanged += delegate(object sender, AsyncStatus st) { if (AsyncStatusChanged != null) AsyncStatusChanged(sender, st); };
            }
            public AsyncStatus getStatus() { return new AsyncStatus(); }
            public void update() { Started = true; m_action.start(); }
            public void cancelUpdate() { m_action.cancel(); }
        }

        class FakeComponent : IComponent
        {
            string m_title; object m_service;
            public FakeComponent(string title, object service) { m_title = title; m_service = service; }
            public LorrolioImage getIcon() { return null; }
            public string getTitle() { return m_title; }
            public void run() { }
            /// <summary>
            /// Returns whatever the test passed, so the menu's check for an updateable service
            /// decides whether the component is run.
            /// </summary>
            public object getService() { return m_service; }
        }
    }

    static class Wait
    {
        public static bool Until(Func<bool> condition, int ms)
        {
            // The condition is tested before the deadline each 20 ms round, so one already true
            // returns true at once, even with ms 0.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !condition(); Thread.Sleep(20))
                if (DateTime.Now > end) return false;
            return true;
        }
    }

    /// <summary>Closes the message box the program shows (on any thread) and gives its text.</summary>
    static class Dialog
    {
        public static string Next(int ms)
        {
            string text = null;
            Wait.Until(() =>
            {
                try
                {
                    // Enumerating OpenForms while another thread opens or closes a form can throw
                    // InvalidOperationException; the catch just retries on the next poll.
                    foreach (Form f in Application.OpenForms)
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                            // Close runs through Invoke on the form's own thread, since the box
                            // may belong to any thread.
                            f.Invoke(new MethodInvoker(f.Close));
                            return true;
                        }
                }
                catch (InvalidOperationException) { }
                return false;
            }, ms);
            return text;
        }

        /// <summary>Runs action while waiting for a message box (10 s at most); its text or null.</summary>
        public static string During(Action action)
        {
            string text = null;
            // The watcher starts before the action, so a box the action shows and blocks on still
            // gets closed; Join then waits at most the 10 s Next polls.
            Thread t = new Thread(() => text = Next(10000));
            t.Start();
            action();
            t.Join();
            return text;
        }
    }
}
