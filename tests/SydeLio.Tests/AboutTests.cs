using Android.App;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.State;
using SydeLio.Utils;
using Xunit;

namespace SydeLio.Tests
{
    [Collection("App")]
    public class AboutTests
    {
        readonly AppFixture app;
        public AboutTests(AppFixture app) => this.app = app;

        [Fact]
        public void AboutShowsTheAppDisplayAndPhoneAndOpensItsLinksAndPages()
        {
            var wasConnected = Util.IsConnected;
            app.ConnectDisplay();
            app.Open("Search");
            var screen = app.Open("About");
            // the display's identity frame as the connection cached it: v2.<mid>.<maj, two digits>
            var firmware = app.Display.Display.FirmwareVersion;
            Assert.Contains($"Display firmware v2.{(firmware - 20000) / 100}.{firmware % 100:00}", screen);
            Assert.Contains($"SydeLio App v{Xamarin.Essentials.AppInfo.VersionString}", screen);
            Assert.Contains("Phone: Phone stand-in, Android", screen);
            Assert.Equal(AppState.Instance.CurrentUser.IsLoggedIn, screen.Contains("(button) Customer support"));

            Assert.Contains($"[open] {Link.USER_MANUAL}", app.Do("tap User manual"));
            Assert.Contains($"[open] {Link.FACEBOOK_GROUP}", app.Do("tap Facebook group"));
            Assert.Contains("This app and its contents are protected by copyright.", app.Do("tap Credits"));
            app.Do("answer OK");
            Assert.Contains("== User profile ==  [< back]", app.Do("tap User profile"));
            app.Do("back");
            Assert.Contains("== OnboardingPage ==", app.Do("tap Show tutorial"));
            Assert.Contains("== About ==  [= menu]", app.Do("tap Skip"));

            if (!wasConnected)
                ActivityThread.RunOnMainThread(() => WeakReferenceMessenger.Default.Send("DisconnectMessage"));
            Assert.True(app.WaitFor(() => Util.IsConnected == wasConnected));
            app.Open("Search");
        }
    }
}
