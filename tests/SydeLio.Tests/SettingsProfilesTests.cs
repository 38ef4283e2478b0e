using SydeLio.Languages;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class SettingsProfilesTests
    {
        readonly AppFixture app;
        public SettingsProfilesTests(AppFixture app) => this.app = app;

        [Fact]
        public void ProfilesAreListedFromTheServerAndOneOpens()
        {
            var screen = app.Open("Profiles");
            // the warning is asked once per page
            if (screen.Contains(AppResources.PopupCustomProfileSettingsDangerText))
                screen = app.Do("answer " + AppResources.IAgree);
            screen = app.DoUntil("show", "ASI example");
            Assert.Contains("(tap) ASI example | by anonymous", screen);
            screen = app.Do("tap ASI example");
            Assert.Contains("== Profile detail ==", screen);
            Assert.Contains("Example hub motor", screen);
            Assert.Contains("ASI controller parameters as an XML file", screen);
            Assert.Contains("(tap) ASI example parameters", screen);
        }
    }
}
