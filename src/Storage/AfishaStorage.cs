using LORROLIO.Models;

namespace LORROLIO.Storage
{
    class AfishaStorage
    {
        /// <summary>
        /// Every stored feed with its entry counts; an empty array when none is stored.
        /// </summary>
        public static Feed[] loadFeeds()
        {
            SQLAfishaDataAccess sql = new SQLAfishaDataAccess();
            return (Feed[])sql.getObject(SQLAfishaDataAccess.FEED_LIST, "");
        }

        /// <summary>
        /// Replaces the stored feed list; entries of feeds left out stay until deleteFeed.
        /// </summary>
        public static void saveFeeds(Feed[] feeds)
        {
            SQLAfishaDataAccess sql = new SQLAfishaDataAccess();
            sql.setObject(SQLAfishaDataAccess.FEED_LIST, "", feeds);
        }

        /// <summary>
        /// Deletes the feed and all its entries.
        /// </summary>
        public static void deleteFeed(string feedId)
        {
            SQLAfishaDataAccess sql = new SQLAfishaDataAccess();
            sql.deleteObject(SQLAfishaDataAccess.FEED_LIST, feedId);
        }

        /// <summary>
        /// The stored entries of one feed; an empty array when it has none.
        /// </summary>
        public static Entry[] loadFeedContent(string feedId)
        {
            SQLAfishaDataAccess sql = new SQLAfishaDataAccess();
            return (Entry[])sql.getObject(SQLAfishaDataAccess.FEED_CONTENT, feedId);
        }

        /// <summary>
        /// Replaces the stored entries of the feed the entries belong to.
        /// </summary>
        public static void saveFeedContent(Entry[] entries)
        {
            SQLAfishaDataAccess sql = new SQLAfishaDataAccess();
            sql.setObject(SQLAfishaDataAccess.FEED_CONTENT, "", entries);
        }

        public static void deleteEntry(string entryId)
        {
            SQLAfishaDataAccess sql = new SQLAfishaDataAccess();
            sql.deleteObject(SQLAfishaDataAccess.FEED_CONTENT, entryId);
        }
    }
}
