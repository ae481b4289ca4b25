/*
 * Turns the subscription catalogue XML into an array of Workspace objects in document order,
 * scanning elements once with a forward-only reader. A workspace element opens a new group with a
 * fresh collection list, and each later collection element is parsed and attached to the most
 * recent workspace.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

using LORROLIO.Models;

namespace LORROLIO.Communications
{
    /// <summary>
    /// Reads the channels offered for subscription, grouped in workspaces:
    /// <workspaces>
    ///   <workspace title="...">
    ///     <entry><collection href="..."><id>324</id><title>...</title></collection></entry>
    ///     ...
    ///   </workspace>
    /// </workspaces>
    /// Each collection is read by CollectionArrayXMLSerializer.parseNode; collections without an id
    /// are left out. Writing is not supported.
    /// </summary>
    class WorkspaceArrayXMLSerializer : ISerializer
    {
        public void serialize(object obj, Stream stream)
        {
        }

        public object deserialize(Stream stream)
        {
            List<Workspace> workspaces = new List<Workspace>();
            // Stays null until the first workspace element, so collection elements that come
            // before any workspace are ignored.
            List<Collection> feeds = null;

            XmlTextReader reader = new XmlTextReader(stream);
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (reader.LocalName == "workspace")
                {
                    Workspace workspace = new Workspace();
                    workspace.Title = reader.GetAttribute("title");
                    workspaces.Add(workspace);
                    feeds = new List<Collection>();
                }
                else if (reader.LocalName == "collection" && feeds != null)
                {
                    Collection collection = CollectionArrayXMLSerializer.parseNode(reader);
                    if (collection != null)
                    {
                        feeds.Add(collection);
                        // The array is rebuilt after every added collection, so it always matches
                        // the list; a workspace with no collections keeps Workspace's default
                        // empty array.
                        workspaces[workspaces.Count - 1].feeds = feeds.ToArray();
                    }
                }
            }
            return workspaces.ToArray();
        }
    }
}
