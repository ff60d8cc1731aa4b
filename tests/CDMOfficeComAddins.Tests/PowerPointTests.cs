using CDMOfficeComMSPowerPoint;
using NetOffice.PowerPointApi;
using Xunit;

namespace CDMOfficeComAddins.Tests
{
    public class PowerPointTests : AddinTestBase
    {
        const string Deck = "/docs/deck.pptx";
        readonly Application app = new Application(Dir);

        public PowerPointTests() : base("PowerPoint", "POWERPNT.EXE", Deck) { }

        Application Connected()
        {
            Connect(new MSPowerPoint(), app);
            return app;
        }

        [Fact]
        public void OpeningAMappedPresentationHandsItOver()
        {
            Connected().Presentations.Open(Deck);

            Assert.Equal(new[] { Online + "deck.pptx", "/ou", "" }, Started());
            Assert.Equal(0, app.Presentations.Count);
            Assert.True(WaitUntil(() => Mru().Length == 1));
            Assert.EndsWith("/docs/other.txt", Mru()[0]);
        }

        [Fact]
        public void SavingAPresentationHandsItOver()
        {
            var pres = app.Presentations.Open(Deck);
            Connected();
            pres.Save();

            Assert.Equal(Online + "deck.pptx", Started()[0]);
            Assert.True(WaitUntil(() => Mru().Length == 1));
        }

        [Fact]
        public void LeavesPresentationsWithoutAMappingAlone()
        {
            Unmap();
            Connected().Presentations.Open(Deck).Save();
            Map('Z');
            Connect(new MSPowerPoint(), app);
            app.Presentations.Open(Deck);

            Assert.Null(Started(1000));
            Assert.Equal(2, app.Presentations.Count);
            Assert.Equal(2, Mru().Length);
        }

        [Fact]
        public void StartsNothingForAnotherUserAndKeepsThePresentation()
        {
            SignIn("bob@contoso.com");
            Connected().Presentations.Open(Deck);

            Assert.Null(Started(1000));
            Assert.Equal(1, app.Presentations.Count);
            Assert.Equal(2, Mru().Length);
        }
    }
}
