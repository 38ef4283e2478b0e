/*
 * View model for the profile page, reflecting AppState's current user and offering login,
 * register, logout and token refresh. WelcomeHeader, UserEnabledPermissions and the debug-only
 * visibility flags are computed from the user on each read. For that reason the view model
 * subscribes to AppState's user-changed event and re-raises their notifications. Login and
 * register pages receive this instance so they can set Message. Logout revokes the access token,
 * resets stored tokens and user data, reconfigures the API client and clears the user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.State;
using SydeLio.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class UserProfileViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Maps permission keys to display labels. Permissions the user holds that aren't listed
        /// here are left out of UserEnabledPermissions.
        /// </summary>
        private readonly Dictionary<string, string> _permissionLabels = new()
        {
            { AppUser.AppUserPermissions.CanSeeCustomerSupportPage, "Customer support" },
            { AppUser.AppUserPermissions.CanSeeDisplayTestingPage, "Display testing" },
            { AppUser.AppUserPermissions.CanSeeSydeLioProtocolSettingsPage, "Egg Protocol settings" },
            { AppUser.AppUserPermissions.CanSeeFirmwareVersionsPage, "Firmware versions" },
            { AppUser.AppUserPermissions.CanSeeLogPage, "Log" }
        };

        private string _message;

        public string WelcomeHeader => "Welcome " + User.Username;
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        private bool _isPermissionsVisible;
        public bool IsPermissionsVisible
        {
            get
            {
                // Debug mode shows the list to any logged-in user. A logged-out user never sees
                // it, whatever the stored flag says.
                return User.IsLoggedIn && (App.isDebugMode || _isPermissionsVisible);
            }
            set => SetProperty(ref _isPermissionsVisible, value);
        }

        public ICommand LoginCommand { get; set; }
        public ICommand RegisterCommand { get; set; }
        public ICommand LogoutCommand { get; set; }
        public ICommand RefreshTokenCommand { get; set; }
        public ICommand GetUserDataCommand { get; set; }
        public ICommand RefreshLoginCommand { get; set; }
        /// <summary>
        /// Both debug buttons need a logged-in user in debug mode. Being computed, they change on
        /// screen only when Instance_OnUserChanged raises their notifications.
        /// </summary>
        public bool IsGetUserDataCommandVisible => User.IsLoggedIn && App.isDebugMode;
        public bool IsRefreshTokenCommandVisible => User.IsLoggedIn && App.isDebugMode;

        /// <summary>
        /// MinValue lets the first refresh pass the 3-second throttle.
        /// </summary>
        private DateTime _lastRefreshLogin = DateTime.MinValue;

        public INavigation Navigation { get; set; }
        public AppUser User => AppState.Instance.CurrentUser;

        public string UserEnabledPermissions
        {
            get
            {
                // Labels follow the order of User.Permissions, one per line. Log and
                // firmware-version permissions give "Log\nFirmware versions", and no matching
                // permissions give an empty string.
                var permissions = new List<string>();
                foreach (var p in User.Permissions)
                    if (_permissionLabels.ContainsKey(p))
                        permissions.Add(_permissionLabels[p]);

                return string.Join('\n', permissions);
            }
        }

        public UserProfileViewModel(INavigation _navigation)
        {
            OnPropertyChanged(nameof(WelcomeHeader));
            OnPropertyChanged(nameof(UserEnabledPermissions));

            LoginCommand = new Command(async () => await DoLoginCommand());
            RegisterCommand = new Command(async () => await DoRegisterCommand());
            LogoutCommand = new Command(async () => await DoLogoutCommand());
            // RefreshTokenCommand and RefreshLoginCommand run the same method and share its
            // throttle.
            RefreshTokenCommand = new Command(async () => await DoRefreshLoginCommand());
            GetUserDataCommand = new Command(async () => await LoginService.DoGetUserDataCommand());
            RefreshLoginCommand = new Command(async () => await DoRefreshLoginCommand());
            Navigation = _navigation;
            // The AppState singleton holds this handler, which keeps this view model reachable
            // while the subscription exists.
            AppState.Instance.OnUserChanged += Instance_OnUserChanged;

            // Initial value only; the IsPermissionsVisible getter still requires a logged-in user.
            IsPermissionsVisible = AppState.Instance.CurrentUser.CanSeePermissionsList;
            Message = User.IsLoggedIn ? "" : "Please login or register a new user";
        }

        private void Instance_OnUserChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(WelcomeHeader));
            OnPropertyChanged(nameof(UserEnabledPermissions));
            OnPropertyChanged(nameof(IsGetUserDataCommandVisible));
            OnPropertyChanged(nameof(IsRefreshTokenCommandVisible));

            IsPermissionsVisible = AppState.Instance.CurrentUser.CanSeePermissionsList;
        }

        public async Task DoRegisterCommand()
        {
            await Navigation.PushAsync(new Views.UserRegisterPage(this));
        }

        public async Task DoLoginCommand()
        {
            await Navigation.PushAsync(new Views.UserLoginPage(this));
        }

        public async Task DoLogoutCommand()
        {
            Message = "Please login or register a new user";
            // Revocation uses the stored access token, so it must come before AuthData is reset on
            // the next line.
            await SelreVioApi.RevokeToken(SecureSettings.AuthData.AccessToken);
            SecureSettings.AuthData = new AuthTokenModel();
            SecureSettings.UserData = new ModelsApi.UserData();
            // The API client is reconfigured after the tokens are reset.
            SelreVioApi.ConfigureClient();

            AppState.Instance.CurrentUser.Clear();

            OnPropertyChanged(nameof(WelcomeHeader));
            OnPropertyChanged(nameof(UserEnabledPermissions));
        }

        public async Task DoRefreshLoginCommand()
        {
            // Calls within 3 seconds of the last accepted one are dropped: one at 10.0s is
            // accepted and one at 12.5s returns here. The timestamp is set before the
            // refresh-token check, so a call that finds no token still starts a new window.
            if (DateTime.Now - _lastRefreshLogin < TimeSpan.FromSeconds(3))
            {
                Log.Debug("Refresh login spam prevention");
                return;
            }

            _lastRefreshLogin = DateTime.Now;

            Log.Debug("Refreshing token");
            // Stored auth data without a refresh token can't be renewed, so the user is asked to
            // log in.
            if (SecureSettings.AuthData.RefreshToken == null)
            {
                // Possibly OLD USER - needs to login!
                Util.ToastAlert("Please login first");
                return;
            }

            // On a null result the old tokens are kept. On success the new tokens replace them and
            // user data is fetched again.
            var authResult = await SelreVioApi.GetRefreshToken(SecureSettings.AuthData.RefreshToken);
            if (authResult != null)
            {
                SecureSettings.AuthData = authResult;
                await LoginService.DoGetUserDataCommand();
            }

            Util.ToastResult("Refresh login", authResult != null);
        }
    }
}
