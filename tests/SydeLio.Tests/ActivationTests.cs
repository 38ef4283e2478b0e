using SydeLio.Languages;
using SydeLio.Utils;
using Xunit;
using static SydeLio.Utils.Enums;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class ActivationTests
    {
        readonly AppFixture app;
        public ActivationTests(AppFixture app) => this.app = app;

        [Fact]
        public void ActivationIsRefusedByTheLicenceServerAndTheDisplayStaysUnactivated()
        {
            var (_, row) = app.ListDisplay();
            app.Do("tap " + row.DeviceNameWithMac);
            var screen = app.Do("answer " + AppResources.ActivateNowAction);
            Assert.Contains("== " + AppResources.ActivateNow + " ==", screen);
            app.Do($"type {app.Num("Shop", "suggest")} Example Bike Shop");
            app.Do($"type {app.Num("Order ID", "entry")} A-1001");
            app.Do($"type {app.Num("Email", "entry")} rider@example.com");
            screen = app.DoUntil("tap " + AppResources.ActivateNowNoTrackingBtn, AppResources.RegistrationRequired);
            Assert.Contains(AppResources.APIServerProblem + " Forbidden", screen);
            Assert.Contains(AppResources.StatusNotActivated, screen);
            Assert.NotEqual(Authentication.OK, App.DB_Settings.IsAuthenticatedDevice(row.Device));
            Assert.False(app.Display.IsConnected);
        }
    }
}
