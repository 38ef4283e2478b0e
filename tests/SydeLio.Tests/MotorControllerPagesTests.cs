using Xunit;

namespace SydeLio.Tests
{
    /// <summary>Motor-controller page fields that must reach the write: assist rows, torque delta voltages, Kunteng's check, the autotune spinning step.</summary>
    [Collection("App")]
    public class MotorControllerPagesTests
    {
        readonly AppFixture app;
        public MotorControllerPagesTests(AppFixture app) => this.app = app;

        byte[] BafangBlock(byte id) { lock (app.Display.Display.Bafang.Blocks) return app.Display.Display.Bafang.Blocks[id].ToArray(); }

        [Fact]
        public void BafangBasicAssistRowIsWrittenAndReadBack()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("Bafang");
            try
            {
                app.Open("Bafang basic");
                Assert.Contains("read successfully", app.DoUntil($"tap {app.Num("Read controller", "button")}", "read successfully"));
                app.Do($"type {app.Num("Low battery protection (V)", "entry")} 21"); // a value the controller's version allows
                app.Do($"type {app.Num("Assist 2", "entry")} 25");
                app.Do($"type {app.Num("Assist 2", "entry", 1)} 90");
                Assert.Contains("write OK", app.DoUntil($"tap {app.Num("Write", "button")}", "write"));
                // assist current limits are the block's bytes 2-11, speed limits 12-21
                Assert.Equal(new byte[] { 25, 90 }, new[] { BafangBlock(0x52)[4], BafangBlock(0x52)[14] });
                app.Do($"type {app.Num("Assist 2", "entry")} 1");
                Assert.Contains("read successfully", app.DoUntil($"tap {app.Num("Read controller", "button")}", "read successfully"));
                Assert.Equal(new[] { "25", "90" }, new[] { app.Value(app.Num("Assist 2", "entry")), app.Value(app.Num("Assist 2", "entry", 1)) });
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }

        [Fact]
        public void BafangTorqueDeltaVoltageIsWrittenAndReadBack()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("Bafang");
            try
            {
                app.Open("Bafang torque");
                Assert.Contains("read successfully", app.DoUntil($"tap {app.Num("Read", "button")}", "read successfully"));
                app.Do($"type {app.Num("0-5 Kg", "entry")} 180");
                Assert.Contains("write OK", app.DoUntil($"tap {app.Num("Write", "button")}", "write"));
                // base, error minimum and maximum, then the 0-5 kg delta: two bytes each, high first
                Assert.Equal(180, BafangBlock(0x55)[6] << 8 | BafangBlock(0x55)[7]);
                app.Do($"type {app.Num("0-5 Kg", "entry")} 1");
                Assert.Contains("read successfully", app.DoUntil($"tap {app.Num("Read", "button")}", "read successfully"));
                Assert.Equal("180", app.Value(app.Num("0-5 Kg", "entry")));
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }

        [Fact]
        public void KuntengWriteWithAnEmptyFieldAsksToCheckTheValues()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.Open("Kunteng");
            Assert.Contains("successfully", app.DoUntil($"tap {app.Num("Read", "button")}", "successfully"));
            var field = app.Num("Motor speed demultiplier", "entry");
            var shown = app.Value(field);
            var before = app.Display.Display.GetRegister(0x09);
            app.Do($"type {field} ");
            Assert.Contains(SydeLio.LocalizationResourceManager.Instance["PopupCheckValuesMessage"], app.Do($"tap {app.Num("Write", "button")}"));
            app.Do("answer OK");
            Assert.Equal(before, app.Display.Display.GetRegister(0x09));
            Assert.Contains("successfully", app.DoUntil($"tap {app.Num("Read", "button")}", "successfully"));
            Assert.Equal(shown, app.Value(field));
        }

        [Fact]
        public void AutotuneSpinningStepShowsTheMeasuredOffsetAndWritesTheTypedHall()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("ASI");
            try
            {
                var registers = app.Display.Display.Asi.Registers;
                registers[440] = 9; // the hall offset the spinning test measured
                void ToSpinningStep()
                {
                    app.Open("ASI settings");
                    app.Do("tap Advanced");
                    app.Do("tap Autotune");
                    app.DoUntil("tap Next", "[loading done]");
                    app.Do("tap Start");
                    app.DoUntil("tap End", "[loading done]");
                    Assert.Contains("[loading done] Reading spinning params", app.DoUntil("tap Next", "[loading done] Reading spinning"));
                }
                ToSpinningStep();
                app.Do("tap Start");
                app.DoUntil("tap End", "[loading done]");
                Assert.Equal("9", app.Value(app.Num("Hall offset", "entry")));
                app.Do($"type {app.Num("Hall 1", "entry", 1)} 5"); // the Motor column
                app.Do("tap Next");
                // the motor's offset goes to register 79, its halls to 80-87
                Assert.True(app.WaitFor(() => registers[81] == 5), "the typed hall was not written");
                ToSpinningStep();
                Assert.Equal("5", app.Value(app.Num("Hall 1", "entry", 1)));
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }
    }
}
