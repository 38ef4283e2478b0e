using Android.App;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.State;
using SydeLio.Utils;
using Xamarin.Forms;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>Steps the controller-page tests share: sign in, connect behind the licence check, find things on the screen.</summary>
    static class ControllerSteps
    {
        /// <summary>Logs the fixture's tester in through the app's login page, unless they are in already.</summary>
        public static void SignIn(this AppFixture app)
        {
            app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            Assert.Equal(AppFixture.Tester, AppState.Instance.CurrentUser.Username);
            app.Home();
        }

        /// <summary>
        /// Connects the display as the search page does once the licence check has passed: the scanned device is selected
        /// and the app's Connect message sent; returns when the start-up requests have run (the dashboard opened).
        /// </summary>
        public static void ConnectDisplay(this AppFixture app)
        {
            if (Util.IsConnected && Util.ConnectedSydeLio.Id == app.Display.Id)
                return;
            Assert.False(Util.IsConnected, "another display is connected");
            var (_, row) = app.ListDisplay();
            ActivityThread.RunOnMainThread(() =>
            {
                MySettings.Default.SelectedDevice = row.Device;
                Services.MessageService.BLELogger.Reset();
                WeakReferenceMessenger.Default.Send("Connect");
            });
            Assert.True(app.WaitFor(() => Util.IsConnected && ActivityThread.RunOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0), 15),
                "the dashboard did not open after connecting");
            app.Home();
        }

        /// <summary>
        /// Sets the motor protocol in the display settings page and writes it to the display (unless it is set already), then has
        /// the about page refresh the controller's data (version and ratings the motor pages check their inputs against; Auto has none).
        /// </summary>
        public static void SetProtocol(this AppFixture app, string protocol)
        {
            app.Open("Display settings");
            var picker = app.Num("Protocol", "picker");
            if (app.Value(picker) == protocol)
                return;
            app.Do($"pick {picker} {protocol}");
            Assert.Contains("write successfully", app.DoUntil($"tap {app.Num("Write", "button")}", "write successfully"));
            if (protocol == "Auto")
                return;
            app.Open("About");
            app.Do("tap Refresh");
            app.Home();
        }

        /// <summary>Number of the first target of that kind from the one showing text on (a label and the field it names).</summary>
        public static int Num(this AppFixture app, string text, string kind, int skip = 0)
        {
            var targets = app.Phone.Targets;
            int i = targets.ToList().FindIndex(t => t.Text == text);
            Assert.True(i >= 0, $"no \"{text}\" on the screen");
            return targets.Skip(i).Where(t => t.Kind == kind).Skip(skip).First().Number;
        }

        /// <summary>What an entry, picker, check box or switch shows.</summary>
        public static string Value(this AppFixture app, int number) => ActivityThread.RunOnMainThread(() =>
            app.Phone.Targets[number - 1].Element switch { Entry e => e.Text, Picker p => p.SelectedIndex < 0 ? null : p.Items[p.SelectedIndex], CheckBox c => c.IsChecked ? "[x]" : "[ ]", Switch s => s.IsToggled ? "on" : "off", _ => null });

        public static bool WaitFor(this AppFixture app, Func<bool> condition, double seconds = 5)
        {
            for (var until = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < until; Thread.Sleep(100))
                if (condition())
                    return true;
            return condition();
        }
    }
}
