using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Frames;
using SydeLio.Utils.Texts;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The display settings page and its advanced page, on the connected display.</summary>
    [Collection("App")]
    public class DisplaySettingsTests
    {
        const byte Settings = 0x29, OdoOffset = 0x3E;
        readonly AppFixture app;
        readonly BikeDisplay.DisplaySimulator display;
        public DisplaySettingsTests(AppFixture app)
        {
            this.app = app;
            display = app.Display.Display;
        }

        static string T(string key) => LocalizationResourceManager.Instance[key];

        int Road => app.Num("Max speed road (km/h)", "entry");

        /// <summary>Opens the settings page and runs the test; the display's settings and the app's copy are as before afterwards.</summary>
        void OnSettingsPage(Action<byte[]> test)
        {
            app.ConnectDisplay();
            app.Open("Display settings");
            var stored = display.GetRegister(Settings);
            try
            {
                test(stored);
            }
            finally
            {
                display.WriteStatus = 0;
                display.SetRegister(Settings, stored);
                app.Open("Display settings");
                app.Do("tap Read");
                app.Home();
            }
        }

        [Fact]
        public void ThePageReadsTheDisplaysSettingsAndAWrittenValueIsReadBack() => OnSettingsPage(stored =>
        {
            var changed = stored.ToArray();
            changed[7] = 40;
            display.SetRegister(Settings, changed);
            Assert.Contains(T("ToastDisplaySettingsRead") + " successfully", app.Do("tap Read"));
            Assert.Equal("40", app.Value(app.Num("Max speed off-road (km/h)", "entry")));

            app.Do($"type {Road} 30");
            // a voltage whose hundredths are not exact in binary is taken and written as typed
            app.Do($"type {app.Num(T("Voltage0Symbols"), "entry")} 33.16");
            Assert.Contains(T("ToastDisplaySettingsWrite") + " successfully", app.Do("tap Write"));
            changed[6] = 30;
            BitConverter.GetBytes((ushort)3316).CopyTo(changed, Frame.DisplaySettingsId29.Battery1VoltageLevelLow.Offset);
            Assert.Equal(changed, display.GetRegister(Settings));
            app.Do($"type {Road} 25");
            app.Do("tap Read");
            Assert.Equal("30", app.Value(Road));
            Assert.Equal(changed, DBCache.Get(DBKey.DISPLAY_SETTINGS).Skip(2).Take(30));
        });

        [Fact]
        public void ABrokenOrShortReplyAndARefusedWriteLeaveTheSettingsAsTheyWere() => OnSettingsPage(stored =>
        {
            var shown = app.Value(Road);
            var cached = DBCache.Get(DBKey.DISPLAY_SETTINGS);
            var changed = stored.ToArray();
            changed[6] = (byte)(stored[6] + 1);
            display.SetRegister(Settings, changed);

            app.Display.CorruptNextReplies(1);
            Assert.Contains(T("ToastDisplaySettingsRead") + " failed", app.Do("tap Read"));
            Assert.Equal(shown, app.Value(Road));

            display.SetRegister(Settings, changed.Take(20).ToArray());
            Assert.Contains("DisplaySettingsNewRead timeout", app.DoUntil("tap Read", "timeout"));
            Assert.Equal(shown, app.Value(Road));
            Assert.Equal(cached, DBCache.Get(DBKey.DISPLAY_SETTINGS));

            display.SetRegister(Settings, stored);
            display.WriteStatus = 1;
            app.Do($"type {Road} 31");
            Assert.Contains(T("ToastDisplaySettingsWrite") + " failed", app.Do("tap Write"));
            Assert.Equal(cached, DBCache.Get(DBKey.DISPLAY_SETTINGS));
        });

        [Fact]
        public void AnOdoOffsetWrittenFromTheAdvancedPageIsReadBackFromTheDisplay()
        {
            app.ConnectDisplay();
            app.Open("Display settings");
            app.Do("tap Advanced");
            var stored = display.GetRegister(OdoOffset);
            try
            {
                var entry = app.Num("ODO offset", "entry");
                app.Do($"type {entry} 1234");
                Assert.Contains("OdoOffsetWrite successfully", app.Do($"tap {app.Num("ODO offset", "button", 1)}"));
                Assert.NotEqual(stored, display.GetRegister(OdoOffset));
                app.Do($"type {entry} 0");
                Assert.Contains("OdoOffsetRead successfully", app.Do($"tap {app.Num("ODO offset", "button")}"));
                Assert.Equal("1234", app.Value(entry));
            }
            finally
            {
                display.SetRegister(OdoOffset, stored);
                app.Home();
            }
        }
    }
}
