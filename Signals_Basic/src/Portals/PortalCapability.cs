/*
 * Parses an XML capability string into a list of PortalInterface objects, one for each Interface
 * element, taking its id and product attributes. If the XML fails to load, the exception is
 * swallowed and the document stays empty, so the list ends up empty. The list is created on first
 * read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;

namespace Signals_Basic.Portals
{
    public class PortalCapability
    {
        public PortalCapability(string capabilities)
        {
            XmlDocument doc = new XmlDataDocument();
            // With a null resolver, external resources referenced by the XML are not fetched.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(capabilities);
            }
            catch (Exception)
            {
            }
            // After a failed load this node list is empty, so no interfaces are added.
            LoadInterfaces(doc.GetElementsByTagName("Interface"));
        }

        private List<PortalInterface> portalInterfaces;
        public List<PortalInterface> PortalInterfaces
        {
            get { return portalInterfaces ?? (portalInterfaces = new List<PortalInterface>()); }
        }

        public bool HasInterfaces
        {
            get{return false;}
        }

        private void LoadInterfaces(XmlNodeList nodes)
        {
            foreach (XmlElement element in nodes)
            {
                ParseInterface(element);
            }
        }

        private void ParseInterface(XmlElement e)
        {
            // If either attribute is missing, the indexer returns null and the resulting
            // NullReferenceException escapes from the constructor.
            string id = e.Attributes["id"].Value;
            string product = e.Attributes["product"].Value;
            // The product attribute becomes the interface's Name.
            this.PortalInterfaces.Add(new PortalInterface(id, product));
        }
    }

    /// <summary>
    /// Both the debugger display and ToString show the interface as "ID: Name".
    /// </summary>
    [DebuggerDisplay("{Name}: {ID}")]
    public class PortalInterface
    {
        public PortalInterface(string ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
        }

        public string ID { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", ID, Name);
        }
    }
}
