// Stand-in for NetOffice's WordApi.dll: the Word objects, events and add-in base the Word add-in
// (003) uses. Word is not here; a host opens, creates and saves documents through Documents.Open,
// Documents.Add, Document.SaveAs and Document.Save, which raise the events Word would raise.
using System;

namespace NetOffice.WordApi
{
    public delegate void Application_DocumentOpenEventHandler(Document doc);

    /// <summary>Raised before a document is saved; saveAsUI is true when the Save As dialog shows.</summary>
    public delegate void Application_DocumentBeforeSaveEventHandler(Document doc, ref bool saveAsUI, ref bool cancel);

    public partial class Application : COMObject
    {
        private volatile int backgroundSavingStatus;

        /// <param name="path">The folder of the Word program.</param>
        public Application(string path)
        {
            Path = path;
            Documents = new Documents(this);
        }

        public event Application_DocumentOpenEventHandler DocumentOpenEvent;
        public event Application_DocumentBeforeSaveEventHandler DocumentBeforeSaveEvent;

        public string Path { get; }
        public Documents Documents { get; }

        /// <summary>Above zero while a save is being written.</summary>
        public int BackgroundSavingStatus { get => backgroundSavingStatus; internal set => backgroundSavingStatus = value; }

        /// <summary>The document opened or created last, of those still open.</summary>
        public Document ActiveDocument { get { lock (Documents.Items) return Documents.Items.Count > 0 ? Documents.Items[Documents.Items.Count - 1] : null; } }

        internal void RaiseOpen(Document doc) => DocumentOpenEvent?.Invoke(doc);

        internal bool RaiseBeforeSave(Document doc, bool saveAsUI)
        {
            bool cancel = false;
            DocumentBeforeSaveEvent?.Invoke(doc, ref saveAsUI, ref cancel);
            return cancel;
        }
    }

    /// <summary>The documents open in one Application.</summary>
    public partial class Documents : OfficeDocuments<Document>
    {
        private readonly Application application;

        internal Documents(Application application) => this.application = application;

        /// <summary>Opens a file or an https address and raises DocumentOpenEvent.</summary>
        public Document Open(string fileName)
        {
            var doc = Insert(new Document(application, fileName) { Saved = true });
            application.RaiseOpen(doc);
            return doc;
        }

        /// <summary>Creates a new, never saved document.</summary>
        public Document Add() => Insert(new Document(application, "Document" + (Count + 1)));
    }

    public partial class Document : OfficeDocument
    {
        private static readonly Random Rsids = new Random();
        private volatile bool saved;

        internal Document(Application application, string fullName) : base(application.Documents.Items, fullName)
        {
            Application = application;
            lock (Rsids) CurrentRsid = Rsids.Next(1, int.MaxValue);
        }

        public Application Application { get; }
        public bool Saved { get => saved; set => saved = value; }

        /// <summary>The random number that marks this editing session's changes.</summary>
        public int CurrentRsid { get; }

        /// <summary>Saves in place: DocumentBeforeSaveEvent first, without the dialog.</summary>
        public void Save()
        {
            if (!Application.RaiseBeforeSave(this, false)) Saved = true;
        }

        /// <summary>
        /// Saves under a new name as the Save As dialog does: DocumentBeforeSaveEvent first, and
        /// BackgroundSavingStatus above zero until the document carries its new name.
        /// </summary>
        public void SaveAs(string fileName)
        {
            Application.BackgroundSavingStatus++;
            try
            {
                if (Application.RaiseBeforeSave(this, true)) return;
                SetName(fileName);
                Saved = true;
            }
            finally { Application.BackgroundSavingStatus--; }
        }
    }
}

namespace NetOffice.WordApi.Events
{
    /// <summary>Word's application event interface; only its namespace is used here.</summary>
    public partial interface ApplicationEvents4 { }
}

namespace NetOffice.WordApi.Tools
{
    /// <summary>Base of a Word COM add-in: Application is Word's, once connected.</summary>
    public abstract partial class COMAddin : NetOffice.Tools.COMAddinBase
    {
        protected internal Application Application { get; private set; }

        protected override void SetApplication(object application) => Application = (Application)application;
    }
}
