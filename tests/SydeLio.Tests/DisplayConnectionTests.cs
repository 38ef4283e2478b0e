using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Texts;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The link to the display behind the licence check: start-up requests, live polling, a lost link.</summary>
    [Collection("App")]
    public class DisplayConnectionTests
    {
        readonly AppFixture app;
        public DisplayConnectionTests(AppFixture app) => this.app = app;

        static string T(string key) => LocalizationResourceManager.Instance[key];

        [Fact]
        public void ConnectingRunsTheStartUpRequestsAndLiveDataIsPolledWhileTheDashboardShows()
        {
            if (Util.IsConnected)
            {
                app.ListDisplay();
                app.Do("tap Disconnect");
                Assert.True(app.WaitFor(() => !app.Display.IsConnected));
            }
            using var log = app.RecordFrames();
            app.ConnectDisplay();
            var frames = log.Frames;
            // app identity, display identity, time, settings, statistics, then live data
            Assert.Equal(new[] { "2E18", "2212", "2E0A", "2229", "220B", "223A" }, log.Requests.Take(6));
            Assert.All(frames, f => Assert.Equal((byte?)0, f.Reply?[0]));
            Assert.Equal(frames[1].Reply, DBCache.Get(DBKey.LAST_DISPLAY_IDENTITY));
            Assert.Equal(frames[3].Reply, DBCache.Get(DBKey.DISPLAY_SETTINGS));
            var clock = app.Display.Display.DisplayTime.Value;
            Assert.True(Math.Abs((clock.TimeOfDay - DateTime.Now.TimeOfDay).TotalMinutes) < 1, $"display time {clock}");
            Assert.True(log.Requests.Count(r => r == "223A") > 1, "live data was not polled while the dashboard showed");
            // the dashboard is left: polling stops
            var polled = log.Frames.Count;
            Thread.Sleep(500);
            Assert.Equal(polled, log.Frames.Count);
            Assert.Contains(T("StatusConnected"), app.Open("Search"));
        }

        [Fact]
        public void ALostLinkIsShownAndTheAppReconnectsInTheBackground()
        {
            app.ConnectDisplay();
            app.Open("App settings");
            app.Do($"pick {app.Num("Background reconnection", "picker")} 10 s");
            try
            {
                app.Open("Search");
                using var log = app.RecordFrames();
                app.Display.DropLink("out of range");
                var screen = app.DoUntil("show", T("StatusConnectionLost"));
                Assert.Contains(T("ToastConnectionLost"), screen);
                Assert.Contains(T("StatusConnectionLost"), screen);
                Assert.False(Util.IsConnected);
                Assert.True(app.WaitFor(() => log.Requests.Contains("2212"), 20), "the app did not reconnect");
                Assert.True(Util.IsConnected);
            }
            finally
            {
                app.Open("App settings");
                app.Do($"pick {app.Num("Background reconnection", "picker")} 30 s");
                app.Home();
            }
        }
    }
}
