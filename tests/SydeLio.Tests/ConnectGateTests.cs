using System.Security.Cryptography;
using SydeLio.Models;
using SydeLio.Utils;
using Xunit;
using static SydeLio.Utils.Enums;

namespace SydeLio.Tests
{
    /// <summary>The search page's checks before a display is connected: the licence (activation, trial) and the minimum firmware.</summary>
    [Collection("App")]
    public class ConnectGateTests
    {
        readonly AppFixture app;
        public ConnectGateTests(AppFixture app) => this.app = app;

        static string T(string key) => LocalizationResourceManager.Instance[key];

        [Fact]
        public void DisplayNotActivatedIsNotConnectedAndACodeNotSignedByTheBuildKeyIsRefused()
        {
            var (_, row) = app.ListDisplay();
            var name = row.DeviceNameWithMac;
            Assert.Contains(T("StatusNotActivated"), app.Do("show"));

            var screen = app.Do("tap " + name);
            Assert.Contains(T("PopupActivationRequiredTitle"), screen);
            Assert.Contains(T("ContinueTrialAction"), screen);
            app.Do("answer " + T("PopupCancelAction"));
            // the trial offered in the dialog is not one the app stores: the connect's own check still finds None
            app.Do("tap " + name);
            app.Do("answer " + T("ContinueTrialAction"));
            app.Do("wait 1");
            Assert.False(app.Display.IsConnected);
            Assert.Equal(Authentication.None, MySettings.Default.AppMode);

            app.Do("tap " + name);
            app.Do("answer " + T("IHaveCodeAction"));
            Assert.Contains(T("ToastCheckActivationCodeInfo"), app.Do("tap " + T("Activate")));
            app.Do("type " + app.Phone.Targets.First(t => t.Kind == "editor").Number + " " + Convert.ToBase64String(RandomNumberGenerator.GetBytes(256)));
            Assert.Contains(T("PromptRegistrationWithCodeFail"), app.Do("tap " + T("Activate")));
            screen = app.Do("tap " + T("Back"));
            Assert.Contains(T("StatusNotActivated"), screen);
            Assert.Equal(Authentication.None, App.DB_Settings.IsAuthenticatedDevice(row.Device));
            Assert.False(app.Display.IsConnected);
        }

        [Fact]
        public void TrialTheAppGrantsConnectsUntilTrialDaysHavePassedAndCannotBeRestarted()
        {
            var (_, row) = app.ListDisplay();
            var device = row.Device;
            try
            {
                // what the search page's AuthCallback stores for a trial
                App.DB_Settings.AuthenticateDevice(device, isTrial: true);
                MySettings.Default.DevicesName = App.DB_Settings.GetDevicesNames();
                (_, row) = app.ListDisplay();
                Assert.Contains(T("StatusInTrial"), app.Do("show"));
                var identity = app.Display.Display.AppIdentity;
                app.Do("tap " + row.DeviceNameWithMac);
                Assert.True(AppFixture.WaitFor(() => app.Display.IsConnected && app.Display.Display.AppIdentity != identity), "the display in trial was not connected");
                Assert.Equal(Authentication.Trial, MySettings.Default.AppMode);
                Assert.Equal((int)Authentication.Trial, app.Display.Display.AppMode);
                app.Home();
                app.Do("tap Disconnect");
                Assert.True(AppFixture.WaitFor(() => !app.Display.IsConnected));

                // TRIAL_DAYS later; granting the trial again keeps its first start
                AppFixture.Sql(App.DB_Settings).Execute("UPDATE DeviceAuthenticatedDB SET TrialInsertion = ? WHERE DeviceId = ?",
                    DateTime.UtcNow.AddDays(-MySettings.TRIAL_DAYS).AddMinutes(-1), device.DeviceId);
                App.DB_Settings.AuthenticateDevice(device, isTrial: true);
                Assert.Equal(Authentication.TrialExpired, App.DB_Settings.IsAuthenticatedDevice(device));
                MySettings.Default.DevicesName = App.DB_Settings.GetDevicesNames();
                (_, row) = app.ListDisplay();
                Assert.Contains(T("StatusTrialExpired"), app.Do("show"));
                var screen = app.Do("tap " + row.DeviceNameWithMac);
                Assert.Contains(T("IHaveCodeAction"), screen);
                Assert.DoesNotContain(T("ContinueTrialAction"), screen);
                app.Do("answer " + T("PopupCancelAction"));
                app.Do("wait 1");
                Assert.False(app.Display.IsConnected);
            }
            finally
            {
                AppFixture.Sql(App.DB_Settings).Delete<DeviceAuthenticatedDB>(device.DeviceId);
                MySettings.Default.DevicesName = App.DB_Settings.GetDevicesNames();
                app.ListDisplay();
            }
        }

        [Fact]
        public void DisplayBelowTheMinimumFirmwareAsksBeforeTheLicenceCheck()
        {
            var old = BikeDisplay.BikeDisplayStandIn.Register(new byte[] { 0xC0, 0xFF, 0xEE, 0x00, 0x00, 0x02 }, 20400);
            try
            {
                var (_, row) = app.ListDisplay(old);
                var screen = app.Do("tap " + row.DeviceNameWithMac);
                Assert.Contains(string.Format(T("MinimumVersionAlert"), row.Device.DeviceName, row.VersionValue, FirmwareVersionUtils.GetMinimumVersion(row.Device.DeviceName)), screen);
                screen = app.Do("answer 2");
                Assert.DoesNotContain(T("PopupActivationRequiredTitle"), screen);
                Assert.False(old.IsConnected);
            }
            finally
            {
                old.Unregister();
                app.ListDisplay();
            }
        }

        [Theory]
        [InlineData("rider@example.com", "Bike shop", "A-1", true)]
        [InlineData("rider.example.com", "Bike shop", "A-1", false)]
        [InlineData("rider@", "Bike shop", "A-1", false)]
        [InlineData("", "Bike shop", "A-1", false)]
        [InlineData("rider@example.com", " ", "A-1", false)]
        [InlineData("rider@example.com", "Bike shop", "", false)]
        public void ActivationIsOnlyAskedForWithAValidEmailAShopAndAnOrder(string email, string shop, string order, bool sent)
        {
            var form = new ViewModels.ActivateNowViewModel(new DeviceDB { DeviceId = Guid.NewGuid().ToString(), DeviceName = "SydeLio V2" }, _ => { })
            {
                Email = email, ShopName = shop, OrderId = order
            };
            Assert.Equal(sent, form.CheckFieldsActivateNow());
        }
    }
}
