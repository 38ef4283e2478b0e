using SydeLio.Utils;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class FirmwareReleasesTests
    {
        readonly AppFixture app;
        public FirmwareReleasesTests(AppFixture app) => this.app = app;

        [Fact]
        public void ReleasesAreListedNewestFirstAndOneShowsItsNotes()
        {
            app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            app.Open("Firmware versions");
            var screen = app.DoUntil("show", "1.0.0");
            Assert.Matches(@"\(row\) 1\.1\.0 \| Jun 1 2024 \| Beta \| release[\s\S]*\(row\) 1\.0\.0 \| Mar 1 2024 \| Stable \| release", screen);
            // the test build is given out only by its id
            Assert.DoesNotContain("1.1.1", screen);
            screen = app.Do("tap 1.0.0");
            Assert.Contains("== Firmware release ==", screen);
            Assert.Contains("First stable release.", screen);
        }

        [Fact]
        public void AReleaseGivenOutByItsIdIsListedWithThatCode()
        {
            app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            app.Open("Firmware versions");
            app.DoUntil("show", "1.0.0");
            try
            {
                app.Do("tap I have a code");
                var screen = app.DoUntil("answer 3", "1.1.1");
                Assert.Contains("(row) 1.1.1 | Jul 1 2024 | Beta | debug", screen);
                Assert.Contains("Test build, given out by its id.", app.Do("tap 1.1.1"));
            }
            finally
            {
                StoredSettings.SpecificFirmwareId = null;
                StoredSettings.Save();
            }
        }
    }
}
