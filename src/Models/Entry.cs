/*
 * Holds one feed entry and fills it from XML. readFromXml reads the read attribute of the current
 * element, then walks forward through the reader, copying the published, id, title, content type
 * and author values into public fields. equals compares two entries on every field. Both dates
 * start at 1 January 1800, the same date DateTimeUtils.getUpdated reports as never updated.
 */
using System;
using System.Xml;

namespace LORROLIO.Models
{
    public class Entry
    {
        public DateTime m_published;
        public DateTime m_updated;
        public string m_feedId = "";
        public string m_id = "";
        public string m_title = "";
        public string m_contentType = "";
        public string m_content = "";
        public string m_link_Self = "";
        public string m_link_Alt = "";
        public string m_author = "";
        public bool m_read = false;

        public Entry()
        {
            m_updated = new DateTime(1800, 1, 1);
            m_published = new DateTime(1800, 1, 1);
        }

        public void readFromXml(XmlReader reader)
        {
            string readAttr = reader.GetAttribute("read");
            // GetAttribute returns null when the element has no read attribute, and the Equals
            // call then throws, so the element must carry one. Only the exact lowercase "true"
            // sets the flag.
            m_read = (readAttr.Equals("true"));

            // Reads until Read returns false, so a later element with one of these names
            // overwrites the earlier value.
            while (reader.Read())
            {
                string name = reader.NodeType == XmlNodeType.Element ? reader.LocalName : "";

                if (name == "published")
                {
                    // DateTime.Parse uses the current culture and throws on text it cannot parse.
                    m_published = DateTime.Parse(reader.ReadString());
                }
                else if (name == "id")
                {
                    m_id = reader.ReadString();
                }
                else if (name == "title")
                {
                    m_title = reader.ReadString();
                }
                else if (name == "content")
                {
                    // Only the type attribute of content is kept, and an absent attribute becomes
                    // an empty string.
                    m_contentType = reader.GetAttribute("type") ?? "";
                }
                else if (name == "author")
                {
                    XmlReader subtree = reader.ReadSubtree();
                    // subtree.Read moves the underlying reader, so checking reader here sees the
                    // node the subtree is on. For <author><name>A</name></author>, the first inner
                    // element gives "A".
                    while (subtree.Read())
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName != "author")
                        {
                            m_author = reader.ReadString();
                            break;
                        }
                }
            }
        }

        public bool equals(object obj)
        {
            if (obj is Entry)
            {
                Entry a = (Entry)obj;
                // Every field must match, including the read flag, so the same entry read and
                // unread is not equal.
                if (this.m_id.Equals(a.m_id) &&
                    this.m_read == a.m_read &&
                    this.m_author.Equals(a.m_author) &&
                    this.m_content.Equals(a.m_content) &&
                    this.m_contentType.Equals(a.m_contentType) &&
                    this.m_feedId.Equals(a.m_feedId) &&
                    this.m_link_Alt.Equals(a.m_link_Alt) &&
                    this.m_link_Self.Equals(a.m_link_Self) &&
                    this.m_published.Equals(a.m_published) &&
                    this.m_title.Equals(a.m_title) &&
                    this.m_updated.Equals(a.m_updated)
                    ) //then compare
                    return true;
            }
            return false;
        }
    }
}
