using System.Text.RegularExpressions;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class DashboardTests
    {
        readonly AppFixture app;
        public DashboardTests(AppFixture app) => this.app = app;

        [Fact]
        public void TheDashboardShowsLiveSpeedAndBatteryAndItsControlsReachTheDisplay()
        {
            app.ConnectDisplay();
            var display = app.Display.Display;
            if (!display.Riding)
                display.StartRide();
            display.CruiseSpeed = 18;
            // trip counters on the display: 5.0 km so far
            var stats = display.GetRegister(0x0B);
            stats[14] = 50;
            stats[15] = 0;
            display.SetRegister(0x0B, stats);
            try
            {
                var screen = app.DoUntil("tap Dashboard", "] 18.0\n");
                Assert.Contains("] 18.0\n", screen);
                var battery = Regex.Match(screen, @"\] (\d+)\n *\[\d+\] 1st battery %").Groups[1].Value;
                Assert.Equal(display.GetRegister(0x3A)[6].ToString(), battery);

                var level = display.AssistLevel;
                app.Do("tap +");
                Assert.True(app.WaitFor(() => display.AssistLevel == level + 1), "assist +");
                var light = display.Light;
                app.Do("tap Light");
                Assert.True(app.WaitFor(() => display.Light != light), "light");
                app.Do("tap <IconLockOpen>");
                app.Do("answer Confirm");
                Assert.True(app.WaitFor(() => display.Lock), "lock");
                app.Do("tap \"Running time\"");
                Assert.True(app.WaitFor(() => display.GetRegister(0x0B)[14] == 0), "reset trip");
            }
            finally
            {
                display.CruiseSpeed = 22;
                display.Lock = display.Light = false;
                app.Home();
            }
        }
    }
}
