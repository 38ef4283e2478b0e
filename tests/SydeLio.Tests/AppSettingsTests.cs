using Xunit;

namespace SydeLio.Tests
{
    /// <summary>App preferences (AppSettingsPage → StoredSettings → the app's properties), across restarts of the start command.</summary>
    [Collection("App")]
    public class AppSettingsTests
    {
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
        }
    }
}
