using Android.App;
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.State;
using SydeLio.Utils;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The user account against the server: register, log in and out, password reset, and the token rules behind them.</summary>
    [Collection("App")]
    public class AccountTests
    {
        readonly AppFixture app;
        public AccountTests(AppFixture app) => this.app = app;

        string Register(string user, string email, string password)
        {
            app.SignOut();
            app.Do("tap Register");
            app.Do($"type {app.Num("Username", "entry")} {user}");
            app.Do($"type {app.Num("Email", "entry")} {email}");
            app.Do($"type {app.Num("Password", "entry")} {password}");
            app.Do($"type {app.Num("Confirm password", "entry")} {password}");
            return app.DoUntil($"tap {app.Num("Create user", "button")}", "[alert]");
        }

        [Fact]
        public void RegisteringANewUserShowsTheServersAnswerAndTheUserCanLogIn()
        {
            var screen = Register("newrider", "newrider@example.com", "Newrider-pass-1");
            Assert.Contains("{\"username\":\"newrider\",\"email\":\"newrider@example.com\"}", screen);
            screen = app.Do("answer OK");
            Assert.Contains("== User profile ==", screen);
            Assert.Contains("(button) Login", screen);
            Assert.Contains("Welcome newrider", app.SignInAs("newrider", "Newrider-pass-1"));
            app.SignOut();
        }

        [Fact]
        public void RegistrationRefusedByTheServerListsItsFieldErrors()
        {
            var screen = Register(AppFixture.Tester, "not-an-address", "12345678");
            Assert.Contains("[alert] " + AppResources.PopupErrorTitle, screen);
            Assert.Contains("username:\n\t- A user with that username already exists.\n\nemail:\n\t- Enter a valid email address.\n\n"
                + "password:\n\t- This password is entirely numeric.", screen.Replace("\r", ""));
            Assert.Contains("== User registration ==", app.Do("answer OK"));
        }

        [Fact]
        public void LoggedInUserPageShowsNameEmailAndPermissionsAndLogoutClearsIt()
        {
            app.SignOut();
            var screen = app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            Assert.Contains("Login successfully", screen);
            Assert.Contains("Welcome " + AppFixture.Tester, screen);
            Assert.Contains(AppFixture.Tester + "@example.com", screen);
            Assert.Contains("sydelio_app.can_see_navigation", screen);
            Assert.DoesNotContain(AppUser.AppUserPermissions.CanSkipActivation, screen);
            var token = SecureSettings.AuthData.AccessToken;
            Assert.True(AppState.Instance.CurrentUser.CanSeeNavigation);

            screen = app.DoUntil("tap Logout", "Welcome Guest");
            Assert.Contains("(button) Login", screen);
            Assert.DoesNotContain(AppFixture.Tester + "@example.com", screen);
            Assert.False(AppState.Instance.CurrentUser.IsLoggedIn);
            Assert.False(SecureSettings.AuthData.IsValid());
            // the logout revoked the token at the server
            Assert.DoesNotContain(token, File.ReadAllText(Path.Combine(app.ServerDataDir, "tokens.json")));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            app.SignOut();
            var screen = app.SignInAs(AppFixture.Tester, "not-the-password");
            Assert.Contains("Login failed", screen);
            Assert.Contains("== User login ==", screen);
            Assert.False(AppState.Instance.CurrentUser.IsLoggedIn);
            Assert.False(SecureSettings.AuthData.IsValid());
        }

        [Fact]
        public void PasswordResetIsRequestedForTheAddress()
        {
            app.SignOut();
            app.Do("tap Login");
            app.Do("tap Forgot password?");
            app.Do($"type {app.Num("Email", "entry")} rider@example.com");
            var screen = app.DoUntil("tap Recover password", AppResources.PasswordResetExecuted);
            Assert.Contains(AppResources.PasswordResetExecuted, screen);
            Assert.DoesNotContain(AppResources.APIServerProblem, app.Do("wait 0.5"));
            Assert.Contains("rider@example.com", File.ReadAllText(Path.Combine(app.ServerDataDir, "password_resets.json")));
            app.Do("tap Back");
        }

        [Fact]
        public void ExpiredTokenIsRefreshedAtStartAndAUsedUpRefreshTokenIsRefused()
        {
            app.SignInAs(AppFixture.Tester, AppFixture.TesterPassword);
            var first = SecureSettings.AuthData;
            try
            {
                // the hours the token lasts have gone by; the app's start checks the login
                SecureSettings.AuthData = new AuthTokenModel { AccessToken = first.AccessToken, RefreshToken = first.RefreshToken,
                    ExpiresIn = first.ExpiresIn, ReceivedAt = DateTime.UtcNow.AddSeconds(-first.ExpiresIn - 1) };
                ActivityThread.RunOnMainThread(() => { AppState.Instance.CurrentUser.Clear(); return LoginService.CheckLogin(); }).Wait();
                Assert.NotEqual(first.AccessToken, SecureSettings.AuthData.AccessToken);
                Assert.False(SecureSettings.AuthData.IsExpired());
                Assert.True(AppState.Instance.CurrentUser.IsLoggedIn);
                Assert.Equal(AppFixture.Tester, AppState.Instance.CurrentUser.Username);

                // the first refresh token was spent on that: the user page's Refresh is refused and keeps the stored token
                var refreshed = SecureSettings.AuthData;
                SecureSettings.AuthData = first;
                app.Open("About");
                app.Do("tap User profile");
                Assert.Contains("Refresh login failed", app.DoUntil("tap Refresh", "Refresh login"));
                Assert.Same(first, SecureSettings.AuthData);
                SecureSettings.AuthData = refreshed;
            }
            finally
            {
                app.SignOut();
            }
        }
    }
}
