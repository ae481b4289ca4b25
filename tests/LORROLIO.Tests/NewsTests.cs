/*
 * Tests the news and afisha channel services against the feed data of the test server. It covers
 * syncing the subscription list, fetching and merging channel entries, read marks and counts,
 * moving between entries, removing channels, search channels and the XML serializers. xUnit builds
 * a new instance for each test, so the constructor empties the subscriptions on the server and the
 * channels on the device every time. Run waits for a background action's end status and fails on a
 * 30 second timeout or a reported exception. Counts and MyIds turn channel lists into strings that
 * are easy to compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using LORROLIO.Communications;
using LORROLIO.Forms;
using LORROLIO.Models;
using LORROLIO.Services;
using LORROLIO.Storage;
using LORROLIO.UIControls.FluidItems;
using LORROLIO.Utils;
using Fluid.Controls;

namespace LORROLIO.Tests
{
    [Collection("Server")]
    public class NewsTests
    {
        ServerFixture fixture;
        NewsChannelService news = NewsChannelService.getInstance();
        AfishaService afisha = AfishaService.getInstance();
        SubscriptionService subs = SubscriptionService.getInstance();

        /// <summary>Each test starts with no subscriptions, neither on the server nor on the device.</summary>
        public NewsTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            // The three categories cover every subscription the server holds for the user. The
            // local feeds of both services are deleted next, and each service is then asked for
            // its list once storage is empty.
            foreach (string category in new[] { "news", "search", "afisha" })
                foreach (Collection c in subs.myFeeds(category))
                    subs.unsubscribe(c.m_feedId);
            foreach (Feed f in NewsChannelStorage.loadFeeds())
                NewsChannelStorage.deleteFeed(f.getId());
            foreach (Feed f in AfishaStorage.loadFeeds())
                AfishaStorage.deleteFeed(f.getId());
            news.getMyChannels();
            afisha.getMyChannels();
        }

        /// <summary>Starts a background action of the service and waits for it to end without error.</summary>
        static void Run(IAsyncService service, Action start)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            // Only the end status of an AsyncAction counts; events from other senders and
            // in-progress reports are ignored. The handler is removed in finally, so late events
            // cannot reach the next test.
            AsyncServiceDelegate onStatus = (sender, st) =>
            {
                if (sender is AsyncAction && !st.isInProcess) { error = st.Exception; done.Set(); }
            };
            service.AsyncStatusChanged += onStatus;
            try
            {
                start();
                Assert.True(done.WaitOne(30000), "timed out");
            }
            finally { service.AsyncStatusChanged -= onStatus; }
            Assert.Null(error);
        }

        static Workspace[] Subscribable(IRSSService service, string category)
        {
            // A background action fetches the category first; getSubscribeCategory then returns
            // what it loaded.
            Run((IAsyncService)service, () => service.updateSubscribeCategory(category));
            return service.getSubscribeCategory();
        }

        /// <summary>The "unread/total" text of a channel row, or null when the channel is not listed.</summary>
        static string Counts(IRSSService service, string id)
        {
            // Counts read as unread/total: "1/2" means one of two entries is unread.
            Feed f = service.getMyChannels().FirstOrDefault(x => x.getId() == id);
            return f == null ? null : f.getUnreaded() + "/" + f.getCount();
        }

        static object Private(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        static string[] Ids(IEnumerable<Entry> entries) { return entries.Select(e => e.m_id).ToArray(); }
        static string[] Ids(IEnumerable<Collection> cs) { return cs.Select(c => c.m_feedId).ToArray(); }
        /// <summary>
        /// MyIds sorts, so its asserts ignore the order of the channel list; the Ids overloads keep
        /// the order they are given.
        /// </summary>
        static string[] MyIds(IRSSService s) { return s.getMyChannels().Select(f => f.getId()).OrderBy(x => x).ToArray(); }

        [Fact]
        public void NewsUpdateSyncsTheListAndFetchesEachChannel()
        {
            subs.subscribe("101");
            subs.subscribe("104");
            // Отменить обновление: the action stops and reports once that nothing runs.
            int ends = 0;
            AsyncServiceDelegate onEnd = (s, st) => { if (s is AsyncAction && !st.isInProcess) Interlocked.Increment(ref ends); };
            news.AsyncStatusChanged += onEnd;
            news.updateMyChannelsAsync();
            // The worker thread is read from private fields. It may be null if the action has
            // already ended, which the assert accepts.
            Thread worker = (Thread)Private(Private(news, "UpdateMyChannelsAction"), "_thread");
            news.cancelUpdateMyChannels();
            Assert.True(worker == null || worker.Join(10000));
            news.AsyncStatusChanged -= onEnd;
            Assert.Equal(1, ends);
            Assert.False(news.getStatus().isInProcess);

            // A full update then fetches 101 and 104 with their 3 and 2 entries, kept in the
            // server's order.
            Run(news, news.updateMyChannelsAsync);
            Assert.Equal(new[] { "101", "104" }, MyIds(news));
            Assert.Equal("3/3", Counts(news, "101"));
            Assert.Equal("2/2", Counts(news, "104"));
            Assert.Equal(new[] { "1001", "1002", "1003" }, Ids(news.getFeedContent("101")));
        }

        [Fact]
        public void SubscribingFromAWorkspaceAddsTheChannelWithItsEntries()
        {
            // With nothing subscribed, the first workspace offers 101, 102 and 103. Once 102 is
            // subscribed, filterSubscribable leaves it out.
            Workspace[] ws = Subscribable(news, "news");
            Assert.Equal(new[] { "Россия", "Мир", "Спорт", "Технологии" }, ws.Select(w => w.Title));
            Collection[] offered = news.filterSubscribable(new List<Collection>(ws[0].feeds));
            Assert.Equal(new[] { "101", "102", "103" }, Ids(offered));

            string subscribed = null;
            FeedModifiedHandler onSubscribed = (s, id) => subscribed = id;
            news.OnFeedSubscribed += onSubscribed;
            // OnFeedSubscribed reports the new channel's id, and the channel's entries are already
            // present afterwards, all unread.
            try { Run(news, () => news.subscribeChannelAsync(offered[1].m_feedId, offered[1].m_title)); }
            finally { news.OnFeedSubscribed -= onSubscribed; }

            Assert.Equal("102", subscribed);
            Assert.Equal("Экономика", news.getMyChannels().Single().getTitle());
            Assert.Equal("3/3", Counts(news, "102"));
            Assert.Equal(new[] { "101", "103" }, Ids(news.filterSubscribable(new List<Collection>(ws[0].feeds))));
            Assert.Equal(new[] { "102" }, Ids(subs.myFeeds("news")));
        }

        [Fact]
        public void TrackingCreatesASearchChannelOfMatchingEntries()
        {
            string added = null;
            FeedModifiedHandler onSubscribed = (s, id) => added = id;
            news.OnFeedSubscribed += onSubscribed;
            // The search channel takes the words as its title and holds only the entry that
            // matches them.
            try { Run(news, () => news.subscribeSearchChannelAsync("Москве парк")); }
            finally { news.OnFeedSubscribed -= onSubscribed; }

            Feed f = news.getMyChannels().Single();
            Assert.Equal(added, f.getId());
            Assert.True(f.getIsSearch());
            Assert.Equal("Москве парк", f.getTitle());
            Assert.Equal(new[] { "В Москве открылся новый парк" }, news.getFeedContent(added).Select(e => e.m_title));
        }

        [Fact]
        public void ChannelEntriesAreMarkedReadRemovedUpdatedAndCounted()
        {
            subs.subscribe("105");
            Run(news, news.updateMyChannelsAsync);
            Entry[] e = news.getFeedContent("105");
            Assert.Equal(new[] { "1011", "1012" }, Ids(e));

            // Marking one of two entries read gives 1/2. Removing the other, unread entry then
            // leaves 0/1.
            news.setEntriesRead(e[0], null, true);                       // Прочитано
            Assert.Equal("1/2", Counts(news, "105"));
            news.removeEntry(e[1]);                                      // Удалить
            Assert.Equal("0/1", Counts(news, "105"));

            // AddEntry puts a new entry on the server and returns its id. The update brings it in
            // first and unread, while 1011 keeps its read mark.
            string fresh = fixture.Server.Feeds.AddEntry("105", "Вратарь продлил контракт", "<p>Контракт на два года.</p>");
            Feed feed = news.getMyChannels().Single();
            Run(news, () => news.updateChannelContentAsync(feed));      // Меню → Обновить
            e = news.getFeedContent("105");
            Assert.Equal(new[] { fresh, "1011" }, Ids(e));
            Assert.Equal(new[] { false, true }, e.Select(x => x.m_read));

            // Marking from the first entry to the last leaves none of the two unread.
            news.setEntriesRead(e[0], e[e.Length - 1], true);            // Отсюда прочитано все
            Assert.Equal("0/2", Counts(news, "105"));
        }

        [Fact]
        public void OpeningAnEntryMarksItReadAndWalksTheChannelInStoredOrder()
        {
            subs.subscribe("101");
            Run(news, news.updateMyChannelsAsync);
            Entry[] e = news.getFeedContent("101");

            // Only e[1] is marked. Next and previous follow the stored order and give null past
            // either end.
            news.setEntriesRead(e[1], null, true);                       // as EntityForm opens it
            Assert.Equal(new[] { false, true, false }, news.getFeedContent("101").Select(x => x.m_read));
            Assert.Equal("1003", news.getNextEntry(e[1]).m_id);
            Assert.Equal("1001", news.getPreviousEntry(e[1]).m_id);
            Assert.Null(news.getNextEntry(e[2]));
            Assert.Null(news.getPreviousEntry(e[0]));
            Assert.Equal("http://www.feeds-portal.example/item/1002", e[1].m_link_Alt);   // what Источник opens
        }

        [Fact]
        public void ChannelListContextMenuUpdatesMarksReadAndRemoves()
        {
            subs.subscribe("106");
            Run(news, news.updateMyChannelsAsync);
            // Channel 106 starts with two entries; the one added on the server makes three, all
            // unread until setFeedRead.
            fixture.Server.Feeds.AddEntry("106", "Тренер сборной назвал состав", "<p>В заявке 25 игроков.</p>");
            Run(news, () => news.updateChannelContentAsync(news.getMyChannels().Single()));   // Обновить канал
            Assert.Equal("3/3", Counts(news, "106"));
            news.setFeedRead("106");                                                          // Пометить как прочитанное
            Assert.Equal("0/3", Counts(news, "106"));

            string deleted = null;
            FeedModifiedHandler onDeleted = (s, id) => deleted = id;
            news.OnFeedDeleted += onDeleted;
            // Removing the channel raises OnFeedDeleted with its id and clears its entries and its
            // server subscription.
            try { Run(news, () => news.removeChannelAsync("106", "Хоккей")); }                // Удалить канал
            finally { news.OnFeedDeleted -= onDeleted; }
            Assert.Equal("106", deleted);
            Assert.Empty(news.getMyChannels());
            Assert.Empty(news.getFeedContent("106"));
            Assert.Empty(subs.myFeeds("news"));
        }

        [Fact]
        public void ARemovedChannelIsNotSavedBackByTheNextSubscribe()
        {
            // For each service: subscribe one channel, remove it, then subscribe another. The
            // removed channel must not come back when the later subscribe saves the channel list.
            foreach (string[] c in new[] { new[] { "news", "106", "101" }, new[] { "afisha", "203", "204" } })
            {
                IRSSService s = c[0] == "news" ? (IRSSService)news : afisha;
                Run((IAsyncService)s, () => s.subscribeChannelAsync(c[1], "Удаляемый"));
                Run((IAsyncService)s, () => s.removeChannelAsync(c[1], "Удаляемый"));
                Run((IAsyncService)s, () => s.subscribeChannelAsync(c[2], "Новый"));
                Assert.Equal(new[] { c[2] }, MyIds(s));
            }
        }

        [Fact]
        public void AfishaListsSubscribesAndReadsItsChannels()
        {
            Workspace[] ws = Subscribable(afisha, "afisha");
            Assert.Equal(new[] { "Кино", "Театр", "Концерты" }, ws.Select(w => w.Title));
            // Single: the theatre workspace offers exactly one channel, 203.
            Collection theatre = afisha.filterSubscribable(new List<Collection>(ws[1].feeds)).Single();
            Run(afisha, () => afisha.subscribeChannelAsync(theatre.m_feedId, theatre.m_title));
            Assert.Equal("2/2", Counts(afisha, "203"));

            Entry[] e = afisha.getFeedContent("203");                     // oldest first
            Assert.Equal(new[] { "2005", "2004" }, Ids(e));
            afisha.setEntriesRead(e[0], null, true);
            Assert.Equal("1/2", Counts(afisha, "203"));
            // Next follows the stored order, here from 2005 to 2004.
            Assert.Equal("2004", afisha.getNextEntry(e[0]).m_id);

            // The subscriptions are changed on the server directly. The next list sync drops 203
            // and adds 204 with its two entries.
            subs.subscribe("204");
            subs.unsubscribe("203");
            Run(afisha, afisha.updateMyChannelsAsync);
            Assert.Equal(new[] { "204" }, MyIds(afisha));
            Assert.Equal("2/2", Counts(afisha, "204"));
        }

        [Fact]
        public void ListSyncDropsWhatTheServerLostAddsWhatItGainedAndKeepsTheRest()
        {
            subs.subscribe("101");
            Run(news, news.updateMyChannelsAsync);
            news.setEntriesRead(news.getFeedContent("101")[0], null, true);
            // Channel 199 is saved only on the device, and getMyChannels is called so the service
            // sees it. 103 is subscribed only on the server. The sync must delete 199, add 103 and
            // keep 101 with its one read entry.
            NewsChannelStorage.saveFeeds(news.getMyChannels().Concat(new[] { new Feed("199", "Снятый канал") }).ToArray());
            news.getMyChannels();
            subs.subscribe("103");

            List<string> deleted = new List<string>();
            FeedModifiedHandler onDeleted = (s, id) => deleted.Add(id);
            news.OnFeedDeleted += onDeleted;
            try { Run(news, news.updateMyChannelsAsync); }
            finally { news.OnFeedDeleted -= onDeleted; }

            Assert.Equal(new[] { "199" }, deleted);                      // -1: only on the device
            Assert.Equal(new[] { "101", "103" }, MyIds(news));
            Assert.Equal("2/3", Counts(news, "101"));                   // 0: kept with its read mark
            Assert.Equal("2/2", Counts(news, "103"));                   // 1: new from the server
        }

        [Fact]
        public void ListSyncKeepsAtMostThreeSearchChannelsAndTheListDisablesTracking()
        {
            foreach (string words in new[] { "нефть", "ставку", "парк", "кубка" })
                Assert.Equal(true, subs.subscribeSearch(words)["Success"]);
            // The server accepted all four search subscriptions, yet the sync keeps only
            // MAX_SEARCH_NEWS of them on the device while the server still lists four.
            Run(news, news.updateMyChannelsAsync);
            Assert.Equal(NewsChannelService.MAX_SEARCH_NEWS, news.getMyChannels().Count(f => f.getIsSearch()));
            Assert.Equal(4, subs.myFeeds("search").Length);

            ChannelGroupForm form = new ChannelGroupForm("news");
            try
            {
                // With the limit reached, the form's tracking menu item is disabled, and the list
                // ends with the add-channel row. doClose is invoked as the form would close
                // itself, and Dispose runs in finally.
                Assert.False(((MenuItem)Private(form, "addTrackingItem")).Enabled);
                FluidListBox list = (FluidListBox)Private(form, "m_list");
                Assert.Equal("Добавить канал новостей", ((ChannelGroupItem)list.GetItem(list.ItemCount - 1)).Title);
                typeof(ChannelGroupForm).GetMethod("doClose", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
            }
            finally { form.Dispose(); }
        }

        [Fact]
        public void UpdateKeepsFreshEntriesFirstToppedUpFromStoredOnesToMaxNews()
        {
            int max = Settings.getSettings().MaxNewsOnChannel;
            // MaxNewsOnChannel is lowered to 4 and restored in finally. The server's 1015, 1016
            // and 1017 come first. The newer of the two stored entries, x1 (2 January against x2's
            // 1 January), fills the fourth place, and x2 is dropped.
            Settings.getSettings().MaxNewsOnChannel = 4;
            try
            {
                NewsChannelStorage.saveFeedContent(new[] { Stored("107", "x1", 2), Stored("107", "x2", 1) });
                Feed feed = new Feed("107", "Интернет и гаджеты");       // never updated: the top 4
                Run(news, () => news.updateChannelContentAsync(feed));
                Assert.Equal(new[] { "1015", "1016", "1017", "x1" }, Ids(news.getFeedContent("107")));

                // The next request starts an hour back and brings 1015 again: it is kept once, still read.
                news.setEntriesRead(news.getFeedContent("107")[0], null, true);
                Run(news, () => news.updateChannelContentAsync(feed));
                Entry[] e = news.getFeedContent("107");
                Assert.Equal(new[] { "1015", "1016", "1017", "x1" }, Ids(e));
                Assert.True(e[0].m_read);
            }
            finally
            {
                Settings.getSettings().MaxNewsOnChannel = max;
                NewsChannelStorage.deleteFeed("107");
            }
        }

        static Entry Stored(string feedId, string id, int day)
        {
            Entry e = new Entry();
            e.m_id = id;
            e.m_feedId = feedId;
            e.m_title = "Запись " + id;
            // Both dates fall on the given day of January 2000, so a higher day makes a newer
            // entry.
            e.m_published = e.m_updated = new DateTime(2000, 1, day);
            return e;
        }

        [Fact]
        public void SetEntriesReadMarksFromFirstThroughLastInStoredOrder()
        {
            // Entry rN is dated day 6 − N, so r1 (day 5) is the newest and r5 (day 1) the oldest.
            NewsChannelStorage.saveFeedContent(Enumerable.Range(1, 5).Select(d => Stored("range", "r" + d, 6 - d)).ToArray());
            try
            {
                Entry[] e = news.getFeedContent("range");                // newest first: r1..r5
                Func<bool[]> read = () => news.getFeedContent("range").Select(x => x.m_read).ToArray();
                // The range is inclusive, so e[1] through e[3] are marked: indexes 1, 2 and 3.
                news.setEntriesRead(e[1], e[3], true);
                Assert.Equal(new[] { false, true, true, true, false }, read());
                news.setEntriesRead(e[4], null, true);                   // no last: that entry alone
                Assert.Equal(new[] { false, true, true, true, true }, read());
                // Indexes 2 to 4 are unmarked, while index 1 stays read.
                news.setEntriesRead(e[2], e[0], false);                  // last not after first: to the end
                Assert.Equal(new[] { false, true, false, false, false }, read());
            }
            finally { NewsChannelStorage.deleteFeed("range"); }
        }

        static object Parse(ISerializer s, string xml)
        {
            return s.deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void SerializersReadWorkspacesAndAtomEntries()
        {
            // A collection with no id is dropped, so Кино has one feed. A workspace with no
            // entries gives an empty feeds array.
            Workspace[] ws = (Workspace[])Parse(new WorkspaceArrayXMLSerializer(),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<workspaces>\n  <workspace title=\"Кино\">\n" +
                "    <entry>\n      <collection href=\"http://h/feeddata/feed/201\">\n        <id>201</id>\n" +
                "        <title>Премьеры</title>\n        <summary />\n      </collection>\n    </entry>\n" +
                "    <entry><collection href=\"http://h/x\"><title>Без id</title></collection></entry>\n" +
                "  </workspace>\n  <workspace title=\"Пусто\" />\n</workspaces>");
            Assert.Equal(new[] { "Кино", "Пусто" }, ws.Select(w => w.Title));
            Assert.Equal("http://h/feeddata/feed/201", ws[0].feeds.Single().m_href);
            Assert.Equal("Премьеры", ws[0].feeds.Single().m_title);
            Assert.Empty(ws[1].feeds);

            // The feed's id becomes each entry's m_feedId, links are taken by their rel, and the
            // escaped HTML content comes back unescaped. 5.3.2021 9:07:5 is read day first with
            // one-digit parts, and an unreadable date becomes 1 January 1800.
            Entry[] e = (Entry[])Parse(new EntryArraySerializer(),
                "<feed xmlns=\"http://www.w3.org/2005/Atom\">\n  <id>42</id>\n  <title>Канал</title>\n" +
                "  <entry>\n    <id>7</id>\n    <title>Новость</title>\n    <published>5.3.2021 9:07:5</published>\n" +
                "    <updated>не дата</updated>\n    <author>\n      <name>Автор</name>\n    </author>\n" +
                "    <link rel=\"self\" href=\"http://h/self\" />\n    <link rel=\"alternate\" href=\"http://h/alt\" />\n" +
                "    <content type=\"html\">&lt;p&gt;Текст&lt;/p&gt;</content>\n  </entry>\n</feed>");
            Entry entry = e.Single();
            Assert.Equal(new[] { "42", "7", "Новость", "Автор", "http://h/self", "http://h/alt", "<p>Текст</p>" },
                new[] { entry.m_feedId, entry.m_id, entry.m_title, entry.m_author, entry.m_link_Self, entry.m_link_Alt, entry.m_content });
            Assert.Equal(new DateTime(2021, 3, 5, 9, 7, 5), entry.m_published);
            Assert.Equal(new DateTime(1800, 1, 1), entry.m_updated);
            Assert.Equal("html", entry.m_contentType);

            // readFromXml reads a single entry element in another layout: a read attribute, a
            // year-first date, and content without a type, which leaves m_contentType empty.
            Entry read = new Entry();
            System.Xml.XmlReader xml = System.Xml.XmlReader.Create(new StringReader("<entry read=\"true\"><id>7</id><title>Новость</title>" +
                "<published>2021-03-05 09:07:05</published><author><name>Автор</name></author><content>Текст</content></entry>"));
            xml.MoveToContent();
            read.readFromXml(xml);
            Assert.Equal(new[] { "7", "Новость", "Автор", "" }, new[] { read.m_id, read.m_title, read.m_author, read.m_contentType });
            Assert.Equal(new DateTime(2021, 3, 5, 9, 7, 5), read.m_published);
            Assert.True(read.equals(read));
        }
    }
}
