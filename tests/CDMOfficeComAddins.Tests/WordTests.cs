using System.Collections.Generic;
using CDMOfficeComMSWord;
using NetOffice.WordApi;
using Xunit;

namespace CDMOfficeComAddins.Tests
{
    public class WordTests : AddinTestBase
    {
        const string Report = "/docs/report.docx";
        readonly Application app = new Application(Dir);
        readonly List<string> saves = new List<string>();

        public WordTests() : base("Word", "WINWORD.EXE", Report)
        {
            app.DocumentBeforeSaveEvent += (Document doc, ref bool saveAsUI, ref bool cancel) => { if (!saveAsUI) saves.Add(doc.Path + "/" + doc.Name); };
        }

        Application Connected()
        {
            Connect(new MSWord(), app);
            return app;
        }

        [Fact]
        public void OpeningAMappedDocumentHandsItOver()
        {
            Connected().Documents.Open(Report);

            Assert.Equal(new[] { "/n", Online + "report.docx", "/o", "" }, Started());
            Assert.Equal(0, app.Documents.Count);
            Assert.Equal(2, Mru().Length);

            // The online copy opening in this Word marks the handover done: the recent-files entry
            // goes and the online copy is saved.
            app.Documents.Open(Online + "report.docx");
            Assert.True(WaitUntil(() => Mru().Length == 1));
            Assert.EndsWith("/docs/other.txt", Mru()[0]);
            Assert.True(WaitUntil(() => saves.Count == 1));
            Assert.Equal(Online + "report.docx", saves[0]);
        }

        [Fact]
        public void HandsOverADocumentInANestedFolder()
        {
            const string url = "https://contoso.sharepoint.com/sites/team/Shared Documents/legal/2024/contract.docx";
            Connected().Documents.Open("/legal/2024/contract.docx");
            Assert.Equal(url, Started()[1]);

            // The online copy matches the pending handover, which saves it.
            app.Documents.Open(url);
            Assert.True(WaitUntil(() => saves.Count == 1));
        }

        [Fact]
        public void SaveAsOntoAMappedDriveHandsItOver()
        {
            var doc = app.Documents.Add();
            Connected();
            doc.Save();
            Assert.Null(Started(500));

            doc.SaveAs(Report);
            Assert.Equal(Online + "report.docx", Started()[1]);
            // Word closes the local copy once the program has been started.
            Assert.True(WaitUntil(() => app.Documents.Count == 0));
        }

        [Fact]
        public void LeavesCancelledSaveAsAndUnmappedDocumentsAlone()
        {
            app.DocumentBeforeSaveEvent += (Document doc, ref bool saveAsUI, ref bool cancel) => cancel = doc.Name == "Document1";
            Connected().Documents.Add().SaveAs(Report);
            Unmap();
            var unmapped = new Application(Dir);
            Connect(new MSWord(), unmapped);
            unmapped.Documents.Add().SaveAs(Report);
            Map('Z');
            Connect(new MSWord(), unmapped);
            unmapped.Documents.Open(Report);

            Assert.Null(Started(1500));
            Assert.Equal(1, app.Documents.Count);
            Assert.Equal(2, unmapped.Documents.Count);
        }

        [Fact]
        public void StartsNothingForAnotherUserAndKeepsTheDocument()
        {
            SignIn("bob@contoso.com");
            Connected().Documents.Open(Report);

            Assert.Null(Started(1000));
            Assert.Equal(1, app.Documents.Count);
        }

        [Fact]
        public void StartsOnceWhileAHandoverIsPending()
        {
            Connected().Documents.Open(Report);
            Assert.NotNull(Started());
            System.IO.File.Delete(System.IO.Path.Combine(Dir, "WINWORD.EXE.args"));
            app.Documents.Open(Report);

            Assert.Null(Started(1000));
            Assert.Equal(1, app.Documents.Count);
            app.Documents.Open(Online + "report.docx");
            Assert.True(WaitUntil(() => Mru().Length == 1));
        }

        [Fact]
        public void KeepsTheOnlineCopyUnsavedWhenAnotherDocumentIsActive()
        {
            // Subscribed before the add-in, so a new document is active when the online copy's
            // open reaches it.
            app.DocumentOpenEvent += doc => { if (doc.Path.StartsWith("https")) app.Documents.Add(); };
            Connected().Documents.Open(Report);
            Assert.NotNull(Started());
            app.Documents.Open(Online + "report.docx");

            Assert.True(WaitUntil(() => Mru().Length == 1));
            System.Threading.Thread.Sleep(200);
            Assert.Empty(saves);
        }
    }
}
