using CDMOfficeComMSExcel;
using NetOffice.ExcelApi;
using Xunit;

namespace CDMOfficeComAddins.Tests
{
    public class ExcelTests : AddinTestBase
    {
        const string Book = "/docs/book.xlsx";
        readonly Application app = new Application(Dir);

        // Excel joins folder and name with a backslash, so that is the local path it forgets.
        public ExcelTests() : base("Excel", "EXCEL.EXE", "/docs\\book.xlsx") { }

        Application Connected()
        {
            Connect(new MSExcel(), app);
            return app;
        }

        [Fact]
        public void SaveAsOntoAMappedDriveHandsItOver()
        {
            var book = app.Workbooks.Add();
            Connected();
            book.SaveAs(Book);

            Assert.Equal(new[] { Online + "book.xlsx" }, Started());
            Assert.Equal(0, app.Workbooks.Count);
            Assert.Equal(2, Mru().Length);

            // The online copy opening in this Excel marks the handover done.
            app.Workbooks.Open(Online + "book.xlsx");
            Assert.True(WaitUntil(() => Mru().Length == 1));
            Assert.EndsWith("/docs/other.txt", Mru()[0]);
        }

        [Fact]
        public void OpeningAMappedWorkbookHandsItOver()
        {
            Connected().Workbooks.Open(Book);

            Assert.Equal(Online + "book.xlsx", Started()[0]);
            Assert.Equal(0, app.Workbooks.Count);
        }

        [Fact]
        public void LeavesWorkbooksWithoutAMappingAlone()
        {
            Unmap();
            Connected().Workbooks.Add().SaveAs(Book);
            Map('Z');
            Connect(new MSExcel(), app);
            app.Workbooks.Open(Book);

            Assert.Null(Started(1500));
            Assert.Equal(2, app.Workbooks.Count);
        }

        [Fact]
        public void StartsNothingForAnotherUserAndKeepsTheWorkbook()
        {
            SignIn("bob@contoso.com");
            Connected().Workbooks.Open(Book);

            Assert.Null(Started(1000));
            Assert.Equal(1, app.Workbooks.Count);
            Assert.Equal(2, Mru().Length);
        }

        [Fact]
        public void StartsOnceWhileAHandoverIsPending()
        {
            Connected().Workbooks.Open(Book);
            Assert.NotNull(Started());
            System.IO.File.Delete(System.IO.Path.Combine(Dir, "EXCEL.EXE.args"));
            app.Workbooks.Open(Book);

            Assert.Null(Started(1000));
            Assert.Equal(1, app.Workbooks.Count);
            app.Workbooks.Open(Online + "book.xlsx");
            Assert.True(WaitUntil(() => Mru().Length == 1));
        }
    }
}
