using SydeLio.Services;
using SydeLio.Utils;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class DirectionsTests
    {
        readonly AppFixture app;
        public DirectionsTests(AppFixture app) => this.app = app;

        [Fact]
        public void AnAddressIsFoundAndTheRouteToItShown()
        {
            // the phone stands in Lisbon
            var track = Path.Combine(app.DataDir, "here.csv");
            File.WriteAllText(track, "38.7000,-9.1500,10\n");
            Environment.SetEnvironmentVariable("SYDELIO_TRACK_FILE", track);
            app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            try
            {
                // stopped first, so that the GPS starts again on this track
                app.UseGps(false);
                app.UseGps(true);
                app.Open("Directions");
                Assert.True(app.WaitFor(() => LocationService.Instance.Position != null), "no position");
                app.Do($"type {app.Num("Search for a place", "entry")} Castelo");
                app.DoUntil("show", "(row) Castelo de Sao Jorge, Lisbon, 1100-129 PT");
                app.Do("tap Castelo de Sao Jorge");
                var screen = app.DoUntil("tap Directions", "Navigate");
                Assert.Matches(@"\] \d+(\.\d+)? km\n.*\] Distance", screen.Replace("\r", ""));
                Assert.Contains("(button) Navigate", screen);
            }
            finally
            {
                app.UseGps(false);
                Environment.SetEnvironmentVariable("SYDELIO_TRACK_FILE", null);
            }
        }
    }
}
