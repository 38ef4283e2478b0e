using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SydeLio.Languages;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using SydeLio.Utils.Texts;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The factory test's connector tiles and module status, the new profile's display read, assist levels and the display switched off and on.</summary>
    [Collection("App")]
    public class FactoryTilesProfileReadAndDisplayTests
    {
        readonly AppFixture app;
        public FactoryTilesProfileReadAndDisplayTests(AppFixture app) => this.app = app;

        /// <summary>What the label after the one showing that text shows.</summary>
        string Beside(string label) => app.Phone.Targets[app.Num(label, "label", 1) - 1].Text;

        [Fact]
        public void ConnectorTilesShowTheirNamesAndTheModuleStatusOfAHealthyDisplayIsOk()
        {
            app.SignIn();
            app.ConnectDisplay();
            var screen = app.Open("Display testing");
            foreach (var name in new[] { "Bafang", "Higo", "Julet", "JST-SM" })
                Assert.Contains($"(row) {name}\n", screen);
            app.Do("tap Julet");
            Assert.Equal("Julet 5 pin", Beside("Connector"));

            app.Do($"tap {app.Num("Status", "button")}"); // reads the flash modules' status
            app.Do("show");
            Assert.Equal(("OK", "OK"), (Beside("Flash"), Beside("External flash")));
        }

        [Fact]
        public void ReadDisplayOnTheNewProfilePageSavesWhatWasJustRead()
        {
            app.SignIn();
            app.ConnectDisplay();
            var screen = app.Open("Profiles");
            if (screen.Contains(AppResources.PopupCustomProfileSettingsDangerText))
                app.Do("answer " + AppResources.IAgree);
            Assert.Contains("== New profile ==", app.Do("tap Create new profile"));
            // the rider changes the road speed limit on the display while the page is open
            var original = app.Display.Display.GetRegister(0x29);
            var changed = original.ToArray();
            changed[Frame.DisplaySettingsId29.MaxSpeedRoadMode.Offset] ^= 1;
            app.Display.Display.SetRegister(0x29, changed);
            try
            {
                screen = app.DoUntil("tap Read display", "[loading done]");
                Assert.Contains("(tap) Display\n", screen);
                Assert.Contains("(tap) Power levels\n", screen);
                var name = "Read " + Guid.NewGuid().ToString("N").Substring(0, 6);
                app.Do($"type {app.Num("Profile name", "entry")} {name}");
                Assert.Contains("Create new profile successfully", app.DoUntil("tap Save profile", "Create new profile"));

                var posted = JsonNode.Parse(File.ReadAllText(Path.Combine(app.ServerDataDir, "profiles.json"))).AsArray().Single(p => (string)p["name"] == name);
                var settings = ((string)posted["settings_bytes"].AsArray().Single(b => (string)b["name"] == "NewDisplaySettings")["value"]).HexBytes();
                Assert.Equal(changed, settings.Skip(2).Take(30));
                Assert.Contains(posted["settings_bytes"].AsArray(), b => ((string)b["name"]).StartsWith("AsssitLevelsMap"));
            }
            finally
            {
                app.Display.Display.SetRegister(0x29, original);
                app.Home();
            }
        }

        [Fact]
        public void WithFiveAssistLevelsTheDashboardStepsThroughTheLevelsOfTheMap()
        {
            app.ConnectDisplay();
            var display = app.Display.Display;
            app.Open("Display settings");
            app.Do($"pick {app.Num("Assist levels", "picker")} 5");
            Assert.Contains("write successfully", app.DoUntil($"tap {app.Num("Write", "button")}", "write successfully"));
            display.AssistLevel = 3;
            string Shown() => Regex.Match(app.Do("show"), @"\] (\S+)\n *\[\d+\] Assist level").Groups[1].Value;
            try
            {
                // levels 0, 1, 3, 5, 7, 9: the display's 3 is the dashboard's level 2, its 5 level 3
                app.Do("tap Dashboard");
                Assert.True(app.WaitFor(() => Shown() == "2", 10), $"the dashboard shows level {Shown()}");
                app.Do("tap +");
                Assert.True(app.WaitFor(() => display.AssistLevel == 5), $"assist + gave {display.AssistLevel}");
                Assert.True(app.WaitFor(() => Shown() == "3", 10), $"the dashboard shows level {Shown()}");
                app.Do("tap -");
                Assert.True(app.WaitFor(() => display.AssistLevel == 3), $"assist - gave {display.AssistLevel}");
            }
            finally
            {
                app.Open("Display settings");
                app.Do($"pick {app.Num("Assist levels", "picker")} 9");
                app.DoUntil($"tap {app.Num("Write", "button")}", "write successfully");
                app.Home();
            }
        }

        [Fact]
        public void DisplaySwitchedOffShowsTheLossAndOnAgainTheAppReconnectsByItself()
        {
            Assert.Contains("display off | on", app.Do("help"));
            app.ConnectDisplay();
            app.Open("App settings");
            app.Do($"pick {app.Num("Background reconnection", "picker")} 10 s");
            try
            {
                app.Open("Search");
                var screen = app.Do("display off") + app.DoUntil("show", LocalizationResourceManager.Instance["StatusConnectionLost"]);
                Assert.Contains(LocalizationResourceManager.Instance["ToastConnectionLost"], screen);
                Assert.Contains(LocalizationResourceManager.Instance["StatusConnectionLost"], screen);
                app.Do("wait 12");
                Assert.False(Util.IsConnected, "connected to a display that is off");
                app.Do("display on");
                Assert.True(app.WaitFor(() => Util.IsConnected, 20), "the app did not reconnect");
                Assert.Contains(LocalizationResourceManager.Instance["StatusConnected"], app.DoUntil("show", LocalizationResourceManager.Instance["StatusConnected"]));
            }
            finally
            {
                app.Do("display on");
                app.Open("App settings");
                app.Do($"pick {app.Num("Background reconnection", "picker")} 30 s");
                app.Home();
            }
        }
    }
}
