using System.Collections.Generic;
using System.IO;
using System.Xml;

using LORROLIO.Utils;
using LORROLIO.Models;

namespace LORROLIO.Communications {
    /// <summary>
    /// This class parse an array of collections from an XML string 
    /// parse string like this:
    /// <?xml version="1.0" encoding="utf-8"?>
    /// <feed xmlns="http://www.w3.org/2005/Atom">
    ///	 <title>Collections</title>
    ///	 <entry>
    ///     <collection href="...">
    ///       <id>324</id>
    ///       <title>Nutrición Por Categorías</title>
    ///       <summary />
    ///     </collection>
    ///   </entry>
    ///   <entry>
    ///     <collection href="...">
    ///       <id>325</id>
    ///       <title>Color</title>
    ///       <summary />
    ///     </collection>
    ///   </entry>
    /// </feed>
    /// </summary>
    class CollectionArrayXMLSerializer : ISerializer {
        /// <summary>
        /// Writing is not supported; nothing goes to the stream.
        /// </summary>
        void ISerializer.serialize(object obj, System.IO.Stream stream) {
        }

        /**
         * deserialize method is the most important
         * here we will take an string that is an XML
         * and transform in an array of Collections
         */
        object ISerializer.deserialize(Stream stream) {
            //Add the first root node
            List<LORROLIO.Models.Collection> collections = new List<LORROLIO.Models.Collection>();
            XmlTextReader reader;

            reader = new XmlTextReader(stream);
            // With no resolver, external references such as a DTD are not fetched.
            reader.XmlResolver = null;

            //This parse method read all nodes and call
            // the method parseNode as soon it match a collection node
            while (reader.Read()) {
                if (reader.Name == "collection") {
                    // parseNode returns null for a collection without an id, so the returned array
                    // can hold null elements.
                    collections.Add(parseNode(reader));
                }
            }
            // An empty array, not null, when the feed has no collection elements.
            return collections.ToArray();
        }

        /* Input: XMLTextReader
         * Output: Collection
         * Parse a collection node 
         * if (null) return null
         * if (not null) return Collection
         * */

        public static LORROLIO.Models.Collection parseNode(XmlTextReader reader) {
            LORROLIO.Models.Collection collection = new Collection();

            collection.m_href = reader.GetAttribute("href");            
            // The subtree reader stops at this collection's end tag, so the outer loop continues
            // after it.
            XmlReader xmlsubReader = reader.ReadSubtree();

            while (xmlsubReader.Read()) {
                switch (xmlsubReader.LocalName) {
                    //Get Title
                    case "title":
                        collection.m_title = reader.ReadString();
                        break;
                    //Get Id
                    case "id":
                        collection.m_feedId = reader.ReadString();
                        break;
                    default:
                        break;
                }
            }

            // A missing id makes the entry null; a missing title just leaves m_title null.
            if (collection.m_feedId == null) {
                return null;
            }

            return collection;
        }
    }
}
