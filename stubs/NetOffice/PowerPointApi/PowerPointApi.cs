// Stand-in for NetOffice's PowerPointApi.dll: the PowerPoint objects, events and add-in base the
// PowerPoint add-in (001) uses. PowerPoint is not here; a host opens and saves presentations through
// Presentations.Open and Presentation.Save, which raise the events PowerPoint would raise.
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
    public partial class Presentations : OfficeDocuments<Presentation>
    {
        private readonly Application application;

        internal Presentations(Application application) => this.application = application;

        /// <summary>Opens a file or an https address and raises PresentationOpenEvent.</summary>
        public Presentation Open(string fileName)
        {
            var pres = Insert(new Presentation(application, fileName));
            application.RaiseOpen(pres);
            return pres;
        }
    }

    public partial class Presentation : OfficeDocument
    {
        private readonly Application application;

        internal Presentation(Application application, string fullName) : base(application.Presentations.Items, fullName)
        {
            this.application = application;
            FullName = fullName;
        }

        public string FullName { get; }

        /// <summary>Raises PresentationSaveEvent.</summary>
        public void Save() => application.RaiseSave(this);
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
