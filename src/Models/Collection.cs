/*
 * XML-mapped feed entry with a title element, an href attribute, a feed id and a sync result that
 * is kept out of serialization.
 */
using System.Xml.Serialization;

namespace LORROLIO.Models
{
    public class Collection
    {
        [XmlElement("title")]
        public string m_title;
        [XmlAttribute("href")]
        public string m_href;
        public string m_feedId;
        [XmlIgnore]
        public int m_sync_res;
        public Collection()
        {
        }
    }
}
