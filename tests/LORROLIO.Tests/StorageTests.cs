/*
 * Round-trips data through the program's storage classes (Settings, NewsChannelStorage,
 * AfishaStorage, CurrencyStorage and WeatherStorage) against the local SQL CE database. The tests
 * check what comes back truncated, converted, ordered or null. Each test saves rows under its own
 * ids and then deletes them, or restores the values it found, so rows kept by other tests or
 * earlier runs do not matter. One test drops the feeds table and recreates it in an older shape to
 * check that loadFeeds adds the missing is_search column.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using Xunit;
using LORROLIO.Models;
using LORROLIO.Storage;
using LORROLIO.Utils;

namespace LORROLIO.Tests
{
    /// <summary>
    /// Local storage through the program's storage classes and the SQL CE stand-in. Each test uses
    /// its own ids, so rows other tests keep in the shared database do not matter.
    /// </summary>
    public class StorageTests
    {
        /// <summary>
        /// The updated time is always the published time plus one minute. Author and content type
        /// are null so the tests can check that nulls survive a save.
        /// </summary>
        static Entry entry(string id, string feedId, DateTime published, bool read, string content)
        {
            Entry e = new Entry();
            e.m_id = id; e.m_feedId = feedId; e.m_title = "title " + id; e.m_content = content;
            e.m_contentType = null; e.m_author = null; e.m_link_Self = "http://self/" + id; e.m_link_Alt = "http://alt/" + id;
            e.m_published = published; e.m_updated = published.AddMinutes(1); e.m_read = read;
            return e;
        }

        [Fact]
        public void SettingsRoundTrip()
        {
            Settings s = Settings.getSettings();
            int maxNews = s.MaxNewsOnChannel;
            Assert.True(maxNews > 0);
            try
            {
                s.MaxNewsOnChannel = 35;
                s.UpdateInterval = TimeSpan.FromHours(1);
                s.UpdateLast = new DateTime(2011, 5, 6, 7, 8, 9);
                s.TwitterKeyToken = "token";
                Assert.Equal(35, s.MaxNewsOnChannel);
                Assert.Equal(TimeSpan.FromHours(1), s.UpdateInterval);
                Assert.Equal(new DateTime(2011, 5, 6, 7, 8, 9), s.UpdateLast);
                // TwitterKeyToken is stored under the empty first key as "twitter_key_token";
                // setting it to null reads back as null.
                Assert.Equal("token", SQLSettingsDataAccess.getInstance().getObject("", "twitter_key_token"));
                s.TwitterKeyToken = null;
                Assert.Null(s.TwitterKeyToken);
            }
            finally
            {
                s.MaxNewsOnChannel = maxNews;
            }
        }

        [Fact]
        public void NewsFeedsAndEntriesRoundTrip()
        {
            // The 890 ms part checks that a feed's updated time keeps its milliseconds.
            DateTime updated = new DateTime(2012, 3, 4, 5, 6, 7, 890);
            Feed feed = new Feed("st-news", "Канал");
            feed.setUpdated(updated);
            feed.setIsSearch(true);
            Feed[] kept = NewsChannelStorage.loadFeeds();
            List<Feed> all = new List<Feed>(kept);
            all.Add(feed);
            // saveFeeds casts count(*) from ExecuteScalar to int for each feed.
            NewsChannelStorage.saveFeeds(all.ToArray());

            DateTime t = new DateTime(2012, 1, 1, 10, 0, 0).AddTicks(1234567);
            // 70000 characters load back as exactly 60000: the first 59997 characters followed by
            // "...".
            NewsChannelStorage.saveFeedContent(new Entry[] {
                entry("st-n1", "st-news", t, true, "short"),
                entry("st-n2", "st-news", t.AddHours(1), false, new string('ж', 70000)) });

            Feed loaded = Array.Find(NewsChannelStorage.loadFeeds(), f => f.getId() == "st-news");
            Assert.Equal("Канал", loaded.getTitle());
            Assert.Equal(updated, loaded.getUpdated());
            Assert.True(loaded.getIsSearch());
            // Of the two entries, only st-n1 was saved as read, so one is unread.
            Assert.Equal(2, loaded.getCount());
            Assert.Equal(1, loaded.getUnreaded());

            Entry[] entries = NewsChannelStorage.loadFeedContent("st-news");
            // Entries load newest published first.
            Assert.Equal(new[] { "st-n2", "st-n1" }, Array.ConvertAll(entries, e => e.m_id));
            Assert.Equal(t.AddHours(1), entries[0].m_published);
            Assert.Equal(60000, entries[0].m_content.Length);
            Assert.EndsWith("ж...", entries[0].m_content);
            Assert.Null(entries[0].m_author);
            Assert.Null(entries[0].m_contentType);
            Assert.True(entries[1].m_read);

            NewsChannelStorage.deleteEntry("st-n1");
            Assert.Single(NewsChannelStorage.loadFeedContent("st-news"));
            // Deleting the feed also removes its remaining entry.
            NewsChannelStorage.deleteFeed("st-news");
            Assert.Empty(NewsChannelStorage.loadFeedContent("st-news"));
            Assert.Equal(kept.Length, NewsChannelStorage.loadFeeds().Length);
        }

        [Fact]
        public void FeedsTableWithoutIsSearchGetsTheColumn()
        {
            Feed[] kept = NewsChannelStorage.loadFeeds();
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                connection.Open();
                new SqlCeCommand("DROP TABLE feeds", connection).ExecuteNonQuery();
                new SqlCeCommand("CREATE TABLE feeds (id NVARCHAR(256) NOT NULL PRIMARY KEY, title NVARCHAR(1024), updated DATETIME)", connection).ExecuteNonQuery();
                SqlCeCommand cmd = new SqlCeCommand("INSERT INTO feeds VALUES(@Id, @Title, @Updated)", connection);
                cmd.Parameters.AddWithValue("@Id", "st-old");
                cmd.Parameters.AddWithValue("@Title", "old");
                cmd.Parameters.AddWithValue("@Updated", new DateTime(1800, 1, 1));
                cmd.ExecuteNonQuery();
            }

            // The first read adds is_search; the old row reads as no search feed.
            Feed[] feeds = NewsChannelStorage.loadFeeds();
            Assert.Equal("st-old", feeds[0].getId());
            Assert.False(feeds[0].getIsSearch());

            List<Feed> all = new List<Feed>(kept);
            all.Add(feeds[0]);
            all[all.Count - 1].setIsSearch(true);
            NewsChannelStorage.saveFeeds(all.ToArray());
            Assert.True(Array.Find(NewsChannelStorage.loadFeeds(), f => f.getId() == "st-old").getIsSearch());

            NewsChannelStorage.deleteFeed("st-old");
            Assert.Equal(kept.Length, NewsChannelStorage.loadFeeds().Length);
        }

        [Fact]
        public void AfishaContentIsCutToItsParameterSize()
        {
            // Clears anything a failed earlier run left behind under this id.
            AfishaStorage.deleteFeed("st-afisha");
            Assert.Empty(AfishaStorage.loadFeedContent("st-afisha"));
            DateTime t = new DateTime(2013, 2, 3, 4, 5, 6);
            AfishaStorage.saveFeedContent(new Entry[] {
                entry("st-a2", "st-afisha", t.AddDays(1), false, new string('x', 25000)),
                entry("st-a1", "st-afisha", t, false, "short") });

            Entry[] entries = AfishaStorage.loadFeedContent("st-afisha");
            // Afisha entries load oldest published first, the reverse of news entries, whatever
            // order they were saved in.
            Assert.Equal(new[] { "st-a1", "st-a2" }, Array.ConvertAll(entries, e => e.m_id));
            // 25000 characters come back as exactly 20000; unlike news content, no "..." is
            // counted here.
            Assert.Equal(20000, entries[1].m_content.Length);
            AfishaStorage.deleteFeed("st-afisha");
            Assert.Empty(AfishaStorage.loadFeedContent("st-afisha"));
        }

        [Fact]
        public void CurrencyRatesKeepFloatsAndDates()
        {
            CurrencyRate[] kept = CurrencyStorage.loadCurrencyRates();
            DateTime date = new DateTime(2014, 7, 8);
            try
            {
                // The assertions compare floats exactly, so the stored values must come back
                // without any rounding. JPY uses a nominal of 100.
                CurrencyStorage.saveCurrencyRates(new CurrencyRate[] { new CurrencyRate("USD", 31.4159f, date, 1f), new CurrencyRate("JPY", 0.2875f, date, 100f) });
                CurrencyRate[] rates = CurrencyStorage.loadCurrencyRates();
                Assert.Equal(31.4159f, rates[0].rate);
                Assert.Equal(100f, rates[1].nominal);
                Assert.Equal(date, rates[1].date);
            }
            finally
            {
                // The rates found at the start are written back only if there were any.
                if (kept != null)
                    CurrencyStorage.saveCurrencyRates(kept);
            }
        }

        [Fact]
        public void WeatherSitesAndPointsRoundTripAndDeleteTogether()
        {
            // Clears leftovers from an earlier run before the sites are counted.
            WeatherStorage.deleteSite("st-1");
            WeatherStorage.deleteSite("st-2");
            // loadSites can return null when there are no sites, so null counts as empty.
            List<Site> kept = WeatherStorage.loadSites() ?? new List<Site>();
            DateTime updated = new DateTime(2015, 1, 2, 3, 4, 5);
            List<Site> sites = new List<Site>(kept);
            sites.Add(new Site("st-2", "Санкт-Петербург", "Россия", null, "Ленинградская", updated));
            sites.Add(new Site("st-1", "Москва", "Россия", "", "Москва", updated));
            WeatherStorage.saveSites(sites);
            Weather point = new Weather();
            point.Date = updated; point.Temperature = -12.5f; point.WindSpeed = 3.25f; point.Pressure = 745;
            WeatherStorage.saveWeatherPoints("st-2", new List<Weather> { point });
            WeatherStorage.saveWeatherPoints("st-1", new List<Weather> { new Weather(), new Weather() });

            List<Site> loaded = WeatherStorage.loadSites();
            // Sites load in saved order after the kept ones, which is why they are found by index
            // from kept.Count.
            Assert.Equal("st-2", loaded[kept.Count].Id);
            Assert.Equal("Санкт-Петербург", loaded[kept.Count].Name);
            Assert.Null(loaded[kept.Count].Area);
            Assert.Equal(updated, loaded[kept.Count + 1].Updated);
            Weather back = WeatherStorage.loadWeatherPoints("st-2")[0];
            Assert.Equal(-12.5f, back.Temperature);
            Assert.Equal(745, back.Pressure);
            Assert.Equal(updated, back.Date);

            WeatherStorage.deleteSite("st-2");
            // After a site is deleted, loading its points returns null rather than an empty list,
            // while the other site's two points remain.
            Assert.Null(WeatherStorage.loadWeatherPoints("st-2"));
            Assert.Equal(2, WeatherStorage.loadWeatherPoints("st-1").Count);
            WeatherStorage.deleteSite("st-1");
            Assert.Equal(kept.Count, (WeatherStorage.loadSites() ?? new List<Site>()).Count);
        }
    }
}
