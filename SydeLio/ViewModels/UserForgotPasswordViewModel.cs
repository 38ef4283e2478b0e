using SydeLio.Languages;
using SydeLio.Services;
using SydeLio.Utils;
using System;
using Xamarin.Forms;
using System.Windows.Input;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// View model responsible for submitting a forgot password request.
    /// </summary>
    public class UserForgotPasswordViewModel : BaseViewModel
    {
        private bool _requestSent;
        private INavigation _navigation;

        /// <summary>
        /// The email to reset the password of.
        /// </summary>
        public String Email { get; set; }

        /// <summary>
        /// This is set only after a request was sent, and nothing resets it, so the view stays in
        /// the sent state.
        /// </summary>
        public bool RequestSent { get => _requestSent; }
        public bool RequestNotSent { get => !RequestSent; }

        public ICommand RecoverPasswordCommand { get; set; }
        public ICommand GoBackCommand { get; set; }

        public UserForgotPasswordViewModel(INavigation navigation)
        {
            _navigation = navigation;
            RecoverPasswordCommand = new Command(() => DoRecoverPasswordCommand());
            GoBackCommand = new Command(() => DoGoBackCommand());
        }
        private void DoGoBackCommand()
        {
            _navigation.PopAsync();
        }

        /// <summary>
        /// Validates the input and submits a password reset request.
        /// Produces a success or failure result depending on the response.
        /// </summary>
        private void DoRecoverPasswordCommand()
        {
            // no empty fields, no empty user name.
            if (Email == null || Email.Length == 0)
            {
                // Only a null or empty email is rejected here. The format is not checked.
                Util.Toast(AppResources.PleaseInsertEmailAddress);
                return;
            }

            // create an api call which checks the user and sends an email if valid.
            // if email is valid, the user shows a confirmation and can go back to login screen.
            SelreVioApi.RecoverPassword(Email);
            // The request counts as sent as soon as RecoverPassword returns. Its result is not
            // examined.
            _requestSent = true;

            // RequestSent has no setter, so both bound properties are raised here by hand.
            OnPropertyChanged(nameof(RequestSent));
            OnPropertyChanged(nameof(RequestNotSent));
        }
    }
}
