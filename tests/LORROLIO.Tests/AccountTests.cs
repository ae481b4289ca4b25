/*
 * Drives the account forms' menu handlers and the communication service against the shared test
 * server. The tests check two things: the credentials stored locally in the Settings singleton,
 * and the accounts the server holds. Click reaches the forms' private text boxes and handlers by
 * reflection, and a timer collects and closes the message boxes a handler opens. Dispose puts the
 * fixture's user name and password back into Settings after every test. It does not reset the
 * server's own password, so the test that changes that password restores it itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using LORROLIO.Communications;
using LORROLIO.Forms;
using LORROLIO.Utils;

namespace LORROLIO.Tests
{
    /// <summary>
    /// RegisterForm's and ChangePasswordForm's menu handlers against the feed server stand-in.
    /// </summary>
    [Collection("Server")]
    public class AccountTests : IDisposable
    {
        readonly Stubs.Server.FeedServer m_feeds;
        readonly Stubs.Server.StubServer m_server;
        /// <summary>
        /// One Settings object is shared by all tests and by the forms under test, which is why
        /// Dispose undoes what a test wrote into it.
        /// </summary>
        readonly Settings m_settings = Settings.getSettings();

        public AccountTests(ServerFixture fixture)
        {
            m_feeds = fixture.Server.Feeds;
            m_server = fixture.Server;
        }

        public void Dispose()
        {
            m_settings.UserName = ServerFixture.User;
            m_settings.UserPassword = ServerFixture.Password;
        }

        /// <summary>
        /// Fills the form's text boxes (field name, text, ...), runs a menu handler as its menu
        /// item does, and returns the texts of the message boxes it showed, closing them.
        /// </summary>
        static List<string> Click(Form form, string handler, params string[] fields)
        {
            // Fields come in name/text pairs, so an odd count throws IndexOutOfRangeException. A
            // misspelt field name makes GetField return null, and the line below then throws.
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            for (int i = 0; i < fields.Length; i += 2)
                ((TextBox)form.GetType().GetField(fields[i], flags).GetValue(form)).Text = fields[i + 1];

            List<string> shown = new List<string>();
            // A Windows Forms timer ticks through the message loop, which keeps running inside a
            // modal message box. Its Tick handler can therefore close a box and let the menu
            // handler go on. Boxes opened after the handler returns are not seen, because the
            // timer is disposed by then.
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    // The open forms are copied first because closing a box removes it from
                    // Application.OpenForms while it would still be enumerated.
                    Form[] open = new Form[Application.OpenForms.Count];
                    ((ICollection)Application.OpenForms).CopyTo(open, 0);
                    // Message boxes are recognised by the internal type name and the private text
                    // field that the WinForms implementation in use gives them.
                    foreach (Form box in open)
                        if (box.GetType().Name == "MessageBoxForm")
                        {
                            shown.Add((string)box.GetType().GetField("msgbox_text", flags).GetValue(box));
                            box.Close();
                        }
                };
                timer.Start();
                // The handler gets a null sender and EventArgs.Empty, as from a menu click. An
                // exception it throws reaches the test wrapped in TargetInvocationException.
                form.GetType().GetMethod(handler, flags).Invoke(form, new object[] { null, EventArgs.Empty });
            }
            return shown;
        }

        [Fact]
        public void RegisterCreatesTheAccountAndStoresIt()
        {
            // The name and password contain '+', '&' and '%', which carry meaning in URLs and form
            // data, so the asserts below check that they reach the server unchanged.
            using (RegisterForm form = new RegisterForm())
                Assert.Empty(Click(form, "registerMenu_Click", "txtEmail", "new+1@example.com", "txtPassword", "p&w 1%"));

            Assert.Equal("new+1@example.com", m_settings.UserName);
            Assert.Equal("p&w 1%", m_settings.UserPassword);
            Assert.Equal("p&w 1%", m_feeds.GetPassword("new+1@example.com"));
            // The server's thread adds to Requests, hence the lock. Each entry reads as method,
            // URL and status code.
            lock (m_server.Requests)
                Assert.Contains("POST https://" + Stubs.Server.FeedServer.HOST + "/Subscription/RegisterUser 200", m_server.Requests);
        }

        [Fact]
        public void RegisterRefusesAnEmptyPasswordAndAnExistingName()
        {
            using (RegisterForm form = new RegisterForm())
            {
                // An empty password is refused with a message before anything is sent, so no
                // account appears. An existing name gets the server's refusal. Neither attempt
                // changes the stored password or the server's password.
                Assert.Equal(new[] { "Укажите e-mail и пароль." }, Click(form, "registerMenu_Click", "txtEmail", "empty@example.com", "txtPassword", ""));
                Assert.Null(m_feeds.GetPassword("empty@example.com"));

                Assert.StartsWith("Доступ запрещен", Assert.Single(Click(form, "registerMenu_Click", "txtEmail", ServerFixture.User, "txtPassword", "other")));
            }
            Assert.Equal(ServerFixture.Password, m_settings.UserPassword);
            Assert.Equal(ServerFixture.Password, m_feeds.GetPassword(ServerFixture.User));
        }

        [Fact]
        public void SaveStoresCredentialsWithoutRegistering()
        {
            // saveMenu_Click writes only to the local settings, so afterwards the server has no
            // account for this name.
            using (RegisterForm form = new RegisterForm())
                Assert.Empty(Click(form, "saveMenu_Click", "txtEmail", "known@example.com", "txtPassword", "pw2"));

            Assert.Equal("known@example.com", m_settings.UserName);
            Assert.Equal("pw2", m_settings.UserPassword);
            Assert.Null(m_feeds.GetPassword("known@example.com"));
        }

        [Fact]
        public void RestoreShowsTheStoredUserAndReportsTheMail()
        {
            using (RegisterForm form = new RegisterForm())
            {
                // The form is filled from Settings when it is made, so the e-mail box already
                // holds the fixture user and restore runs without any field being typed.
                Assert.Equal(ServerFixture.User, ((TextBox)typeof(RegisterForm).GetField("txtEmail", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text);
                Assert.Equal(new[] { "Пароль отправлен на " + ServerFixture.User + "." }, Click(form, "restoreMenu_Click"));
            }
        }

        [Fact]
        public void ChangePasswordNeedsTwoEqualPasswordsAndChangesItOnTheServer()
        {
            try
            {
                // The first click gives two different passwords and changes nothing. The second
                // changes the password both in Settings and on the server. The finally block sets
                // the server password back, since Dispose resets only Settings.
                using (ChangePasswordForm form = new ChangePasswordForm())
                {
                    Assert.Equal(new[] { "Пароли не совпадают." }, Click(form, "changeMenu_Click", "txtNewPwd1", "a1", "txtNewPwd2", "a2"));
                    Assert.Equal(new[] { "Пароль успешно изменен." }, Click(form, "changeMenu_Click", "txtNewPwd1", "new/pass?1", "txtNewPwd2", "new/pass?1"));
                }
                Assert.Equal("new/pass?1", m_settings.UserPassword);
                Assert.Equal("new/pass?1", m_feeds.GetPassword(ServerFixture.User));
            }
            finally
            {
                SubscriptionService.getInstance().pwdChange(ServerFixture.Password);
            }
        }

        [Fact]
        public void RequestsStillGoThroughAfterCancelsThatAbortedThemMidway()
        {
            // Forty start/cancel rounds with delays of 0 to 19 ms abort requests at different
            // stages. The seed of 1 gives every run the same delays. The final request, with a
            // 3000 ms timeout, must still get 200 OK, so this fails if a cancelled request leaves
            // behind anything that blocks later ones.
            string url = CommunicationService.PROTOCOL + CommunicationService.SERVER_NAME + "/subscription/myfeeds/news";
            LORROLIO.Services.AsyncAction action = new LORROLIO.Services.AsyncAction(
                a => new CommunicationService().GETRequest(url, ServerFixture.User, ServerFixture.Password, null));
            Random random = new Random(1);
            for (int i = 0; i < 40; i++)
            {
                action.start();
                System.Threading.Thread.Sleep(random.Next(20));
                action.cancel();
            }
            Assert.Equal(System.Net.HttpStatusCode.OK, new CommunicationService().GETRequest(url, ServerFixture.User, ServerFixture.Password, null, 3000));
        }

        [Fact]
        public void ARequestGivesUpAfterItsTimeout()
        {
            // The listener takes connections on a free port (port 0 lets the system pick one) but
            // never answers. With the default proxy pointed at it, the request hangs until its
            // 1000 ms timeout. The 10 second bound checks that this timeout, not a longer one,
            // ended the request.
            System.Net.Sockets.TcpListener silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("127.0.0.1", ((System.Net.IPEndPoint)silent.LocalEndpoint).Port);
            DateTime start = DateTime.Now;
            try
            {
                System.Net.WebException e = Assert.Throws<System.Net.WebException>(() => new CommunicationService().GETRequest(
                    CommunicationService.PROTOCOL + CommunicationService.SERVER_NAME + "/subscription/myfeeds/news", ServerFixture.User, ServerFixture.Password, null, 1000));
                Assert.Equal(System.Net.WebExceptionStatus.Timeout, e.Status);
            }
            finally
            {
                // The proxy is put back even when an assertion fails, so the other tests reach the
                // server again.
                System.Net.WebRequest.DefaultWebProxy = proxy;
                silent.Stop();
            }
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(10));
        }
    }
}
