/*
 * Stores feeds and their entries in a SQL Server Compact database behind the string-keyed
 * IDataAccess interface. getObject, setObject and deleteObject route FEED_LIST to the feeds table
 * and FEED_CONTENT to the entries table. Each private method opens its own connection from
 * SqlCeHelper. Feeds are read back with entry and unread counts taken from getEntries, and both
 * the feed reader and writer add the is_search column when a query on it fails. Entries are read
 * by column position, so the table's column order has to match the INSERT in saveFeedContent.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;

using LORROLIO.Models;
using LORROLIO.Utils;
using LORROLIO.Exceptions;

using LORROLIO;
namespace LORROLIO.Storage
{
	public class SQLNewsChannelsDataAccess : IDataAccess
	{
		/// <summary>
		/// Upper limit, in characters, on the entry content that saveFeedContent writes.
		/// </summary>
		private const int CONTENT_MAX_LENGTH = 60000;

        public const string FEED_LIST = "feedlist";
        public const string FEED_CONTENT = "feedcontent";

        /// <summary>
        /// For FEED_LIST the name is a feed id; for FEED_CONTENT it is an entry id. Any other type
        /// does nothing.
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
                default:
                    return;
            }
        }

        /// <summary>
        /// Deletes the feed row and then every entry carrying that feed id, using two separate
        /// statements.
        /// </summary>
        private void deleteFeed(string name)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM feeds WHERE id = @FeedId", connection);
                cmd.Parameters.AddWithValue("@FeedId", name);
                cmd.ExecuteNonQuery();

                cmd = new SqlCeCommand("DELETE FROM entries WHERE feedId = @FeedId", connection);
                cmd.Parameters.AddWithValue("@FeedId", name);
                cmd.ExecuteNonQuery();
            }
        }

        private void deleteEntry(string name)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                connection.Open();

                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM entries WHERE id = @Id", connection);
                cmd.Parameters.AddWithValue("@Id", name);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns Feed[] for FEED_LIST, where name is unused, and the Entry[] of feed name for
        /// FEED_CONTENT. Any other type gives null.
        /// </summary>
        public object getObject(string type, string name)
        {
            switch (type)
            {
                case FEED_LIST:
                    return getFeeds();
                case FEED_CONTENT:
                    return getEntries(name);
                default:
                    return null;
            }
        }

        private Feed[] getFeeds()
        {
                using (SqlCeConnection connection = SqlCeHelper.getConnection())
                {                        
                    List<Feed> result = new List<Feed>();

                    connection.Open();
                    SqlCeCommand cmd;
                    SqlCeDataReader reader;
                    // Any failure of this query is treated as a missing is_search column. The
                    // column is added as a BIT and the query is run again; if that retry fails,
                    // the exception leaves the method.
                    try
                    {
                        cmd = new SqlCeCommand("SELECT id, title, updated, is_search FROM feeds", connection);
                        reader = cmd.ExecuteReader();
                    }
                    catch (Exception)
                    {
                        SqlCeCommand alterCommand = new SqlCeCommand("ALTER TABLE [feeds] ADD [is_search] BIT", connection);
                        alterCommand.ExecuteNonQuery();

                        cmd = new SqlCeCommand("SELECT id, title, updated, is_search FROM feeds", connection);
                        reader = cmd.ExecuteReader();
                    }

                    while (reader.Read())
                    {
                        Feed feed = new Feed();

                        feed.setId(reader.GetString(0));
                        feed.setTitle(reader.GetString(1));
                        feed.setUpdated(reader.GetDateTime(2));
                        // Rows that hold NULL in is_search, such as those written before the
                        // column existed, read as false.
                        feed.setIsSearch(reader.IsDBNull(3) ? false : reader.GetBoolean(3));

                        // Count and unread come from loading every entry of the feed. For example,
                        // 12 entries of which 4 have m_read false give count 12 and unread 4.
                        Entry[] entries = getEntries(feed.getId());
                        feed.setCount(entries.Length);
                        int unread = 0;
                        foreach (Entry entry in entries)
                            if (!entry.m_read)
                                unread++;
                        feed.setUnreaded(unread);

                        result.Add(feed);
                    }

                    return result.ToArray();
                }
        }

        /// <summary>
        /// Returns the entries of one feed, newest published first. Because the query uses SELECT
        /// *, each field's index depends on the table's column order.
        /// </summary>
        private Entry[] getEntries(string feedId)
        {
                using (SqlCeConnection connection = SqlCeHelper.getConnection())
                {
                    List<Entry> result = new List<Entry>();

                    connection.Open();

                    SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM entries WHERE feedId=@FeedId ORDER BY published DESC", connection);
                    cmd.Parameters.AddWithValue("@FeedId", feedId);
                    SqlCeDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                    {
                        Entry entry = new Entry();

                        entry.m_id = reader.GetString(0);
                        entry.m_feedId = reader.GetString(1);
                        entry.m_title = reader.GetString(2);
                        // Content type and author may be NULL in the table. getParam turns DBNull
                        // into null, and the string test keeps only text values.
                        object param = getParam(reader.GetValue(3));
                        entry.m_contentType = param is string ? (string)param : null;
                        entry.m_content = reader.GetString(4);
                        entry.m_link_Self = reader.GetString(5);
                        entry.m_link_Alt = reader.GetString(6);
                        param = getParam(reader.GetValue(7));
                        entry.m_author = param is string ? (string)param : null;
                        entry.m_published = reader.GetDateTime(8);
                        entry.m_updated = reader.GetDateTime(9);
                        entry.m_read = reader.GetBoolean(10);
                        result.Add(entry);
                    }

                    return result.ToArray();
                }
        }

        /// <summary>
        /// Rewrites the feeds table from the array and leaves the entries table untouched.
        /// </summary>
        private void saveFeeds(Feed[] feeds)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {                    
                connection.Open();

                // Every feed row is removed first, so feeds missing from the array disappear from
                // the table.
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM feeds", connection);
                cmd.ExecuteNonQuery();

                // This query only checks whether is_search exists. On failure the column is added,
                // so the statements below can set it.
                try
                {
                    cmd = new SqlCeCommand("SELECT is_search FROM feeds", connection);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    SqlCeCommand alterCommand = new SqlCeCommand("ALTER TABLE [feeds] ADD [is_search] BIT", connection);
                    alterCommand.ExecuteNonQuery();
                }


                foreach (Feed feed in feeds)
                {                        
                    cmd = new SqlCeCommand("SELECT count(*) FROM feeds WHERE id=@Id", connection);
                    cmd.Parameters.Add(new SqlCeParameter("@Id", feed.getId()));
                    // Since the table was just emptied, the count is nonzero only when the same id
                    // appeared earlier in this array. That repeat takes the UPDATE path instead of
                    // inserting a second row.
                    if ((int)cmd.ExecuteScalar() == 0)
                        cmd = new SqlCeCommand("INSERT INTO feeds VALUES(@Id, @Title, @Updated, @IsSearch)", connection);
                    else
                        cmd = new SqlCeCommand("UPDATE feeds SET title=@Title, updated=@Updated, is_search=@IsSearch WHERE id=@Id", connection);
                    cmd.Parameters.Add(new SqlCeParameter("@Id", feed.getId()));
                    cmd.Parameters.Add(new SqlCeParameter("@Title", feed.getTitle()));
                    cmd.Parameters.Add(new SqlCeParameter("@Updated", feed.getUpdated()));
                    // The flag is written as 1 or 0 into the BIT column.
                    cmd.Parameters.Add(new SqlCeParameter("@IsSearch", feed.getIsSearch() ? 1 : 0));

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Replaces one feed's stored entries. The feed id comes from the first entry, all rows
        /// with that id are deleted, and then each entry is inserted. All entries are expected to
        /// share that feed id.
        /// </summary>
        private void saveFeedContent(Entry[] entries)
        {
            using (SqlCeConnection connection = SqlCeHelper.getConnection())
            {
                SqlCeCommand cmd = null;
                
                connection.Open();
                
                // An empty array deletes nothing, so the stored entries stay as they were.
                if (entries != null && entries.Length > 0 && entries[0] != null)
                {
                    cmd = new SqlCeCommand("DELETE FROM entries WHERE feedId=@FeedId", connection);                    
                    cmd.Parameters.Add(new SqlCeParameter("@FeedId", entries[0].m_feedId));
                    cmd.ExecuteNonQuery();
                }

                foreach (Entry entry in entries)
                {                        
                    // The VALUES order must match the table's column order, because getEntries
                    // reads columns back by index.
                    cmd = new SqlCeCommand("INSERT INTO entries VALUES(@Id, @FeedId, @Title, @ContentType, " +
                                               "@Content, @LinkSelf, @LinkAlt, @Author, @Published, @Updated, @Read)", connection);
                    cmd.Parameters.Add(new SqlCeParameter("@Id", entry.m_id));
                    cmd.Parameters.Add(new SqlCeParameter("@FeedId", entry.m_feedId));
                    cmd.Parameters.Add(new SqlCeParameter("@Title", entry.m_title));
                    cmd.Parameters.Add(new SqlCeParameter("@ContentType", getParam(entry.m_contentType)));                    
                    SqlCeParameter param = new SqlCeParameter("@Content", SqlDbType.NText, CONTENT_MAX_LENGTH);
                    string ellipsis = "...";
                    string content;
                    // Longer content is cut so the stored text, including the three dots, is
                    // exactly 60000 characters. For example, 75000 characters keep the first 59997
                    // plus "...".
                    if (entry.m_content.Length > CONTENT_MAX_LENGTH)                        
                    {
                        content = entry.m_content.Substring(0,CONTENT_MAX_LENGTH-ellipsis.Length);
                        content += ellipsis;
                    }
                    else
                    { 
                        content = entry.m_content;
                    }
                    param.Value = content;
                    cmd.Parameters.Add(param);                                        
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
        /// Converts null and DBNull.Value in both directions. null becomes DBNull for a parameter,
        /// DBNull becomes null when reading a column, and any other value is returned unchanged.
        /// </summary>
        private object getParam(object value)
        {
            if (value == null)
                return DBNull.Value;
            else if (value == DBNull.Value)
                return null;
            else
                return value;
        }

        /// <summary>
        /// value must be Feed[] for FEED_LIST and Entry[] for FEED_CONTENT, or the cast throws.
        /// name is not used, and unknown types do nothing.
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
                default:
                    return;
            }
        }
    }
}
