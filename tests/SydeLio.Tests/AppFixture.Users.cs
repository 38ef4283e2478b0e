using SydeLio.State;

namespace SydeLio.Tests
{
    public sealed partial class AppFixture
    {
        /// <summary>Runs a command, then looks again until what was shown (screens, toasts, dialogs) has the text (at most 10 s); returns all of it.</summary>
        public string DoUntil(string command, string expected)
        {
            var seen = Do(command);
            for (var until = DateTime.UtcNow.AddSeconds(10); !seen.Contains(expected) && DateTime.UtcNow < until; Thread.Sleep(100))
                seen += Do("show");
            return seen;
        }

        /// <summary>Opens the user page from About and logs out whoever is logged in; returns the screen.</summary>
        public string SignOut()
        {
            Open("About");
            var screen = Do("tap User profile");
            return AppState.Instance.CurrentUser.IsLoggedIn ? DoUntil("tap Logout", "Welcome Guest") : screen;
        }

        /// <summary>Logs in as that server user through the login page, unless they are in already; returns what the login showed (the user page when it worked).</summary>
        public string SignInAs(string user, string password)
        {
            if (AppState.Instance.CurrentUser.IsLoggedIn && AppState.Instance.CurrentUser.Username == user)
                return "";
            SignOut();
            Do("tap Login");
            Do($"type {this.Num("Username", "entry")} {user}");
            Do($"type {this.Num("Password", "entry")} {password}");
            return DoUntil($"tap {this.Num("Login", "button")}", "Login ");
        }
    }
}
