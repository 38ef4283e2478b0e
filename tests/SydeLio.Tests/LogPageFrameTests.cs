using System.Text.RegularExpressions;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The log page's raw frame: the picked frame's request sent to the connected display, its reply shown in the log.</summary>
    [Collection("App")]
    public class LogPageFrameTests
    {
        readonly AppFixture app;
        public LogPageFrameTests(AppFixture app) => this.app = app;

        static int ReplyLines(string screen) => Regex.Matches(screen, @"DisplaySettingsNewRead\nWrite\[4\]: 22 29 [0-9A-F]{2} [0-9A-F]{2}\nRead\[34\]: 00 29( [0-9A-F]{2}){32}\n").Count;

        [Fact]
        public void ThePickedFrameIsSentAndItsReplyShowsInTheLog()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.Open("Log");
            var before = ReplyLines(app.Do("pick Frame Display settings"));
            app.Do("tap Send");
            Assert.True(app.WaitFor(() => ReplyLines(app.Do("show")) == before + 1), "no reply line in the log");
            app.Open("Search");
        }
    }
}
