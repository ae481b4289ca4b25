/*
 * Builds GET URLs for the feed endpoints from the protocol and server name held in
 * CommunicationService. Each URL goes to a new CommunicationService together with the user name
 * and password from Settings and an EntryArraySerializer, which turns the reply into Entry
 * objects. One shared instance is reached through getInstance, and the constructor is private.
 * Each call creates its own request objects, so the instance keeps no state between calls.
 */
using System.Text;
using LORROLIO.Models;
using LORROLIO.Utils;

namespace LORROLIO.Communications
{
    class FeedService
    {
        private FeedService() { }
        public static FeedService getInstance()
        {
            return _instance;
        }

        const string REQUEST_FEED = "/feeddata/feed/";
        const string REQUEST_TOP = "/feeddata/top/";
        const string REQUEST_ONLYNEW = "/feeddata/onlynew/";
        const string REQUEST_FEEDENTRY = "/feeddata/feedentry/";

        public Entry[] feed(string feedId)
        {
            StringBuilder sb = new StringBuilder();
            // feedId is appended as is, without escaping; for example "42" gives PROTOCOL +
            // SERVER_NAME + "/feeddata/feed/42".
            sb.Append(CommunicationService.PROTOCOL).Append(CommunicationService.SERVER_NAME).Append(REQUEST_FEED).Append(feedId);
            CommunicationService cs = new CommunicationService();
            ISerializer entries = new EntryArraySerializer();
            // The cast here is direct, so a reply of another type throws rather than becoming null
            // as it does in top and onlyNew.
            return (Entry[])cs.GETRequest(sb.ToString(), LORROLIO.Utils.Settings.getSettings().UserName, LORROLIO.Utils.Settings.getSettings().UserPassword, entries); 
        }

        /// <summary>
        /// Created once, on first use of the class; getInstance only hands it out.
        /// </summary>
        static FeedService _instance = new FeedService();

        public Entry[] top(string feedId, int count)
        {
            StringBuilder sb = new StringBuilder();
            // The count follows the feed id as a second path segment, e.g. "/feeddata/top/42/10".
            sb.Append(CommunicationService.PROTOCOL).Append(CommunicationService.SERVER_NAME).Append(REQUEST_TOP).Append(feedId).Append("/").Append(count);
            CommunicationService cs = new CommunicationService();
            ISerializer entries = new EntryArraySerializer();
            object res = cs.GETRequest(sb.ToString(), LORROLIO.Utils.Settings.getSettings().UserName, LORROLIO.Utils.Settings.getSettings().UserPassword, entries);
            // Any result that isn't an Entry array, including null, becomes null.
            if (res is Entry[])
                return (Entry[])res;
            return null;
        }

        public Entry[] onlyNew(string feedId, string fromDate, int count)
        {
            StringBuilder sb = new StringBuilder();
            // fromDate is inserted as a raw path segment, so its text must already be in the form
            // the server accepts.
            sb.Append(CommunicationService.PROTOCOL).Append(CommunicationService.SERVER_NAME).Append(REQUEST_ONLYNEW).Append(feedId).Append("/").Append(fromDate).Append("/").Append(count);
            CommunicationService cs = new CommunicationService();
            ISerializer entries = new EntryArraySerializer();
            object res = cs.GETRequest(sb.ToString(), LORROLIO.Utils.Settings.getSettings().UserName, LORROLIO.Utils.Settings.getSettings().UserPassword, entries);
            if (res is Entry[])
                return (Entry[])res;
            return null;
        }
    }
}
