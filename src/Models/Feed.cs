using System;

namespace LORROLIO.Models
{
    /// <summary>
    /// A subscribed channel as the device keeps it: id and title from the server, the time of the
    /// last content update (1800-01-01 until the first one), the stored entry counts, whether it is
    /// a search channel, and the mark a list sync leaves on it (m_sync_res: -1, 0 or 1).
    /// </summary>
    public class Feed
    {
        private string m_id = null;
        private string m_title = null;
        private DateTime m_updated = new DateTime(1800, 1, 1);
        private int m_count = 0;
        private int m_unreaded = 0;
        private bool m_isSearch = false;

        public int m_sync_res = 0;

        public Feed()
        {
        }

        public Feed(string id, string title)
        {
            m_id = id;
            m_title = title;
        }

        public string getId() { return m_id; }
        public void setId(string id) { m_id = id; }

        public string getTitle() { return m_title; }
        public void setTitle(string title) { m_title = title; }

        public DateTime getUpdated() { return m_updated; }
        public void setUpdated(DateTime updated) { m_updated = updated; }

        public int getCount() { return m_count; }
        public void setCount(int count) { m_count = count; }

        public int getUnreaded() { return m_unreaded; }
        public void setUnreaded(int unreaded) { m_unreaded = unreaded; }

        public bool getIsSearch() { return m_isSearch; }
        public void setIsSearch(bool isSearch) { m_isSearch = isSearch; }
    }
}
