// Stand-in for the feed server (s.feeds-portal.example): users, subscriptions, feeds, currency rates, banner and client version.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Stubs.Server
{
    /// <summary>
    /// Keeps users, their subscriptions and search feeds in memory; channels, entries, currency
    /// rates, banners and the client version are read from the data folder. Every path except
    /// RegisterUser, PwdRestore, the banner image and downloads needs Basic credentials of a
    /// registered user.
    /// </summary>
    public class FeedServer
    {
        public const string HOST = "s.feeds-portal.example";
        const string BASE = "https://" + HOST;
        const string TEXT = "text/plain; charset=utf-8";
        const int SEARCH_ID_START = 9001;

        class Channel
        {
            public string Id, Category, Workspace, Title;
        }

        class FeedEntry
        {
            public string Id, FeedId, Author, Title, Content;
            public DateTime Published, Updated;
        }

        class SearchFeed
        {
            public string Id, Words;
        }

        class User
        {
            public string Name, Password;
            public List<string> Channels = new List<string>();
            public List<SearchFeed> Searches = new List<SearchFeed>();
        }

        class Rate
        {
            public string Symbol, Title;
            public float Nominal, Value, Previous;
        }

        readonly object m_lock = new object();
        readonly string m_dataDir;
        readonly List<Channel> m_channels = new List<Channel>();
        readonly List<FeedEntry> m_entries = new List<FeedEntry>();
        readonly List<Rate> m_rates = new List<Rate>();
        readonly List<string[]> m_banners = new List<string[]>();
        readonly Dictionary<string, User> m_users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        int m_nextSearchId = SEARCH_ID_START;
        int m_nextEntryId;
        int m_bannerTurn;

        /// <summary>Version reported by /subscription/clientVersion/wm.</summary>
        public string ClientVersion;
        /// <summary>Download address reported with the version.</summary>
        public string ClientUrl;

        public FeedServer(string dataDir)
        {
            m_dataDir = dataDir;
            DateTime start = DateTime.Now;

            // category, workspace title, channel id, channel title
            foreach (string[] row in DataFile.Read(dataDir, "channels.txt", 4))
                m_channels.Add(new Channel { Category = row[0], Workspace = row[1], Id = row[2], Title = row[3] });

            // entry id, channel id, minutes before the server started, author, title, content (HTML)
            foreach (string[] row in DataFile.Read(dataDir, "entries.txt", 6))
            {
                DateTime updated = start.AddMinutes(-Int32.Parse(row[2], CultureInfo.InvariantCulture));
                updated = updated.AddTicks(-(updated.Ticks % TimeSpan.TicksPerSecond));
                m_entries.Add(new FeedEntry
                {
                    Id = row[0], FeedId = row[1], Published = updated, Updated = updated,
                    Author = row[3], Title = row[4], Content = row[5]
                });
                m_nextEntryId = Math.Max(m_nextEntryId, Int32.Parse(row[0], CultureInfo.InvariantCulture) + 1);
            }

            // symbol, title, nominal, value, previous value
            foreach (string[] row in DataFile.Read(dataDir, "currencies.txt", 5))
            {
                m_rates.Add(new Rate
                {
                    Symbol = row[0], Title = row[1],
                    Nominal = Single.Parse(row[2], CultureInfo.InvariantCulture),
                    Value = Single.Parse(row[3], CultureInfo.InvariantCulture),
                    Previous = Single.Parse(row[4], CultureInfo.InvariantCulture)
                });
            }

            // advertised address, image file name
            m_banners.AddRange(DataFile.Read(dataDir, "banners.txt", 2));

            foreach (string line in File.ReadAllLines(Path.Combine(dataDir, "clientversion.txt")))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq < 0)
                    continue;
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                if (key == "version") ClientVersion = value;
                else if (key == "url") ClientUrl = value;
            }
        }

        public bool IsHost(string host)
        {
            return host == HOST;
        }

        #region State for tests

        /// <summary>The stored password of a user, or null when there is no such user.</summary>
        public string GetPassword(string user)
        {
            lock (m_lock)
            {
                User u;
                return m_users.TryGetValue(user, out u) ? u.Password : null;
            }
        }

        /// <summary>Publishes a new entry in a channel, updated now. Returns its id.</summary>
        public string AddEntry(string channelId, string title, string content)
        {
            lock (m_lock)
            {
                if (FindChannel(channelId) == null)
                    throw new ArgumentException("no channel " + channelId);
                DateTime now = DateTime.Now;
                now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
                FeedEntry e = new FeedEntry
                {
                    Id = (m_nextEntryId++).ToString(CultureInfo.InvariantCulture), FeedId = channelId,
                    Published = now, Updated = now, Author = "Редакция", Title = title, Content = content
                };
                m_entries.Add(e);
                return e.Id;
            }
        }

        #endregion

        public HttpResponseData Handle(HttpRequestData req)
        {
            List<string> seg = new List<string>();
            foreach (string s in req.Path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                seg.Add(Uri.UnescapeDataString(s));
            string s0 = seg.Count > 0 ? seg[0].ToLowerInvariant() : "";
            string s1 = seg.Count > 1 ? seg[1].ToLowerInvariant() : "";

            lock (m_lock)
            {
                // Open paths.
                if (s0 == "subscription" && s1 == "registeruser")
                    return RegisterUser(req);
                if (s0 == "subscription" && s1 == "pwdrestore")
                    return PwdRestore(seg);
                if (s0 == "advertising" && s1 == "image")
                    return ServeFile(seg.Count == 3 ? seg[2] : null, "image/png");
                if (s0 == "download")
                    return ServeFile(seg.Count == 2 ? seg[1] : null, "application/octet-stream");

                User user = Authenticate(req);
                if (user == null)
                {
                    HttpResponseData denied = HttpResponseData.Text("Authorization required", TEXT, 401);
                    denied.Headers.Add(new KeyValuePair<string, string>("WWW-Authenticate", "Basic realm=\"feeds\""));
                    return denied;
                }

                if (s0 == "subscription")
                {
                    switch (s1)
                    {
                        case "feeds": return seg.Count == 3 ? Workspaces(seg[2]) : NotFound(req);
                        case "myfeeds": return seg.Count == 3 ? MyFeeds(user, seg[2]) : NotFound(req);
                        case "subscribe": return seg.Count == 3 ? Subscribe(user, seg[2], true) : NotFound(req);
                        case "unsubscribe": return seg.Count == 3 ? Subscribe(user, seg[2], false) : NotFound(req);
                        case "addsearchfeed": return AddSearchFeed(user, req);
                        case "pwdchange": return PwdChange(user, seg);
                        case "clientversion": return seg.Count == 3 && seg[2] == "wm" ? Version() : NotFound(req);
                    }
                }
                else if (s0 == "feeddata")
                {
                    switch (s1)
                    {
                        case "top":
                            if (seg.Count == 4) return Entries(user, seg[2], null, seg[3]);
                            break;
                        case "onlynew":
                            if (seg.Count == 5) return Entries(user, seg[2], seg[3], seg[4]);
                            break;
                        case "feed":
                            if (seg.Count == 3) return Entries(user, seg[2], null, null);
                            break;
                        case "feedentry":
                            if (seg.Count == 3) return OneEntry(seg[2]);
                            break;
                    }
                }
                else if (s0 == "currency")
                {
                    if (s1 == "rates" && seg.Count == 3) return Rates(seg[2]);
                    if (s1 == "list" && seg.Count == 2) return CurrencyList();
                }
                else if (s0 == "advertising" && s1 == "banner" && seg.Count == 2)
                {
                    return Banner();
                }
                return NotFound(req);
            }
        }

        static HttpResponseData NotFound(HttpRequestData req)
        {
            return HttpResponseData.Text("Not found: " + req.Path, TEXT, 404);
        }

        /// <summary>
        /// Checks the Basic credentials against the stored users; null when they fail. The pair is
        /// taken as UTF-8, or as one byte per character (what Mono's client sends for characters
        /// beyond Latin-1: the low byte).
        /// </summary>
        User Authenticate(HttpRequestData req)
        {
            string auth;
            if (!req.Headers.TryGetValue("Authorization", out auth) ||
                !auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            byte[] pair;
            try
            {
                pair = Convert.FromBase64String(auth.Substring(6).Trim());
            }
            catch (FormatException)
            {
                return null;
            }
            foreach (User u in m_users.Values)
            {
                string expected = u.Name + ":" + u.Password;
                if (SameBytes(pair, Encoding.UTF8.GetBytes(expected)) || SameBytes(pair, LowBytes(expected)))
                    return u;
            }
            return null;
        }

        static byte[] LowBytes(string text)
        {
            byte[] result = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
                result[i] = (byte)text[i];
            return result;
        }

        static bool SameBytes(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i])
                    return false;
            return true;
        }

        HttpResponseData RegisterUser(HttpRequestData req)
        {
            if (req.Method != "POST")
                return HttpResponseData.Text("POST only", TEXT, 405);
            string name, password;
            req.Form.TryGetValue("user-name", out name);
            req.Form.TryGetValue("user-password", out password);
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(password))
                return HttpResponseData.Text("user-name and user-password are required", TEXT, 400);
            if (m_users.ContainsKey(name))
                return HttpResponseData.Text("User " + name + " already exists", TEXT, 403);
            m_users[name] = new User { Name = name, Password = password };
            return HttpResponseData.Text("Registered " + name, TEXT, 200);
        }

        HttpResponseData PwdRestore(List<string> seg)
        {
            User u;
            if (seg.Count != 3 || !m_users.TryGetValue(seg[2], out u))
                return HttpResponseData.Text("Unknown user", TEXT, 404);
            return HttpResponseData.Text("The password of " + u.Name + " was sent to " + seg[2], TEXT, 200);
        }

        HttpResponseData PwdChange(User user, List<string> seg)
        {
            if (seg.Count != 3 || seg[2].Length == 0)
                return HttpResponseData.Text("New password required", TEXT, 400);
            user.Password = seg[2];
            return HttpResponseData.Text("Password changed", TEXT, 200);
        }

        Channel FindChannel(string id)
        {
            foreach (Channel c in m_channels)
                if (c.Id == id)
                    return c;
            return null;
        }

        static void WriteCollection(XmlWriter w, string id, string title)
        {
            w.WriteStartElement("entry");
            w.WriteStartElement("collection");
            w.WriteAttributeString("href", BASE + "/feeddata/feed/" + id);
            w.WriteElementString("id", id);
            w.WriteElementString("title", title);
            w.WriteStartElement("summary");
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
        }

        // The channels of a category offered for subscription (/subscription/feeds/{category}),
        // grouped by workspace in data order; each collection has the form of myfeeds, which
        // CollectionArrayXMLSerializer.parseNode reads:
        // <workspaces>
        //   <workspace title="Россия">
        //     <entry>
        //       <collection href="http://s.feeds-portal.example/feeddata/feed/101">
        //         <id>101</id>
        //         <title>Политика</title>
        //         <summary />
        //       </collection>
        //     </entry>
        //     ...
        //   </workspace>
        //   ...
        // </workspaces>
        HttpResponseData Workspaces(string category)
        {
            List<string> workspaces = new List<string>();
            foreach (Channel c in m_channels)
                if (c.Category == category && !workspaces.Contains(c.Workspace))
                    workspaces.Add(c.Workspace);
            if (workspaces.Count == 0)
                return HttpResponseData.Text("No catalogue for " + category, TEXT, 404);

            return XmlDoc.Reply(XmlDoc.Write(w =>
            {
                w.WriteStartElement("workspaces");
                foreach (string ws in workspaces)
                {
                    w.WriteStartElement("workspace");
                    w.WriteAttributeString("title", ws);
                    foreach (Channel c in m_channels)
                        if (c.Category == category && c.Workspace == ws)
                            WriteCollection(w, c.Id, c.Title);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }));
        }

        /// <summary>
        /// The user's subscriptions in a category as an Atom feed of collections (news, afisha,
        /// search).
        /// </summary>
        HttpResponseData MyFeeds(User user, string category)
        {
            if (category != "search" && category != "news" && category != "afisha")
                return HttpResponseData.Text("Unknown category " + category, TEXT, 404);
            return XmlDoc.Reply(XmlDoc.Write(w =>
            {
                w.WriteStartElement("feed", "http://www.w3.org/2005/Atom");
                w.WriteElementString("title", "Collections");
                if (category == "search")
                {
                    foreach (SearchFeed s in user.Searches)
                        WriteCollection(w, s.Id, s.Words);
                }
                else
                {
                    foreach (string id in user.Channels)
                    {
                        Channel c = FindChannel(id);
                        if (c.Category == category)
                            WriteCollection(w, c.Id, c.Title);
                    }
                }
                w.WriteEndElement();
            }));
        }

        HttpResponseData Subscribe(User user, string id, bool subscribe)
        {
            if (FindChannel(id) != null)
            {
                if (subscribe && !user.Channels.Contains(id))
                    user.Channels.Add(id);
                if (!subscribe)
                    user.Channels.Remove(id);
                return HttpResponseData.Text((subscribe ? "Subscribed to " : "Unsubscribed from ") + id, TEXT, 200);
            }
            SearchFeed search = FindSearch(user, id);
            if (search != null)
            {
                // A search feed is subscribed from its creation; unsubscribing deletes it.
                if (!subscribe)
                    user.Searches.Remove(search);
                return HttpResponseData.Text((subscribe ? "Subscribed to " : "Unsubscribed from ") + id, TEXT, 200);
            }
            return HttpResponseData.Text("No feed " + id, TEXT, 404);
        }

        static SearchFeed FindSearch(User user, string id)
        {
            foreach (SearchFeed s in user.Searches)
                if (s.Id == id)
                    return s;
            return null;
        }

        static string[] Words(string text)
        {
            return text.ToLowerInvariant().Split(new char[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Creates a search feed of the user for the words (201 with the new id as body). The same
        /// words again give the existing feed's id.
        /// </summary>
        HttpResponseData AddSearchFeed(User user, HttpRequestData req)
        {
            if (req.Method != "POST")
                return HttpResponseData.Text("POST only", TEXT, 405);
            string words;
            if (!req.Form.TryGetValue("words", out words) || Words(words).Length == 0)
                return HttpResponseData.Text("words are required", TEXT, 400);
            string normal = String.Join(" ", Words(words));
            SearchFeed feed = null;
            foreach (SearchFeed s in user.Searches)
                if (String.Join(" ", Words(s.Words)) == normal)
                    feed = s;
            if (feed == null)
            {
                feed = new SearchFeed { Id = (m_nextSearchId++).ToString(CultureInfo.InvariantCulture), Words = words.Trim() };
                user.Searches.Add(feed);
            }
            return HttpResponseData.Text(feed.Id, TEXT, 201);
        }

        /// <summary>Entries of a channel, or the matching entries of a user's search feed.</summary>
        List<FeedEntry> FeedEntries(User user, string feedId, out string title)
        {
            Channel c = FindChannel(feedId);
            List<FeedEntry> result = new List<FeedEntry>();
            if (c != null)
            {
                title = c.Title;
                foreach (FeedEntry e in m_entries)
                    if (e.FeedId == feedId)
                        result.Add(e);
                return result;
            }
            SearchFeed s = FindSearch(user, feedId);
            if (s == null)
            {
                title = null;
                return null;
            }
            title = s.Words;
            string[] words = Words(s.Words);
            int searchNumber = Int32.Parse(s.Id, CultureInfo.InvariantCulture);
            foreach (FeedEntry e in m_entries)
            {
                string t = e.Title.ToLowerInvariant(), body = e.Content.ToLowerInvariant();
                bool all = true;
                foreach (string word in words)
                    if (t.IndexOf(word, StringComparison.Ordinal) < 0 && body.IndexOf(word, StringComparison.Ordinal) < 0)
                        all = false;
                if (!all)
                    continue;
                // The search feed's own copy of the entry: its id is unique to this feed.
                long id = (long)searchNumber * 100000 + Int64.Parse(e.Id, CultureInfo.InvariantCulture);
                result.Add(new FeedEntry
                {
                    Id = id.ToString(CultureInfo.InvariantCulture), FeedId = s.Id, Author = e.Author,
                    Title = e.Title, Content = e.Content, Published = e.Published, Updated = e.Updated
                });
            }
            return result;
        }

        /// <summary>
        /// /feeddata/top/{id}/{count}, /feeddata/onlynew/{id}/{yyyy-MM-ddTHH-mm-ss}/{count},
        /// /feeddata/feed/{id}: newest first, at most count, onlynew only those updated after the
        /// date.
        /// </summary>
        HttpResponseData Entries(User user, string feedId, string since, string count)
        {
            int max = Int32.MaxValue;
            if (count != null && (!Int32.TryParse(count, NumberStyles.None, CultureInfo.InvariantCulture, out max)))
                return HttpResponseData.Text("Bad count " + count, TEXT, 400);
            DateTime from = DateTime.MinValue;
            if (since != null && !DateTime.TryParseExact(since, "yyyy-MM-dd'T'HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
                return HttpResponseData.Text("Bad date " + since, TEXT, 400);

            string title;
            List<FeedEntry> entries = FeedEntries(user, feedId, out title);
            if (entries == null)
                return HttpResponseData.Text("No feed " + feedId, TEXT, 404);
            entries = entries.FindAll(e => e.Updated > from);
            entries.Sort((a, b) =>
            {
                int byDate = b.Updated.CompareTo(a.Updated);
                return byDate != 0 ? byDate : Int64.Parse(b.Id, CultureInfo.InvariantCulture).CompareTo(Int64.Parse(a.Id, CultureInfo.InvariantCulture));
            });
            if (entries.Count > max)
                entries.RemoveRange(max, entries.Count - max);
            return XmlDoc.Reply(AtomFeed(feedId, title, entries));
        }

        HttpResponseData OneEntry(string entryId)
        {
            foreach (FeedEntry e in m_entries)
                if (e.Id == entryId)
                    return XmlDoc.Reply(AtomFeed(e.FeedId, FindChannel(e.FeedId).Title, new List<FeedEntry> { e }));
            return HttpResponseData.Text("No entry " + entryId, TEXT, 404);
        }

        static string AtomDate(DateTime d)
        {
            return d.ToString("d.M.yyyy H:m:s", CultureInfo.InvariantCulture);
        }

        /// <summary>An Atom feed whose first id is the feed id; dates as d.M.yyyy H:m:s.</summary>
        static byte[] AtomFeed(string feedId, string title, List<FeedEntry> entries)
        {
            return XmlDoc.Write(w =>
            {
                w.WriteStartElement("feed", "http://www.w3.org/2005/Atom");
                w.WriteElementString("id", feedId);
                w.WriteElementString("title", title);
                foreach (FeedEntry e in entries)
                {
                    w.WriteStartElement("entry");
                    w.WriteElementString("id", e.Id);
                    w.WriteElementString("title", e.Title);
                    w.WriteElementString("published", AtomDate(e.Published));
                    w.WriteElementString("updated", AtomDate(e.Updated));
                    w.WriteStartElement("author");
                    w.WriteElementString("name", e.Author);
                    w.WriteEndElement();
                    w.WriteStartElement("link");
                    w.WriteAttributeString("rel", "self");
                    w.WriteAttributeString("href", BASE + "/feeddata/feedentry/" + e.Id);
                    w.WriteEndElement();
                    w.WriteStartElement("link");
                    w.WriteAttributeString("rel", "alternate");
                    w.WriteAttributeString("href", "http://www.feeds-portal.example/item/" + e.Id);
                    w.WriteEndElement();
                    w.WriteStartElement("content");
                    w.WriteAttributeString("type", "html");
                    w.WriteString(e.Content);
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            });
        }

        Rate FindRate(string symbol)
        {
            foreach (Rate r in m_rates)
                if (String.Equals(r.Symbol, symbol, StringComparison.OrdinalIgnoreCase))
                    return r;
            return null;
        }

        static string Number(float f)
        {
            return Math.Round(f, 4).ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One Rate per requested known symbol (comma separated), dated today, Delta the change
        /// from the previous rate. Child elements go on lines of their own: the reader skips an
        /// element that follows a number with no node in between.
        /// </summary>
        HttpResponseData Rates(string symbols)
        {
            List<Rate> found = new List<Rate>();
            foreach (string symbol in symbols.Split(','))
            {
                Rate r = FindRate(symbol.Trim());
                if (r != null && !found.Contains(r))
                    found.Add(r);
            }
            return XmlDoc.Reply(XmlDoc.Write(w =>
            {
                w.WriteStartElement("Rates");
                foreach (Rate r in found)
                {
                    w.WriteStartElement("Rate");
                    w.WriteElementString("Symbol", r.Symbol);
                    w.WriteElementString("Date", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    w.WriteElementString("Value", Number(r.Value));
                    w.WriteElementString("Nominal", Number(r.Nominal));
                    w.WriteElementString("Delta", Number(r.Value - r.Previous));
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }));
        }

        HttpResponseData CurrencyList()
        {
            return XmlDoc.Reply(XmlDoc.Write(w =>
            {
                w.WriteStartElement("Currencies");
                foreach (Rate r in m_rates)
                {
                    w.WriteStartElement("Currency");
                    w.WriteAttributeString("symbol", r.Symbol);
                    w.WriteAttributeString("title", r.Title);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }));
        }

        /// <summary>The banners of banners.txt in turn, one per request.</summary>
        HttpResponseData Banner()
        {
            if (m_banners.Count == 0)
                return HttpResponseData.Text("No banner", TEXT, 404);
            string[] banner = m_banners[m_bannerTurn++ % m_banners.Count];
            return XmlDoc.Reply(XmlDoc.Write(w =>
            {
                w.WriteStartElement("Advertising");
                w.WriteAttributeString("url", banner[0]);
                w.WriteAttributeString("imgUrl", BASE + "/advertising/image/" + banner[1]);
                w.WriteEndElement();
            }));
        }

        HttpResponseData Version()
        {
            return XmlDoc.Reply(XmlDoc.Write(w =>
            {
                w.WriteStartElement("ClientVersion");
                w.WriteAttributeString("version", ClientVersion);
                w.WriteAttributeString("url", ClientUrl);
                w.WriteEndElement();
            }));
        }

        /// <summary>A file of the data folder (banner images) or of data/download.</summary>
        HttpResponseData ServeFile(string name, string contentType)
        {
            if (name == null || name.IndexOfAny(new char[] { '/', '\\' }) >= 0 || name.StartsWith("."))
                return HttpResponseData.Text("Not found", TEXT, 404);
            string path = contentType == "image/png"
                ? Path.Combine(m_dataDir, name)
                : Path.Combine(Path.Combine(m_dataDir, "download"), name);
            if (!File.Exists(path))
                return HttpResponseData.Text("Not found: " + name, TEXT, 404);
            HttpResponseData r = new HttpResponseData();
            r.ContentType = contentType;
            r.Body = File.ReadAllBytes(path);
            return r;
        }
    }

    /// <summary>Tab-separated data files: '#' lines and blank lines are skipped.</summary>
    static class DataFile
    {
        public static List<string[]> Read(string dataDir, string name, int columns)
        {
            List<string[]> rows = new List<string[]>();
            string path = Path.Combine(dataDir, name);
            int n = 0;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                n++;
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                string[] row = line.Split('\t');
                if (row.Length != columns)
                    throw new InvalidDataException(path + ":" + n + ": expected " + columns + " tab-separated columns");
                rows.Add(row);
            }
            return rows;
        }
    }

    /// <summary>Writes an indented UTF-8 XML document.</summary>
    static class XmlDoc
    {
        /// <summary>A 200 reply carrying an XML document.</summary>
        public static HttpResponseData Reply(byte[] body)
        {
            HttpResponseData r = new HttpResponseData();
            r.ContentType = "text/xml; charset=utf-8";
            r.Body = body;
            return r;
        }

        public static byte[] Write(Action<XmlWriter> body)
        {
            MemoryStream ms = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter w = XmlWriter.Create(ms, settings))
            {
                w.WriteStartDocument();
                body(w);
                w.WriteEndDocument();
            }
            return ms.ToArray();
        }
    }
}
