using Xunit;
using static MinoVan.Client.App.Tests.AppFixture;

namespace MinoVan.Client.App.Tests
{
    public class SessionTests
    {
        [Fact]
        public void SignInWithPasswordShowsTheMeetingList()
        {
            var screen = SignIn();
            Assert.Contains("== MeetingPage", screen);
            Assert.Contains("Team meeting", screen);
        }
    }
}
