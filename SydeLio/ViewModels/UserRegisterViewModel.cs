/*
 * View model for the registration page. DoCreateUserCommand checks that all four fields are
 * non-blank and the passwords match, then sends trimmed values to the registration API. A null
 * response shows a connection warning. Success stores the username and shows the server's response
 * text as the profile message and in an alert. Any other status shows the server's errors
 * formatted by ApiFormatter. The login command swaps this page for the login page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using SydeLio.Languages;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Helpers;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class UserRegisterViewModel : SimpleBaseViewModel
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string PasswordConfirm { get; set; }
        public bool ShowCorrectPasswordFormat { get; set; } = true;

        public bool _hidePassword = true;

        public bool HidePassword
        {
            get => _hidePassword;
            set => SetProperty(ref _hidePassword, value);
        }

        public ICommand LoginCommand { get; set; }
        public ICommand CreateUserCommand { get; set; }
        public INavigation Navigation { get; set; }
        public UserProfileViewModel UserProfileViewModel { get; set; }

        public UserRegisterViewModel(INavigation _navigation, UserProfileViewModel _userProfileViewModel)
        {
            Navigation = _navigation;
            UserProfileViewModel = _userProfileViewModel;
            LoginCommand = new Command(async () => await DoLoginCommand());
            CreateUserCommand = new Command(async () => await DoCreateUserCommand());
        }

        public async Task DoCreateUserCommand()
        {
            // Whitespace-only values count as missing, and one toast covers any empty field.
            if (Username == null || Username.Trim() == "" || Email == null || Email.Trim() == "" || Password == null ||
                Password.Trim() == "" || PasswordConfirm == null || PasswordConfirm.Trim() == "")
            {
                Util.ToastAlert(AppResources.UserRegistrationPleaseCompileAllFields);
                return;
            }

            // Compared untrimmed, so "a " and "a" are rejected as not matching even though the API
            // would receive trimmed values.
            if (Password != PasswordConfirm)
            {
                Util.ToastAlert(AppResources.UserRegistrationPasswordsNotMatching);
                return;
            }


            var result =
                await SelreVioApi.RegisterUser(new UserRegistrationModel()
                {
                    username = Username.Trim(), email = Email.Trim(), password = Password.Trim()
                });
            // A null response is treated as a connection problem.
            if (result == null)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.InternetConnectionWarning,
                    AppResources.PopupErrorTitle, AppResources.PopupOkAction);
            }
            else if (result.IsSuccessStatusCode)
            {
                // The username is stored as typed, without trimming.
                AppState.Instance.CurrentUser.Username = Username;

                UserProfileViewModel.Message = result.Content.ReadAsStringAsync().Result;
                await Navigation.PopAsync();
                // The body is read again for the alert, which is shown after popping back to the
                // previous page.
                await UserDialogs.Instance.AlertAsync(result.Content.ReadAsStringAsync().Result,
                    AppResources.PopupAlertTitle, AppResources.PopupOkAction);
            }
            else
            {
                var formatError =
                    ApiFormatter.FormatApiErrors(await result.Content.ReadAsStringAsync());
                await UserDialogs.Instance.AlertAsync(formatError, AppResources.PopupErrorTitle,
                    AppResources.PopupOkAction);
                // The format hint is shown again after an error. The auto-property raises no
                // notification, hence the explicit OnPropertyChanged.
                ShowCorrectPasswordFormat = true;
                OnPropertyChanged(nameof(ShowCorrectPasswordFormat));
            }
        }

        public async Task DoLoginCommand()
        {
            // Popping first makes the register and login pages replace each other rather than
            // stack.
            await Navigation.PopAsync();
            await Navigation.PushAsync(new Views.UserLoginPage(UserProfileViewModel));
        }
    }
}
