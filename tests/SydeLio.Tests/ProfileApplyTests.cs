using System.Text.Json.Nodes;
using SydeLio.Languages;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Frames;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>Settings profiles made from the bike and applied to it, through the server replacement.</summary>
    [Collection("App")]
    public class ProfileApplyTests
    {
        readonly AppFixture app;
        public ProfileApplyTests(AppFixture app) => this.app = app;

        /// <summary>Opens the profile list (agreeing to its warning) with every protocol's profiles shown.</summary>
        string OpenProfiles()
        {
            var screen = app.Open("Profiles");
            if (screen.Contains(AppResources.PopupCustomProfileSettingsDangerText))
                app.Do("answer " + AppResources.IAgree);
            var filter = app.Num("Filter:", "switch");
            return app.Value(filter) == "on" ? app.Do($"toggle {filter}") : app.Do("show");
        }

        [Fact]
        public void NewProfileReadFromTheDisplayIsPostedAndListed()
        {
            app.SignIn();
            app.ConnectDisplay();
            OpenProfiles();
            Assert.Contains("== New profile ==", app.Do("tap Create new profile"));
            app.DoUntil("tap Read display", "[loading done]");
            var name = "Bike " + Guid.NewGuid().ToString("N").Substring(0, 6);
            app.Do($"type {app.Num("Profile name", "entry")} {name}");
            Assert.Contains("Create new profile successfully", app.DoUntil("tap Save profile", "Create new profile"));
            Assert.Contains($"(tap) {name} | by {AppFixture.Tester} | Display", OpenProfiles());

            var posted = JsonNode.Parse(File.ReadAllText(Path.Combine(app.ServerDataDir, "profiles.json"))).AsArray().Single(p => (string)p["name"] == name);
            var settings = ((string)posted["settings_bytes"].AsArray().Single(b => (string)b["name"] == "NewDisplaySettings")["value"]).HexBytes();
            Assert.True(FrameHelper.CheckCRC16(settings));
            Assert.Equal(app.Display.Display.GetRegister(0x29), settings.Skip(2).Take(30));
        }

        [Fact]
        public async Task ProfileAppliedToTheDisplayIsWrittenAndVerifiedByReadingBack()
        {
            app.SignIn();
            app.ConnectDisplay();
            var original = app.Display.Display.GetRegister(0x29);
            var road = Frame.DisplaySettingsId29.MaxSpeedRoadMode.Offset;
            var settings = original.ToArray();
            settings[road] = (byte)(original[road] == 27 ? 28 : 27);
            var name = "Faster " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // a profile of the tester's, as the new-profile page posts one: the display's reply to a settings read
            Assert.True(await SelreVioApi.CreateProfile(new SettingsProfile
            {
                name = name,
                settings_bytes = { new SettingBytes(0, "NewDisplaySettings", FrameHelper.GetFrameWithCRC16(new byte[] { 0x00, 0x29 }.Concat(settings).ToArray()).HexStr()) },
            }));
            try
            {
                OpenProfiles();
                Assert.Contains(name, app.DoUntil("tap Refresh profiles", name));
                Assert.Contains("== Profile detail ==", app.Do($"tap {name}"));
                Assert.Contains(AppResources.PopupLoadProfileWarning, app.Do("tap Apply profile"));
                Assert.Contains("Profile verified correctly!", app.DoUntil("answer " + AppResources.PopupIAmSure, "verif"));
                Assert.Equal(settings, app.Display.Display.GetRegister(0x29));
            }
            finally
            {
                app.Display.Display.SetRegister(0x29, original);
            }
        }
    }
}
