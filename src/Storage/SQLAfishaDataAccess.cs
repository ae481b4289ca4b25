/*
 * Stores the afisha feeds and their entries in a local SQL Server Compact database behind a
 * string-keyed interface: getObject, setObject and deleteObject take FEED_LIST or FEED_CONTENT and
 * route to private readers, writers and deleters. Every helper opens its own connection, so one
 * call may open several; getFeeds opens one more per feed to count its entries. Tables
 * afisha_feeds and afisha_entries are linked by the entries' feedId column, and entries are read
 * and written by column position, so the column order of afisha_entries must match the eleven
 * fields used here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LORROLIO.Utils;
using System.Data.SqlServerCe;
using LORROLIO.Models;
using System.Data;

namespace LORROLIO.Storage
{
    class SQLAfishaDataAccess
    {
        private const int CONTENT_MAX_LENGTH = 20000;

        /// <summary>
        /// Type keys for the three public methods; any other string makes them do nothing or return
        /// null.
        /// </summary>
        public const string FEED_LIST = "feedlist";
        public const string FEED_CONTENT = "feedcontent";

        /// <summary>
        /// For FEED_LIST, name is a feed id; for FEED_CONTENT, it is an entry id.
        /// </summary>
        public void deleteObject(string type, string name)
        {
            switch (type)
            {
                case FEED_LIST:
                    deleteFeed(name);
                    break;
                case FEED_CONTENT:
                    deleteEntry(name);
                    break;
            }
        }

        /// <summary>
        /// Deletes the feed row and then every entry whose feedId matches, so no entries of that
        /// feed stay behind.
        /// </summary>
        private void deleteFeed(string name)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM afisha_feeds WHERE id = @FeedId", connection);
                cmd.Parameters.AddWithValue("@FeedId", name);
                cmd.ExecuteNonQuery();
                
                cmd = new SqlCeCommand("DELETE FROM afisha_entries WHERE feedId = @FeedId", connection);
                cmd.Parameters.AddWithValue("@FeedId", name);
                cmd.ExecuteNonQuery();
            }
        }

        private void deleteEntry(string name)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM afisha_entries WHERE id = @Id", connection);
                cmd.Parameters.AddWithValue("@Id", name);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// For FEED_LIST, name is ignored and all feeds come back as Feed[]; for FEED_CONTENT, name
        /// is the feed id and the result is Entry[], possibly empty.
        /// </summary>
        public object getObject(string type, string name)
        {
            switch (type)
            {
                case FEED_LIST:
                    return getFeeds();
                case FEED_CONTENT:
                    return getEntries(name);
            }
            return null;
        }

        /// <summary>
        /// Builds each Feed from its row plus counts taken by loading all its entries: for example,
        /// 5 entries with 2 still unread give count 5 and unreaded 2.
        /// </summary>
        private Feed[] getFeeds()
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                List<Feed> list = new List<Feed>();
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT id, title, updated FROM afisha_feeds", connection);
                SqlCeDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    Feed item = new Feed();
                    item.setId(reader.GetString(0));
                    item.setTitle(reader.GetString(1));
                    item.setUpdated(reader.GetDateTime(2));

                    // Добавляем кол-во записей и кол-во непрочитанных
                    Entry[] entries = getEntries(item.getId());
                    // getEntries runs while this reader is still open, on a second connection of
                    // its own.
                    item.setCount(entries.Length);

                    int unreaded = 0;
                    foreach (Entry entry in entries)
                    {
                        if (!entry.m_read)
                            unreaded++;
                    }
                    item.setUnreaded(unreaded);

                    list.Add(item);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Returns the feed's entries oldest first by published date, or an empty array when none
        /// match.
        /// </summary>
        private Entry[] getEntries(string feedId)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                List<Entry> list = new List<Entry>();
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM afisha_entries WHERE feedId=@FeedId ORDER BY published", connection);
                cmd.Parameters.AddWithValue("@FeedId", feedId);
                SqlCeDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    Entry item = new Entry();
                    item.m_id = reader.GetString(0);
                    item.m_feedId = reader.GetString(1);
                    item.m_title = reader.GetString(2);
                    // Content type (column 3) and author (column 7) may be NULL; getParam turns
                    // DBNull into null, and the is-string test keeps null.
                    object obj = getParam(reader.GetValue(3));
                    item.m_contentType = (obj is string) ? (string)obj : null;
                    item.m_content = reader.GetString(4);
                    item.m_link_Self = reader.GetString(5);
                    item.m_link_Alt = reader.GetString(6);
                    obj = getParam(reader.GetValue(7));
                    item.m_author = (obj is string) ? (string)obj : null;
                    item.m_published = reader.GetDateTime(8);
                    item.m_updated = reader.GetDateTime(9);
                    item.m_read = reader.GetBoolean(10);

                    list.Add(item);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Clears the whole feeds table before writing, so the stored list becomes exactly the
        /// array given; entries are not touched.
        /// </summary>
        private void saveFeeds(Feed[] feeds)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM afisha_feeds", connection);
                cmd.ExecuteNonQuery();

                foreach (Feed feed in feeds)
                {
                    cmd = new SqlCeCommand("SELECT count(*) FROM afisha_feeds WHERE id=@Id", connection);
                    cmd.Parameters.Add(new SqlCeParameter("@Id", feed.getId()));

                    // After the delete, a row with this id exists only if the same id came earlier
                    // in the array, and then the later feed overwrites it through UPDATE.
                    if ((int)cmd.ExecuteScalar() == 0)
                        cmd = new SqlCeCommand("INSERT INTO afisha_feeds VALUES(@Id, @Title, @Updated)", connection);
                    else
                        cmd = new SqlCeCommand("UPDATE afisha_feeds SET title=@Title, updated=@Updated WHERE id=@Id", connection);

                    cmd.Parameters.Add(new SqlCeParameter("@Id", feed.getId()));
                    cmd.Parameters.Add(new SqlCeParameter("@Title", feed.getTitle()));
                    cmd.Parameters.Add(new SqlCeParameter("@Updated", feed.getUpdated()));
                    
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Replaces the stored entries of one feed, taking the feed id from the first entry, so all
        /// entries in the array are expected to share that feedId.
        /// </summary>
        private void saveFeedContent(Entry[] entries)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                SqlCeCommand cmd = null;
                connection.Open();

                // Удаляем старое
                if (entries != null && entries.Length > 0 && entries[0] != null)
                {
                    cmd = new SqlCeCommand("DELETE FROM afisha_entries WHERE feedId=@FeedId", connection);
                    cmd.Parameters.Add(new SqlCeParameter("@FeedId", entries[0].m_feedId));
                    cmd.ExecuteNonQuery();
                }

                // With an empty array no delete runs and nothing is inserted, so the stored
                // entries stay as they were.
                foreach (Entry entry in entries)
                {
                    cmd = new SqlCeCommand("INSERT INTO afisha_entries VALUES(@Id, @FeedId, @Title, @ContentType, @Content, @LinkSelf, @LinkAlt, @Author, @Published, @Updated, @Read)", connection);
                    cmd.Parameters.Add(new SqlCeParameter("@Id", entry.m_id));
                    cmd.Parameters.Add(new SqlCeParameter("@FeedId", entry.m_feedId));
                    cmd.Parameters.Add(new SqlCeParameter("@Title", entry.m_title));
                    cmd.Parameters.Add(new SqlCeParameter("@ContentType", getParam(entry.m_contentType)));
                    // Content is sent as NText with an explicit size, unlike the other parameters,
                    // whose type is inferred from their values.
                    SqlCeParameter contentParameter = new SqlCeParameter("@Content", SqlDbType.NText, CONTENT_MAX_LENGTH);
                    contentParameter.Value = entry.m_content;
                    cmd.Parameters.Add(contentParameter);
                    cmd.Parameters.Add(new SqlCeParameter("@LinkSelf", entry.m_link_Self));
                    cmd.Parameters.Add(new SqlCeParameter("@LinkAlt", entry.m_link_Alt));
                    cmd.Parameters.Add(new SqlCeParameter("@Author", getParam(entry.m_author)));
                    cmd.Parameters.Add(new SqlCeParameter("@Published", entry.m_published));
                    cmd.Parameters.Add(new SqlCeParameter("@Updated", entry.m_updated));
                    cmd.Parameters.Add(new SqlCeParameter("@Read", entry.m_read));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Maps in both directions: null becomes DBNull.Value for writing, DBNull.Value becomes
        /// null for reading, and any other value passes through unchanged.
        /// </summary>
        private object getParam(object value)
        {
            if (value == null)
                return DBNull.Value;

            if (value == DBNull.Value)
                return null;

            return value;
        }

        /// <summary>
        /// value must be a Feed[] for FEED_LIST or an Entry[] for FEED_CONTENT, otherwise the cast
        /// throws; name is not used.
        /// </summary>
        public void setObject(string type, string name, object value)
        {
            switch (type)
            {
                case FEED_LIST:
                    saveFeeds((Feed[])value);
                    break;
                case FEED_CONTENT:
                    saveFeedContent((Entry[])value);
                    break;
            }
        }
    }
}
