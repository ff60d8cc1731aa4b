// Stand-in for NetOffice's OfficeApi assembly: the custom XML parts an Office document carries,
// which the Word invoice add-in (008) reaches late-bound (dynamic) through the document's
// underlying object: SelectByNamespace, Count, Item, Add, and a part's XML and Delete.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NetOffice.OfficeApi
{
    /// <summary>A set of custom XML parts: all of a document's, or those of one namespace.</summary>
    public class CustomXMLParts : COMObject
    {
        private readonly List<CustomXMLPart> store;
        private readonly string namespaceUri;

        public CustomXMLParts() : this(new List<CustomXMLPart>(), null) { }

        private CustomXMLParts(List<CustomXMLPart> store, string namespaceUri)
        {
            this.store = store;
            this.namespaceUri = namespaceUri;
        }

        private IEnumerable<CustomXMLPart> Selected => namespaceUri == null ? store : store.Where(p => p.NamespaceURI == namespaceUri);

        public int Count => Selected.Count();

        /// <summary>The part at a 1-based index.</summary>
        public CustomXMLPart Item(object index) => Selected.ElementAt(Convert.ToInt32(index) - 1);

        public CustomXMLParts SelectByNamespace(string namespaceURI) => new CustomXMLParts(store, namespaceURI);

        /// <summary>Adds a part; the XML must be well formed, its root's namespace is the part's namespace.</summary>
        public CustomXMLPart Add(object xml, object schemaCollection)
        {
            var part = new CustomXMLPart(store, XDocument.Parse((string)xml).Root.Name.NamespaceName, (string)xml);
            store.Add(part);
            return part;
        }
    }

    public class CustomXMLPart : COMObject
    {
        private readonly List<CustomXMLPart> store;

        internal CustomXMLPart(List<CustomXMLPart> store, string namespaceUri, string xml)
        {
            this.store = store;
            NamespaceURI = namespaceUri;
            XML = xml;
        }

        public string NamespaceURI { get; }
        public string XML { get; }

        public void Delete() => store.Remove(this);
    }
}
