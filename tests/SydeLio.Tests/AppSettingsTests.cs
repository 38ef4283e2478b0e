using SydeLio.Utils;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>App preferences (AppSettingsPage → StoredSettings → the app's properties), across restarts of the start command.</summary>
    [Collection("App")]
    public class AppSettingsTests
    {
        readonly AppFixture app;
        public AppSettingsTests(AppFixture app) => this.app = app;

        /// <summary>Sets the preferred units on the display settings page and writes them to the display.</summary>
        void Units(string units)
        {
            app.Open("Display settings");
            app.Do($"pick {app.Num("Preferred units", "picker")} {units}");
            Assert.Contains("write successfully", app.DoUntil($"tap {app.Num("Write", "button")}", "write successfully"));
        }

        // the App settings page of a fresh phone: [4] startup connection, [6] background reconnection, [12] dark theme, [61] ride start threshold
        static readonly string[] Shown = { "[4] (picker) Startup connection = ", "[6] (picker) Background reconnection = ", "[12] (checkbox) = ", "[61] (entry) = " };

        static string[] Settings(string phone, params string[] commands)
        {
            var output = AppFixture.RunLauncher(phone, new[] { "tap Skip", "menu App settings" }.Concat(commands).Append("quit").ToArray());
            var page = output.Substring(output.LastIndexOf("== App settings =="));
            return Shown.Select(s => page.Split('\n').First(l => l.StartsWith(s)).Substring(s.Length)).ToArray();
        }

        [Fact]
        public void ChangedSettingsAreStoredAndAnAppUpdateResetsTheConnectionOnes()
        {
            var phone = Directory.CreateTempSubdirectory("sydelio-settings-").FullName;
            var defaults = Settings(phone);
            var changed = Settings(phone, "pick 4 Manual", "pick 6 60 s", "toggle 12", "type 61 7");
            Assert.Equal(new[] { "\"Manual\"", "\"60 s\"", "[x]", "\"7\"" }, changed.Select(s => s.Split("  {")[0]));
            Assert.NotEqual(defaults, changed);
            Assert.Equal(changed, Settings(phone));

            // another app version: the connection settings go back to the build's defaults, the others stay
            var store = Path.Combine(phone, "files", "PropertyStore.forms");
            File.WriteAllText(store, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(store), "(<Key>AppVersion</Key><Value[^>]*>)[^<]*", "${1}0.9"));
            Assert.Equal(new[] { defaults[0], defaults[1], changed[2], changed[3] }, Settings(phone));

            // in miles the threshold is typed and shown in feet: 98 ft is stored as 30 m, and showing it again keeps 30 m
            app.SignIn();
            app.ConnectDisplay();
            var threshold = MySettings.Default.AltitudeAccuracyThreshold;
            try
            {
                Units("miles");
                app.Open("App settings");
                app.Do($"type {app.Num("Altitude accuracy threshold (ft)", "entry")} 98");
                for (int i = 0; i < 2; i++)
                    Assert.Contains("(entry) = \"98\"", app.Open("App settings"));
                Assert.Equal(30, MySettings.Default.AltitudeAccuracyThreshold);
            }
            finally
            {
                Units("km");
                MySettings.Default.AltitudeAccuracyThreshold = threshold;
            }
        }
    }
}
