// Stand-in for NetOffice's PowerPointApi.dll: the PowerPoint objects, events and add-in base the
// PowerPoint add-in (001) uses. PowerPoint is not here; a host opens and saves presentations through
// Presentations.Open and Presentation.Save, which raise the events PowerPoint would raise.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NetOffice.PowerPointApi
{
    public delegate void Application_PresentationOpenEventHandler(Presentation pres);

    /// <summary>Raised before a presentation is saved.</summary>
    public delegate void Application_PresentationSaveEventHandler(Presentation pres);

    public partial class Application : COMObject
    {
        /// <param name="path">The folder of the PowerPoint program.</param>
        public Application(string path)
        {
            Path = path;
            Presentations = new Presentations(this);
        }

        public event Application_PresentationOpenEventHandler PresentationOpenEvent;
        public event Application_PresentationSaveEventHandler PresentationSaveEvent;

        public string Path { get; }
        public Presentations Presentations { get; }

        internal void RaiseOpen(Presentation pres) => PresentationOpenEvent?.Invoke(pres);
        internal void RaiseSave(Presentation pres) => PresentationSaveEvent?.Invoke(pres);
    }

    /// <summary>The presentations open in one Application.</summary>
    public partial class Presentations : COMObject, IEnumerable
    {
        private readonly Application application;
        internal readonly List<Presentation> Items = new List<Presentation>();

        internal Presentations(Application application) => this.application = application;

        public int Count { get { lock (Items) return Items.Count; } }

        /// <summary>Opens a file or an https address and raises PresentationOpenEvent.</summary>
        public Presentation Open(string fileName)
        {
            var pres = new Presentation(application, fileName);
            lock (Items) Items.Add(pres);
            application.RaiseOpen(pres);
            return pres;
        }

        public IEnumerator GetEnumerator() { lock (Items) return Items.ToArray().GetEnumerator(); }
    }

    public partial class Presentation : COMObject
    {
        private readonly Application application;

        internal Presentation(Application application, string fullName)
        {
            this.application = application;
            FullName = fullName;
            int cut = fullName.LastIndexOfAny(new[] { '/', '\\' });
            Path = fullName.Substring(0, Math.Max(cut, 0));
            Name = fullName.Substring(cut + 1);
        }

        /// <summary>The folder, or the https address of the folder for an online presentation.</summary>
        public string Path { get; }
        public string Name { get; }
        public string FullName { get; }

        /// <summary>Raises PresentationSaveEvent.</summary>
        public void Save() => application.RaiseSave(this);

        /// <summary>Removes the presentation from its Application's Presentations.</summary>
        public void Close() { lock (application.Presentations.Items) application.Presentations.Items.Remove(this); }
    }
}

namespace NetOffice.PowerPointApi.Tools
{
    /// <summary>Base of a PowerPoint COM add-in: Application is PowerPoint's, once connected.</summary>
    public abstract partial class COMAddin : NetOffice.Tools.COMAddinBase
    {
        protected internal Application Application { get; private set; }

        protected override void SetApplication(object application) => Application = (Application)application;
    }
}
