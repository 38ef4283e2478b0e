using Android.App;
using SydeLio.State;
using Xamarin.Forms;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The start command: MainActivity → App → MainPage, the menu, the background services, the first-run tutorial, quitting.</summary>
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture app;
        public StartTests(AppFixture app) => this.app = app;

        static string NewPhone() => Directory.CreateTempSubdirectory("sydelio-start-").FullName;

        /// <summary>What the launcher printed for each typed command (the first entry: the start).</summary>
        static string[] Steps(string output) => output.Split("\n> ");

        [Fact]
        public void FirstStartShowsTheTutorialThenTheSearchAndQuittingStopsTheServices()
        {
            var steps = Steps(AppFixture.RunLauncher(NewPhone(), "tap Skip", "quit"));
            Assert.StartsWith("== OnboardingPage ==", steps[0]);
            Assert.StartsWith("tap Skip\n== Search device ==  [= menu]", steps[1]);
            // OnDestroy stopped the three services: none is left running, nothing crashed
            Assert.Equal("quit\n(the app is closed)\n", steps[2]);
        }

        [Fact]
        public void FinishingTheTutorialStoresItAndSkippingDoesNot()
        {
            var phone = NewPhone();
            AppFixture.RunLauncher(phone, "tap Skip", "quit");
            var steps = Steps(AppFixture.RunLauncher(phone, "tap Start", "quit"));
            Assert.StartsWith("== OnboardingPage ==", steps[0]);
            Assert.StartsWith("tap Start\n== Search device ==", steps[1]);
            Assert.StartsWith("== Search device ==", Steps(AppFixture.RunLauncher(phone, "quit"))[0]);
        }

        [Fact]
        public void TheMenuListsItsItemsAndEachOpensItsPage()
        {
            app.Open("Search");
            app.Do("menu");
            var items = app.Phone.Targets.Where(t => t.Kind == "row").Select(t => t.Text).ToList();
            Assert.Equal(new[] { "Search", "Rides", "Display settings", "App settings", "Profiles", "About" },
                items.Where(i => new[] { "Search", "Rides", "Display settings", "App settings", "Profiles", "About" }.Contains(i)));
            var pages = new HashSet<Page>();
            foreach (var item in items.Skip(1).Append("Search"))
            {
                var screen = app.Do($"menu \"{item}\"");
                // some pages greet with a dialog (the profiles' warning, the support page's hint): declined
                while (screen.Contains("(a dialog waits for your answer)"))
                    screen = app.Do("answer Cancel");
                Assert.Matches(@"(?m)^== .+ ==  \[= menu\]$", screen);
                Assert.DoesNotContain("FATAL", screen);
                pages.Add(ActivityThread.RunOnMainThread(() => ((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail));
            }
            Assert.Equal(items.Count, pages.Count);
            Assert.Contains("== Search device ==", app.Home());
        }

        [Fact]
        public void TheServicesRunOneTaskEachAndASecondResumeStartsNoOther()
        {
            if (!AppState.Instance.CurrentUser.CanSeeLogPage)
                app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            app.Open("Log");
            app.Do("home");
            app.Do("open");
            app.Do("wait 0.5");
            Assert.Equal(new[] { "CommunicationProcess_Android", "ProcessConnection_Android", "TripProcess_Android" },
                ActivityThread.RunningServices.Select(s => s.GetType().Name).Order());
            // the log page shows each line logged since it opened
            var log = ActivityThread.RunOnMainThread(() => string.Join("\n",
                ((LogLinesViewModel)((NavigationPage)((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail).CurrentPage.BindingContext).Items.Select(m => m.Info)));
            Assert.DoesNotMatch("_Android started|Connection task started|Started RunCommunication|TripManagerTask Started|Task subscribing too many times", log);
            app.Open("Search");
        }
    }
}
