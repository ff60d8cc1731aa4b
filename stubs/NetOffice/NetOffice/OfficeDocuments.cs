// Stand-in part of NetOffice's core assembly (see NetOffice.cs): what the stand-in hosts' documents
// share. PowerPoint's Presentations, Word's Documents and Excel's Workbooks hold the documents open
// in one Application; each document knows its folder and name, and Close takes it off the list.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NetOffice
{
    /// <summary>A document open in a host Application.</summary>
    public abstract class OfficeDocument : COMObject
    {
        private readonly IList openIn;

        protected OfficeDocument(IList openIn, string fullName)
        {
            this.openIn = openIn;
            SetName(fullName);
        }

        /// <summary>The folder, or the https address of the folder for an online document.</summary>
        public string Path { get; private set; }
        public string Name { get; private set; }

        /// <summary>Removes the document from its Application's list.</summary>
        public void Close() { lock (openIn) openIn.Remove(this); }

        protected void SetName(string fullName)
        {
            int cut = fullName.LastIndexOfAny(new[] { '/', '\\' });
            Path = fullName.Substring(0, Math.Max(cut, 0));
            Name = fullName.Substring(cut + 1);
        }
    }

    /// <summary>The documents open in one host Application.</summary>
    public abstract class OfficeDocuments<T> : COMObject, IEnumerable where T : OfficeDocument
    {
        internal readonly List<T> Items = new List<T>();

        public int Count { get { lock (Items) return Items.Count; } }

        /// <summary>Puts a document the host opened or created on the list.</summary>
        protected T Insert(T document)
        {
            lock (Items) Items.Add(document);
            return document;
        }

        public IEnumerator GetEnumerator() { lock (Items) return Items.ToArray().GetEnumerator(); }
    }
}
