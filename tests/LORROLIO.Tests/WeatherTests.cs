/*
 * Drives the weather service, its forms, its storage and its XML readers against the shared test
 * server. Ui.Run starts background work and pumps window messages until a condition holds, failing
 * on any exception the service reports. Ui.Field and Ui.Call reach the private controls and
 * handlers of forms. The constructor deletes every stored site so each test starts empty, and
 * Search and Add wrap the service's asynchronous search and add, waiting for their events. The
 * last facts feed crafted replies straight to the serializers and exercise storage directly,
 * without the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using LORROLIO.Communications;
using LORROLIO.Forms;
using LORROLIO.Models;
using LORROLIO.Services;
using LORROLIO.Storage;
using LORROLIO.UIControls;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Utils;
using Fluid.Controls;

namespace LORROLIO.Tests
{
    /// <summary>
    /// Waiting for background work while pumping window messages (form handlers Invoke), and
    /// reaching the private parts of forms.
    /// </summary>
    static class Ui
    {
        /// <summary>Starts the work and waits for done(); fails on an error the service reports.</summary>
        public static void Run(IAsyncService service, Action start, Func<bool> done)
        {
            Exception error = null;
            // Keeps the last reported exception; a status that carries one ends the wait early.
            AsyncServiceDelegate onStatus = (s, st) => { if (st.Exception != null) error = st.Exception; };
            service.AsyncStatusChanged += onStatus;
            try
            {
                start();
                DateTime end = DateTime.Now.AddSeconds(30);
                while (!done() && error == null && DateTime.Now < end)
                {
                    // Form handlers Invoke onto this thread, so without DoEvents their work would
                    // never run and the wait would hit the 30 s limit.
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
            finally
            {
                // Unhooked even when start throws, so no handler stays attached to the singleton
                // service.
                service.AsyncStatusChanged -= onStatus;
            }
            // The error is asserted before done, so a failed request reports its exception rather
            // than "timed out".
            Assert.Null(error);
            Assert.True(done(), "timed out");
        }

        public static T Field<T>(object o, string name)
        {
            // A wrong name makes GetField return null and this line throw NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        public static void Call(object o, string name, params object[] args)
        {
            // The arguments must match the handler's parameters; Invoke wraps any exception the
            // handler throws in TargetInvocationException.
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }
    }

    [Collection("Server")]
    public class WeatherTests
    {
        WeatherService svc = WeatherService.getInstance();

        public WeatherTests(ServerFixture fixture)
        {
            // Clears sites left by earlier tests, so counts in each test start from zero.
            foreach (Site s in svc.Sites)
                svc.deleteSite(s.Id);
        }

        List<Site> Search(string name)
        {
            List<Site> found = null;
            // An empty list still sets found, so a search that matches nothing ends the wait
            // instead of timing out.
            SimpleDelegate h = () => found = svc.FoundSites;
            svc.OnCitiesFound += h;
            try { Ui.Run(svc, () => svc.searchCityAsync(name), () => found != null); }
            finally { svc.OnCitiesFound -= h; }
            return found;
        }

        /// <summary>Adds the site as WeatherSearchForm does and waits for its forecast.</summary>
        Site Add(Site site)
        {
            bool updated = false;
            // Using |= means an update for another site cannot clear the flag; only this site's Id
            // ends the wait.
            WeatherUpdatedHandler h = (s, id) => updated |= id == site.Id;
            svc.OnWeatherUpdated += h;
            try { Ui.Run(svc, () => svc.addSiteAsync(site), () => updated); }
            finally { svc.OnWeatherUpdated -= h; }
            // Returns the service's own entry, looked up by Id, not the object passed in.
            return svc.Sites.Find(s => s.Id == site.Id);
        }

        [Fact]
        public void SearchAddsCitiesUntilTheAddRowHides()
        {
            // Registers before the first request, lists the matches, and a tap adds the city.
            Settings.getSettings().WeatherHash = "";
            // The hash was just emptied, so the first search has to register again; the assertion
            // below checks that a new hash was stored.
            WeatherSearchForm search = new WeatherSearchForm();
            search.Show();
            Ui.Field<TextBox>(search, "cityBox").Text = "Мос";
            FluidListBox found = Ui.Field<FluidListBox>(search, "m_list");
            Ui.Run(svc, () => Ui.Call(search, "searchMenu_Click", null, EventArgs.Empty), () => found.ItemCount > 0);
            Assert.False(String.IsNullOrEmpty(Settings.getSettings().WeatherHash));
            WeatherItem moscow = found.DataSource.Cast<WeatherItem>().First(i => i.Title == "Москва");
            bool updated = false;
            WeatherUpdatedHandler h = (s, id) => updated = true;
            svc.OnWeatherUpdated += h;
            // The item tap adds the city and closes the form; the wait ends on the first forecast
            // update.
            try { Ui.Run(svc, () => Ui.Call(search, "list_ItemClick", null, new ListBoxItemEventArgs(moscow, 0)), () => updated); }
            finally { svc.OnWeatherUpdated -= h; }
            Assert.True(search.IsDisposed);

            Site added = Assert.Single(svc.Sites);
            // Sites from a cities reply carry the fixed Updated value checked in the last tests; a
            // different year shows that a forecast was stored.
            Assert.NotEqual(1800, added.Updated.Year);
            Assert.NotNull(WeatherUtils.getNearestWeather(svc.GetWeatherForSite(added)));

            // A Latin name, then the rest up to five; a name that matches nothing gives no cities.
            Add(Search("Saint")[0]);
            Assert.Empty(Search("Qqq"));
            // An empty name lists cities; sites are added until five are held.
            foreach (Site s in Search(""))
                if (svc.Sites.Count < 5) Add(s);

            WeatherForm form = new WeatherForm();
            form.Show();
            FluidListBox list = Ui.Field<FluidListBox>(form, "m_list");
            // With five sites there is no "Добавить" row; deleting one brings it back as the last
            // item, index 4.
            Assert.Equal(5, list.ItemCount);
            WeatherItem first = (WeatherItem)list.GetItem(0);
            Assert.Equal("Москва", first.Title);
            Assert.StartsWith("Обновлено", first.Updated);
            // The first row must carry a temperature other than float.MinValue.
            Assert.NotEqual(float.MinValue, first.Temperature);

            // The context menu's Удалить brings the "Добавить" row back.
            list.SelectedItemIndex = 0;
            Ui.Call(form, "deleteItem_Click", null, EventArgs.Empty);
            Assert.Equal("Добавить", ((WeatherItem)list.GetItem(4)).Title);
            form.Close();
        }

        [Fact]
        public void SiteFormShowsThePointsAndRefreshesOneOrAllCities()
        {
            Site moscow = Add(Search("Мос")[0]);
            Site second = Add(Search("Saint")[0]);

            WeatherSiteForm form = new WeatherSiteForm(moscow);
            form.Show();
            Panel panel = Ui.Field<Panel>(form, "panel");
            // One WeatherBar per forecast point of the site, plus a single reference bar.
            Assert.Equal(svc.GetWeatherForSite(moscow).Count, panel.Controls.OfType<WeatherBar>().Count());
            Assert.Single(panel.Controls.OfType<WeatherReferenceBar>());

            List<string> updated = new List<string>();
            WeatherUpdatedHandler h = (s, id) => { lock (updated) updated.Add(id); };
            svc.OnWeatherUpdated += h;
            try
            {
                // The form's update refreshes only this site; the wait ends on its id.
                Ui.Run(svc, () => Ui.Call(form, "updateMenu_Click", null, EventArgs.Empty), () => updated.Contains(moscow.Id));
                form.Close();

                updated.Clear();
                // update refreshes every site, so both ids must be reported.
                Ui.Run(svc, svc.update, () => updated.Contains(moscow.Id) && updated.Contains(second.Id));
            }
            finally { svc.OnWeatherUpdated -= h; }

            // Cancelled right away, the update of all ends at once; the aborted worker still
            // reports its own end, which is awaited so that it reaches no later test.
            int ends = 0;
            // Ends are raised on worker threads, hence Interlocked; only AsyncAction senders
            // reporting idle are counted.
            AsyncServiceDelegate onEnd = (s, st) => { if (s is AsyncAction && !st.isInProcess) Interlocked.Increment(ref ends); };
            svc.AsyncStatusChanged += onEnd;
            svc.updateSitesAsync();
            svc.cancelUpdateSites();
            // Cancelling leaves the service idle at once, before any worker has reported its end.
            Assert.False(svc.getStatus().isInProcess);
            SpinWait.SpinUntil(() => ends >= 2, 2000);
            svc.AsyncStatusChanged -= onEnd;

            svc.deleteSite(moscow.Id);
            Assert.Equal(new[] { second.Id }, svc.Sites.Select(s => s.Id));
            // Deleting a site also drops its forecast.
            Assert.Null(svc.GetWeatherForSite(moscow));
        }

        [Fact]
        public void StorageKeepsSitesInOrderAndPointsPerSite()
        {
            DateTime updated = new DateTime(2024, 5, 1, 10, 30, 0);
            WeatherStorage.saveSites(new List<Site> {
                new Site("2", "Б", "Россия", null, "Область", updated),
                new Site("1", "А", "Россия", "Район", "", new DateTime(1800, 1, 1)) });
            WeatherStorage.saveWeatherPoints("2", new List<Weather> {
                new Weather { Date = updated, Temperature = -3.5f, Pressure = 745, WindDirection = 4, PartOfDay = 2 } });

            List<Site> sites = WeatherStorage.loadSites();
            // Sites come back in saved order, not sorted by id; the fourth constructor argument
            // becomes Area and the fifth Region.
            Assert.Equal(new[] { "2", "1" }, sites.Select(s => s.Id));
            Assert.Equal("Область", sites[0].Region);
            Assert.Equal("Район", sites[1].Area);
            Assert.Equal(updated, sites[0].Updated);
            Weather w = Assert.Single(WeatherStorage.loadWeatherPoints("2"));
            Assert.Equal(-3.5f, w.Temperature);
            Assert.Equal(745, w.Pressure);

            WeatherStorage.deleteSite("2");
            Assert.Equal(new[] { "1" }, WeatherStorage.loadSites().Select(s => s.Id));
            // A site with no stored points gives null, not an empty list.
            Assert.Null(WeatherStorage.loadWeatherPoints("2"));
            // Writes the service's current sites back, so storage again matches the service for
            // later tests.
            WeatherStorage.saveSites(svc.Sites);
        }

        [Fact]
        public void CitiesReplyGivesSitesNotYetUpdated()
        {
            string reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?><cities>" +
                "<city id=\"27612\" name=\"Москва\" country=\"Россия\" area=\"\" region=\"Московская область\"/>" +
                "<city id=\"99\" name=\"Мосальск\" country=\"Россия\" area=\"Мосальский район\" region=\"Калужская область\"/></cities>";
            List<Site> sites = (List<Site>)new SiteXMLSerializer().deserialize(
                new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(reply)));

            Assert.Equal(new[] { "27612", "99" }, sites.Select(s => s.Id));
            Assert.Equal("Россия", sites[1].Country);
            Assert.Equal("Мосальский район", sites[1].Area);
            Assert.Equal("Калужская область", sites[1].Region);
            // Every site read from a cities reply starts with this fixed Updated value, since no
            // forecast has come in yet.
            Assert.Equal(new DateTime(1800, 1, 1), sites[0].Updated);
        }

        [Fact]
        public void ForecastReplyWithFractionsIsReadUnderACommaDecimalSetting()
        {
            string reply = "<response><location id=\"27612\" name=\"Москва\"><fact valid=\"2024-05-01T14:00:00\" tod=\"2\">" +
                "<values t=\"-1.5\" p=\"745\" hum=\"60\" ws=\"2.5\" wd=\"4\" cl=\"1\" pt=\"1\" pr=\"1\" /></fact></location></response>";
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // ru-RU uses a comma as its decimal separator, so the assertion holds only if the
            // reader parses "-1.5" and "2.5" independently of the current culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                Weather w = ((List<Weather>)new WeatherXMLSerializer().deserialize(
                    new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(reply)))).Single();
                // The t attribute maps to Temperature and ws to WindSpeed.
                Assert.Equal(new[] { -1.5f, 2.5f }, new[] { w.Temperature, w.WindSpeed });
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
