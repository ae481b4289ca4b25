/*
 * Checks that LorrolioForm shows the banner the advertising service loads from the test server
 * when a user is set. It also checks that the form opens with no banner and no message when there
 * is no user or the server can't be reached, and checks the About box text. Counting the requests
 * by path tells whether the server was asked at all.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using LORROLIO.Controllers;
using LORROLIO.Services;
using LORROLIO.UIControls;
using LORROLIO.Utils;

namespace LORROLIO.Tests
{
    [Collection("Server")]
    public class AdvertisingTests
    {
        readonly ServerFixture m_fx;
        public AdvertisingTests(ServerFixture fx) { m_fx = fx; }

        /// <summary>Shows a form with a banner panel, waits, and returns its banner bar.</summary>
        static Control ShowBanner(LorrolioForm form, int ms)
        {
            // The bar is the banner panel's first child. Messages are pumped with DoEvents while
            // waiting, so work handed to the UI thread can make the bar visible. The bar is
            // returned even if it never became visible, for the tests that expect it hidden.
            form.Show();
            Control bar = form.Controls.OfType<LorrolioAdvertisingPnel>().Single().Controls[0];
            Wait.Until(() => { Application.DoEvents(); return bar.Visible; }, ms);
            return bar;
        }

        /// <summary>
        /// The server's thread adds to Requests, so they are counted under its lock.
        /// </summary>
        int Requests(string path)
        {
            lock (m_fx.Server.Requests)
                return m_fx.Server.Requests.Count(r => r.Contains(path));
        }

        [Fact]
        public void FormWithUser_ShowsTheServersBanner()
        {
            // The banner may come before the form is shown: it still reaches the form.
            int images = Requests("/advertising/image/");
            LorrolioForm form = new LorrolioForm();
            // Waiting for the image request and then a further 300 ms lets the banner arrive
            // before the form is shown.
            Wait.Until(() => Requests("/advertising/image/") > images, 10000);
            Thread.Sleep(300);
            Control bar = ShowBanner(form, 10000);
            AdvertisingService service = AdvertisingService.getInstance();
            Assert.True(bar.Visible);
            Assert.Equal(service.getImg().Size, bar.Size);
            Assert.StartsWith("http://www.feeds-portal.example/promo/", service.getImgUrl());
            form.Close();
        }

        [Fact]
        public void NoUserOrNoServer_FormOpensWithoutBannerOrMessage()
        {
            int before = Requests("/advertising/banner");
            // With no user name no banner request is made at all, which the counts before and
            // after prove. The name is put back before that check.
            Settings.getSettings().UserName = null;
            LorrolioForm form = new LorrolioForm();
            Assert.False(ShowBanner(form, 1000).Visible);
            form.Close();
            Settings.getSettings().UserName = ServerFixture.User;
            Assert.Equal(before, Requests("/advertising/banner"));

            // A port is taken and freed at once, so connections through it are refused and every
            // request fails quickly. The form must still open, with the bar hidden and no dialog
            // shown.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            try
            {
                form = new LorrolioForm();
                Assert.False(ShowBanner(form, 2000).Visible);
                Assert.Null(Dialog.Next(500));
                form.Close();
            }
            finally
            {
                // All traffic reaches the test server through this proxy, so the proxy is pointed
                // back at it even when an assertion fails.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", m_fx.Server.Port);
            }
        }

        [Fact]
        public void About_ShowsNameAndVersion()
        {
            Assert.Equal("LORROLIO\nВерсия 2.0.30", Dialog.During(() => new AboutComponent().run()));
        }
    }
}
