using Xunit;

namespace SydeLio.Tests
{
    /// <summary>What the motor-controller pages start from: the ASI parameter list's bundled files and the Bafang controller's factory blocks.</summary>
    [Collection("App")]
    public class MotorControllerDefaultsTests
    {
        readonly AppFixture app;
        public MotorControllerDefaultsTests(AppFixture app) => this.app = app;

        [Fact]
        public void AsiParameterListStartsWithNamedRegistersThatAReadFills()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("ASI");
            try
            {
                var registers = app.Display.Display.Asi.Registers;
                var screen = app.Open("ASI parameters");
                Assert.Contains("(tap) 72 | Rated motor RPM | 0 RPM", screen);
                Assert.Contains("(tap) 154 | Max regen braking torque | 19", screen); // the Luna road default, 20 % (raw 819, 19.995 %)
                registers[154] = 1024;
                Assert.Contains("Asi Settings Read successfully", app.DoUntil("tap Read from controller", "Asi Settings Read"));
                screen = app.Do("show");
                Assert.Contains($"(tap) 72 | Rated motor RPM | {registers[72]} RPM", screen);
                Assert.Contains("(tap) 154 | Max regen braking torque | 25 %", screen);
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }

        [Fact]
        public void AFreshReadOfTheBafangBasicPageIsWrittenBackUnchanged()
        {
            app.SignIn();
            app.ConnectDisplay();
            app.SetProtocol("Bafang");
            try
            {
                var controller = app.Display.Display.Bafang;
                var factory = BikeDisplay.AppDefaults.CreateDisplay(new byte[6], 0).Bafang.Blocks[0x52];
                lock (controller.Blocks)
                    controller.Blocks[0x52] = factory.ToArray();
                app.Open("Bafang basic");
                Assert.Contains("read successfully", app.DoUntil($"tap {app.Num("Read controller", "button")}", "read successfully"));
                Assert.Contains("Bafang Basic write OK", app.DoUntil($"tap {app.Num("Write", "button")}", "Bafang Basic write"));
                lock (controller.Blocks)
                    Assert.Equal(factory, controller.Blocks[0x52]);
            }
            finally
            {
                app.SetProtocol("Auto");
            }
        }
    }
}
