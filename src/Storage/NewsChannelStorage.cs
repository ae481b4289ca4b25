using LORROLIO.Models;

namespace LORROLIO.Storage
{
    class NewsChannelStorage
    {
        /// <summary>
        /// Every stored feed with its entry counts; an empty array when none is stored.
        /// </summary>
        public static Feed[] loadFeeds()
        {
            SQLNewsChannelsDataAccess sql = new SQLNewsChannelsDataAccess();
            return (Feed[])sql.getObject(SQLNewsChannelsDataAccess.FEED_LIST, "");
        }

        /// <summary>
        /// Replaces the stored feed list; entries of feeds left out stay until deleteFeed.
        /// </summary>
        public static void saveFeeds(Feed[] feeds)
        {
            SQLNewsChannelsDataAccess sql = new SQLNewsChannelsDataAccess();
            sql.setObject(SQLNewsChannelsDataAccess.FEED_LIST, "", feeds);
        }

        /// <summary>
        /// Deletes the feed and all its entries.
        /// </summary>
        public static void deleteFeed(string feedId)
        {
            SQLNewsChannelsDataAccess sql = new SQLNewsChannelsDataAccess();
            sql.deleteObject(SQLNewsChannelsDataAccess.FEED_LIST, feedId);
        }

        /// <summary>
        /// The stored entries of one feed; an empty array when it has none.
        /// </summary>
        public static Entry[] loadFeedContent(string feedId)
        {
            SQLNewsChannelsDataAccess sql = new SQLNewsChannelsDataAccess();
            return (Entry[])sql.getObject(SQLNewsChannelsDataAccess.FEED_CONTENT, feedId);
        }

        /// <summary>
        /// Replaces the stored entries of the feed the entries belong to.
        /// </summary>
        public static void saveFeedContent(Entry[] entries)
        {
            SQLNewsChannelsDataAccess sql = new SQLNewsChannelsDataAccess();
            sql.setObject(SQLNewsChannelsDataAccess.FEED_CONTENT, "", entries);
        }

        public static void deleteEntry(string entryId)
        {
            SQLNewsChannelsDataAccess sql = new SQLNewsChannelsDataAccess();
            sql.deleteObject(SQLNewsChannelsDataAccess.FEED_CONTENT, entryId);
        }
    }
}
