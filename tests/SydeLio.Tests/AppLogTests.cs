using System.Text.RegularExpressions;
using SydeLio.State;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The app's log file (Util.sendInfoLogMessage → LogFile) and the log page that exports, shares and clears it.</summary>
    [Collection("App")]
    public class AppLogTests
    {
        readonly AppFixture app;
        public AppLogTests(AppFixture app) => this.app = app;

        static string Shared(string screen, string title) => Regex.Match(screen, $@"\[share\] {title}: (.+)").Groups[1].Value;

        [Fact]
        public void TheLogPageExportsTheLogFileSharesTheDatabasesAndClearsTheLog()
        {
            if (!AppState.Instance.CurrentUser.CanSeeLogPage)
                app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            app.Open("Log");
            var first = Shared(app.Do("tap Download"), "SydeLio Log");
            // the file holds the lines since the start: the three services and the task each runs
            var log = File.ReadAllText(first);
            foreach (var line in new[] { "ProcessConnection_Android started", "Connection task started", "CommunicationProcess_Android started",
                "CommunicationTask Started RunCommunication", "TripProcess_Android started", "TripManagerTask Started" })
                Assert.Contains(line, log);
            // the next export (its name has the second) holds only the lines since, and the last one is deleted
            app.Do("wait 1");
            var second = Shared(app.Do("tap Download"), "SydeLio Log");
            Assert.False(File.Exists(first));
            Assert.DoesNotContain("ProcessConnection_Android started", File.ReadAllText(second));

            Assert.Equal(App.DB_Settings.DBFile, Shared(app.Do("tap Settings DB"), "SydeLio DB download"));
            Assert.Equal(App.DB_Trips.DBFile, Shared(app.Do("tap Trips DB"), "SydeLio DB download"));
            // the frame picker fills in the frame's request bytes and reply length
            var screen = app.Do("pick Frame Live status");
            Assert.Contains("(entry) Bytes = \"22 3A\"", screen);
            Assert.Contains("(entry) Length = \"24\"", screen);

            Assert.Contains("(empty list)", app.Do("tap Clear"));
            Assert.False(File.Exists(Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, Utils.MySettings.DB_FILE_NAME_LOG)));
            app.Open("Search");
        }
    }
}
