/*
 * View model for the username/password login page, with a Google sign-in path through the system
 * web authenticator. A successful password login stores the returned tokens in secure settings and
 * records the trimmed username on the current user. It then sets a message on the shared profile
 * view model, fetches user data and pops back. Register and forgot-password commands navigate to
 * their pages, and register replaces this page rather than stacking on it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.State;
using SydeLio.Utils;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class UserLoginViewModel : SimpleBaseViewModel
    {
        /// <summary>
        ///     Non atomic check to avoid fast extra credentials checks on spamming the singup button
        /// </summary>
        private bool _loginInProgress;


        public string Username { get; set; }
        public string Password { get; set; }

        public bool _hidePassword = true;

        public bool HidePassword
        {
            get => _hidePassword;
            set => SetProperty(ref _hidePassword, value);
        }

        private INavigation Navigation { get; }
        public UserProfileViewModel UserProfileViewModel { get; set; }

        public ICommand LoginCommand { get; set; }
        public ICommand RegisterCommand { get; set; }
        public ICommand ForgotPasswordCommand { get; set; }
        public ICommand LoginWithGoogleCommand { get; set; }
        public ICommand LoginWithFacebookCommand { get; set; }

        public UserLoginViewModel(INavigation _navigation, UserProfileViewModel _userProfileViewModel)
        {
            Navigation = _navigation;
            UserProfileViewModel = _userProfileViewModel;
            // Commands start the async handlers without the UI awaiting them, so repeated taps can
            // overlap; DoLoginCommand guards against that itself.
            LoginCommand = new Command(async () => await DoLoginCommand());
            RegisterCommand = new Command(async () => await DoRegisterCommand());
            ForgotPasswordCommand = new Command(async () => await DoForgotPasswordCommand());
            LoginWithGoogleCommand = new Command(async () => await DoGoogleAuth());
        }

        private async Task DoForgotPasswordCommand()
        {
            await Navigation.PushAsync(new Views.UserForgotPasswordPage());
        }

        public async Task DoRegisterCommand()
        {
            // Popping first swaps the login page for the register page and passes on the same
            // profile view model.
            await Navigation.PopAsync();
            await Navigation.PushAsync(new Views.UserRegisterPage(UserProfileViewModel));
        }

        public async Task DoLoginCommand()
        {
            // Whitespace-only input counts as empty. The check runs before the in-progress flag is
            // set, so a rejected attempt never sets it.
            if (Username == null || Username.Trim() == "" || Password == null || Password.Trim() == "")
            {
                Util.ToastAlert("Please insert username and password");
                return;
            }


            if (_loginInProgress)
            {
                Log.Debug("Login already in progress (button spam?)");
                return;
            }

            _loginInProgress = true;

            // A null result means login failed. The in-progress flag is cleared and a result toast
            // shown in both cases.
            var authResult = await SelreVioApi.DoLogin(Username, Password);
            if (authResult != null)
            {
                // Set secure persistent avriables
                SecureSettings.AuthData = authResult;
                // DoLogin received Username as typed, while the stored name is trimmed.
                AppState.Instance.CurrentUser.Username = Username.Trim();

                // Finish 
                UserProfileViewModel.Message = "You are now logged in";
                // User data is loaded before popping back to the profile page.
                await LoginService.DoGetUserDataCommand();
                await Navigation.PopAsync();
            }

            _loginInProgress = false;

            Util.ToastResult("Login", authResult != null);
        }

        private async Task DoGoogleAuth()
        {
            try
            {
                var provider = "google-oauth2";
                var authUrl = BuildConfig.Flags.EndpointAPI +
                              $"/en/oauth/login/{provider}/?next=/en/sydelio-app-login-redirect/{provider}/";
                var authResult = await WebAuthenticator.AuthenticateAsync(new Uri(authUrl), new Uri("sydelio://"));

                // Process log report
                var message = $"Auth expiers={authResult?.ExpiresIn}";
                Log.Debug(message);

                // The WebAuthenticator result becomes an AuthTokenModel through a JSON round-trip,
                // so only properties whose serialized names match carry over.
                SecureSettings.AuthData = JsonConvert.DeserializeObject<AuthTokenModel>(JsonConvert.SerializeObject(authResult));
            }
            catch (Exception e)
            {
                // A cancelled browser or any other failure ends here. It is only logged, and no
                // toast is shown.
                Log.Debug($"Google login exception: {e.Message}");
            }
            
        }
    }
}
