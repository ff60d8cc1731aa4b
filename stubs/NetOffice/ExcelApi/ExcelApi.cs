// Stand-in for NetOffice's ExcelApi.dll: the Excel objects, events and add-in base the Excel add-in
// (004) uses. Excel is not here; a host opens, creates and saves workbooks through Workbooks.Open,
// Workbooks.Add and Workbook.SaveAs, which raise the events Excel would raise.
namespace NetOffice.ExcelApi
{
    public delegate void Application_WorkbookOpenEventHandler(Workbook wb);

    /// <summary>Raised before a workbook is saved; saveAsUI is true when the Save As dialog shows.</summary>
    public delegate void Application_WorkbookBeforeSaveEventHandler(Workbook wb, bool saveAsUI, ref bool cancel);

    public partial class Application : COMObject
    {
        /// <param name="path">The folder of the Excel program.</param>
        public Application(string path)
        {
            Path = path;
            Workbooks = new Workbooks(this);
        }

        public event Application_WorkbookOpenEventHandler WorkbookOpenEvent;
        public event Application_WorkbookBeforeSaveEventHandler WorkbookBeforeSaveEvent;

        public string Path { get; }
        public Workbooks Workbooks { get; }

        internal void RaiseOpen(Workbook wb) => WorkbookOpenEvent?.Invoke(wb);

        internal bool RaiseBeforeSave(Workbook wb, bool saveAsUI)
        {
            bool cancel = false;
            WorkbookBeforeSaveEvent?.Invoke(wb, saveAsUI, ref cancel);
            return cancel;
        }
    }

    /// <summary>The workbooks open in one Application.</summary>
    public partial class Workbooks : OfficeDocuments<Workbook>
    {
        private readonly Application application;

        internal Workbooks(Application application) => this.application = application;

        /// <summary>Opens a file or an https address and raises WorkbookOpenEvent.</summary>
        public Workbook Open(string fileName)
        {
            var wb = Insert(new Workbook(application, fileName) { Saved = true });
            application.RaiseOpen(wb);
            return wb;
        }

        /// <summary>Creates a new, never saved workbook.</summary>
        public Workbook Add() => Insert(new Workbook(application, "Book" + (Count + 1)));
    }

    public partial class Workbook : OfficeDocument
    {
        private volatile bool saved;

        internal Workbook(Application application, string fullName) : base(application.Workbooks.Items, fullName) => Application = application;

        public Application Application { get; }
        public bool Saved { get => saved; set => saved = value; }

        /// <summary>Saves under a new name as the Save As dialog does: WorkbookBeforeSaveEvent first.</summary>
        public void SaveAs(string fileName)
        {
            if (Application.RaiseBeforeSave(this, true)) return;
            SetName(fileName);
            Saved = true;
        }
    }
}

namespace NetOffice.ExcelApi.Tools
{
    /// <summary>Base of an Excel COM add-in: Application is Excel's, once connected.</summary>
    public abstract partial class COMAddin : NetOffice.Tools.COMAddinBase
    {
        protected internal Application Application { get; private set; }

        protected override void SetApplication(object application) => Application = (Application)application;
    }
}
