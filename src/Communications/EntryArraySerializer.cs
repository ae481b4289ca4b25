/*
 * Reads a stream of feed XML and returns an array of Entry objects. deserialize first scans for
 * the feed's "id" element. It then passes each "entry" subtree to parseEntry, which fills one
 * Entry and uses parseAuthor for the author block. Every entry gets the feed id from the first
 * pass, so that id must come before the entries in document order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Xml;
using System.Globalization;

using LORROLIO.Exceptions;
using LORROLIO.Models;

namespace LORROLIO.Communications
{
    internal class EntryArraySerializer : ISerializer
    {

        #region ISerializer Members

        public object deserialize(Stream stream)
        {
            List<Entry> result = new List<Entry>();

            XmlTextReader reader = new XmlTextReader(stream);
            // With XmlResolver set to null, the reader does not resolve external entities or DTDs
            // named in the stream.
            reader.XmlResolver = null;
            
            try{
                string feedId = null;

                // The first element named "id" anywhere in the stream supplies the feed id. If
                // there is none, this loop reads to the end and no entries are found.
                while (feedId == null && reader.Read())
                {
                    if (reader.LocalName == "id")
                    {
                        feedId = reader.ReadString();
                        break;
                    }
                }

                while (reader.Read())
                {
                    if (reader.LocalName == "entry")
                    {
                        // ReadSubtree confines parseEntry to the nodes of this one entry.
                        Entry entry = parseEntry(reader.ReadSubtree());
                        entry.m_feedId = feedId;
                        result.Add(entry);
                    }
                }
            }catch(Exception e)
            {
                // If Handle returns, the entries collected before the failure are still returned
                // below.
                ExceptionHandler.Handle(this, e);
                
            }

            return result.ToArray();
        }

        /// <summary>
        /// Unknown child elements are ignored, and fields with no matching element keep their
        /// defaults.
        /// </summary>
        private Entry parseEntry(XmlReader reader)
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            DateTime defaultDate = new DateTime(1800, 1, 1);

            Entry result = new Entry();

            while (reader.Read())
            {
                // Closing tags have the same local names as opening tags, so they are skipped and
                // only opening tags reach the switch.
                if (reader.NodeType == XmlNodeType.EndElement)
                    continue;

                switch (reader.LocalName)
                {
                    case "id":
                        result.m_id = reader.ReadString();
                        break;
                    case "title":
                        result.m_title = reader.ReadString();
                        break;
                    case "published":
                        try
                        {
                            string date = reader.ReadString();
                            // The pattern is day.month.year hour:minute:second in the invariant
                            // culture, e.g. "25.12.2010 18:30:15". Any other text is caught and
                            // gives 1 January 1800.
                            result.m_published = DateTime.ParseExact(date, "%d.%M.yyyy %H:%m:%s", ci);
                        }
                        catch (Exception e)
                        {
                            result.m_published = defaultDate;
                        }
                        break;
                    case "updated":
                        try
                        {
                            string date = reader.ReadString();
                            result.m_updated = DateTime.ParseExact(date, "%d.%M.yyyy %H:%m:%s", ci);
                        }
                        catch (Exception e)
                        {
                            result.m_updated = defaultDate;
                        }                        
                        break;
                    case "content":
                        // The type attribute is read before ReadString moves the reader past the
                        // start tag.
                        result.m_contentType = reader.GetAttribute("type");
                        result.m_content = reader.ReadString();
                        break;
                    case "author":
                        result.m_author = parseAuthor(reader.ReadSubtree());
                        break;
                    case "link":
                        // Only rel "self" and "alternate" are kept. A later link with the same rel
                        // overwrites the earlier one.
                        if (reader.GetAttribute("rel") == "self")
                            result.m_link_Self = reader.GetAttribute("href");
                        if (reader.GetAttribute("rel") == "alternate")
                            result.m_link_Alt = reader.GetAttribute("href");
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the text of the first "name" element in the author subtree, or null if there is
        /// none.
        /// </summary>
        private string parseAuthor(XmlReader reader)
        {
            while (reader.Read())
                switch (reader.LocalName)
                {
                    case "name":
                        return reader.ReadString();
                }
            return null;
        }

        public void serialize(object obj, Stream stream)
        { }

        #endregion
    }
}
