using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The motor-controller pages: read, change a field, write, and read the written value back.</summary>
    [Collection("App")]
    public class ControllerSettingsTests
    {
        readonly AppFixture app;
        public ControllerSettingsTests(AppFixture app) => this.app = app;

        /// <summary>Types into the field named text, presses the button and waits until condition holds.</summary>
        bool TypeAndPress(string field, string value, string button, Func<bool> condition)
        {
            app.Do($"type {app.Num(field, "entry")} {value}");
            app.Do($"tap {app.Num(button, "button")}");
            return app.WaitFor(condition);
        }

        [Fact]
        public void BafangMotorPagesWriteTheControllerThroughTheDisplayAndReadItBack()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("Bafang");
            try
            {
                var controller = app.Display.Display.Bafang;
                byte[] Block(byte id) { lock (controller.Blocks) return controller.Blocks[id].ToArray(); }
                foreach (var (page, read, field, value, other, block) in new[]
                {
                    ("Bafang basic", "Read controller", "Low battery protection (V)", "21", "19", (byte)0x52),
                    ("Bafang pedal", "Read controller", "Start current (%)", "7", "9", (byte)0x53),
                    ("Bafang throttle", "Read controller", "Start current (%)", "4", "6", (byte)0x54),
                    ("Bafang torque", "Read", "Zero speed boost time", "200", "210", (byte)0x55),
                })
                {
                    app.Open(page);
                    Assert.Contains("read successfully", app.DoUntil($"tap {app.Num(read, "button")}", "read successfully"));
                    var before = Block(block);
                    Assert.True(TypeAndPress(field, value, "Write", () => !Block(block).SequenceEqual(before)), page + ": the controller kept its block");
                    Assert.True(TypeAndPress(field, other, read, () => app.Value(app.Num(field, "entry")) == value), page + ": the read did not show the written value");
                }
                Assert.Equal(21, Block(0x52)[0]); // low battery protection is the block's first byte
                // the torque dashboard (opened from the torque page) reads the pedal cadence (0x21) and torque maximum (0x22) blocks
                app.Do("tap Dashboard");
                Assert.Contains("21 09 00 00 00 00 00 00 00 00 00 2A", app.DoUntil("tap Read RPM", "21 09"));
                Assert.Contains("22 09 00 00 00 00 00 00 00 00 00 2B", app.DoUntil("tap Read max torque", "22 09"));
                app.Home();
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }

        [Fact]
        public void DealerBafangPageWritesTheControllerAndTheDisplaysRoadModeAndReadsTheDisplayBack()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("Bafang");
            try
            {
                app.Open("Bafang basic (dealer)");
                app.Do($"pick {app.Num("Riding mode", "picker")} Road");
                Assert.Contains("BafangDisplaySettingsRead successfully", app.DoUntil("tap Read display", "BafangDisplaySettingsRead"));
                var modes = app.Display.Display.GetRegister(0x11);
                // what the display holds is valid for the controller as it is
                Assert.Contains("dealer write OK", app.DoUntil("tap Write to controller", "dealer write"));
                Assert.Equal(modes[3], app.Display.Display.Bafang.Blocks[0x52][0]);
                app.Do($"type {app.Num("Low battery protection", "entry")} 22");
                Assert.Contains("dealer write OK", app.DoUntil("tap Write to controller", "dealer write"));
                Assert.Contains("Modes write successfully", app.DoUntil("tap Write display", "Modes write"));
                // the road mode's basic block ("16 52 18 data sum") opens register 0x11; 22 V is its first data byte
                var written = app.Display.Display.GetRegister(0x11);
                Assert.Equal(new byte[] { 0x16, 0x52, 0x18, 22 }, written.Take(4));
                Assert.Equal(modes.Skip(28), written.Skip(28));
                Assert.True(TypeAndPress("Low battery protection", "19", "Read display", () => app.Value(app.Num("Low battery protection", "entry")) == "22"));
                Assert.Equal(22, app.Display.Display.Bafang.Blocks[0x52][0]);
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }

        /// <summary>The pages of the other protocols keep their settings in the display's registers (the tester sees every protocol's pages).</summary>
        [Theory]
        [InlineData("Kunteng", "Motor speed demultiplier", "200", "201", 0x09)]
        [InlineData("Lishui", "Speed sensor magnets", "6", "7", 0x08)]
        [InlineData("Power levels", "Level 1", "15", "16", 0x38)]
        [InlineData("Egg protocol settings", "Motor phase current (A)", "35", "36", 0x42)]
        [InlineData("Li2 settings", "Controller current limit (A)", "12", "13", 0x47)]
        [InlineData("LEVCAN settings", "Phase (A)", "20", "21", 0x48)]
        [InlineData("ASI settings", "Throttle max power (W)", "300", "301", 0x1A)]
        [InlineData("ASI Luna settings", "Max regen braking torque (%)", "25", "26", 0x35)]
        [InlineData("CAN Bafang settings", "Throttle limited", "[x]", "[ ]", 0x44)]
        public void ProtocolPageWritesItsDisplayRegisterAndReadsItBack(string page, string field, string value, string other, byte register)
        {
            app.SignIn();
            app.ConnectDisplay();
            app.Open(page);
            var kind = value.StartsWith("[") ? "checkbox" : "entry";
            void Set(string v)
            {
                if (kind == "entry")
                    app.Do($"type {app.Num(field, kind)} {v}");
                else if (app.Value(app.Num(field, kind)) != v)
                    app.Do($"toggle {app.Num(field, kind)}");
            }
            Assert.Contains("successfully", app.DoUntil($"tap {app.Num("Read", "button")}", "successfully"));
            var before = app.Display.Display.GetRegister(register);
            Set(value);
            app.Do($"tap {app.Num("Write", "button")}");
            Assert.True(app.WaitFor(() => !app.Display.Display.GetRegister(register).SequenceEqual(before)), "the display kept its register");
            Set(other);
            app.Do($"tap {app.Num("Read", "button")}");
            Assert.True(app.WaitFor(() => app.Value(app.Num(field, kind)) == value), "the read did not show the written value");
        }

        /// <summary>Initialize on the Egg protocol page asks the controller behind the display (pass-through) for its settings.</summary>
        [Fact]
        public void EggProtocolInitializeTakesTheControllersSettings()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("SydeLio");
            try
            {
                app.Open("Egg protocol settings");
                app.Do($"type {app.Num("Motor phase current (A)", "entry")} 36");
                app.Do($"tap {app.Num(T("Initialize"), "button")}");
                Assert.Contains("EggProtocolSettingsInit successfully", app.DoUntil("answer " + T("PopupOkAction"), "EggProtocolSettingsInit"));
                Assert.True(app.WaitFor(() => app.Value(app.Num("Motor phase current (A)", "entry")) == "30"), "the controller's value was not shown");
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }

        /// <summary>The CAN Bafang page reads the controller's 6011 settings through the CAN pass-through, writes them and reads them back.</summary>
        [Fact]
        public void CanBafangPageWritesTheControllerAndReadsItBack()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("CAN Bafang");
            try
            {
                var controller = app.Display.Display.CanBafang;
                app.Open("CAN Bafang settings");
                Assert.Contains("RawCANBafangRead successfully", app.DoUntil($"tap {app.Num(T("ReadController"), "button")}", "RawCANBafangRead"));
                var before = controller.Settings6011;
                app.Do($"type {app.Num(T("LowVoltageProtection"), "entry")} 41");
                app.Do($"tap {app.Num(T("ReadController"), "button", 1)}");
                Assert.True(app.WaitFor(() => !controller.Settings6011.SequenceEqual(before)), "the controller kept its settings");
                app.Do($"type {app.Num(T("LowVoltageProtection"), "entry")} 40");
                app.Do($"tap {app.Num(T("ReadController"), "button")}");
                Assert.True(app.WaitFor(() => app.Value(app.Num(T("LowVoltageProtection"), "entry")) == "41"), "the read did not show the written value");
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }

        static string T(string key) => SydeLio.LocalizationResourceManager.Instance[key];
    }
}
