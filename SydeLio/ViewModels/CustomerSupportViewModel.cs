/*
 * Holds the customer support form and sends it as an enquiry. CustomerSupportViewModel owns a
 * CustomerSupportEnquiryViewModel whose Email starts as the current user's email and is refreshed
 * whenever AppState raises OnUserChanged. Sending goes from SendContactForm to DoSendContactForm,
 * which checks the one-hour limit and the required fields. When a display is connected,
 * ProfileDataDefinitions.CollectDisplayData runs first and SendEnquiry is called from its
 * callback. A successful send stores the UTC tick time that IsContactFrequencyHigh later compares
 * against, and swaps in a fresh enquiry model so the form is cleared.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SydeLio.Languages;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Texts;
using SydeLio.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using SydeLio.Services;
using SydeLio.ModelsApi;
using Acr.UserDialogs;

namespace SydeLio.ViewModels
{
    public class CustomerSupportEnquiryViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Read only once, at construction; a later user change is copied in by
        /// CustomerSupportViewModel.Instance_OnUserChanged, not by this initializer.
        /// </summary>
        public string Email { get; set; } = AppState.Instance.CurrentUser.Email;
        public string Subject { get; set; }
        public string Description { get; set; }
        private bool _checkAgreeSendLogs;
        public bool CheckAgreeSendLogs
        {
            get => _checkAgreeSendLogs;
            // Only this property raises change notification. Email, Subject and Description are
            // plain auto-properties, so code that sets them must raise the owner's EnquiryModel
            // notification itself, as Instance_OnUserChanged does.
            set => SetProperty(ref _checkAgreeSendLogs, value);
        }

        public CustomerSupportEnquiryViewModel()
        {
        }
    }

    public class CustomerSupportViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Minimum gap, in hours, between enquiries for users without CanDoUnlimitedSupportReports;
        /// IsContactFrequencyHigh compares against it.
        /// </summary>
        public const int ContactFrequencyHours = 1;
        private INavigation Navigation;
        private CustomerSupportEnquiryViewModel _enquiryModel;
        public CustomerSupportEnquiryViewModel EnquiryModel
        {
            get => _enquiryModel;
            set => SetProperty(ref _enquiryModel, value);
        }
        public ICommand SendContactForm { get; }
        public ICommand OpenDisplayTestingPage
        {
            get
            {
                // The getter builds a new Command on every read, so each binding read receives a
                // different instance.
                return new Command(async () =>
                {
                    await Navigation.PushModalAsync(new FactoryTestingPage(true));
                });
            }
        }

        public ICommand ViewUserManulCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await Launcher.OpenAsync(new System.Uri(Link.USER_MANUAL_GETTINGS_STARTED));
                });
            }
        }

        public ICommand ViewTroubleshootingCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await Launcher.OpenAsync(new System.Uri(Link.USER_MANUAL_TROUBLESHOOTING));
                });
            }
        }

        public bool IsDisplayTestingBtnVisible { get; set; }
        public CustomerSupportViewModel(INavigation _navigation)
        {
            Navigation = _navigation;
            EnquiryModel = new CustomerSupportEnquiryViewModel();
            SendContactForm = new Command(async () => await DoSendContactForm());
            // The handler keeps the form's email and the testing-button visibility in step with
            // whichever user is signed in.
            AppState.Instance.OnUserChanged += Instance_OnUserChanged;
            IsDisplayTestingBtnVisible = AppState.Instance.CurrentUser.CanSeeCustomerSupportDisplayTestingBtn;
        }

        private void Instance_OnUserChanged(object sender, EventArgs e)
        {
            EnquiryModel.Email = AppState.Instance.CurrentUser.Email;
            IsDisplayTestingBtnVisible = AppState.Instance.CurrentUser.CanSeeCustomerSupportDisplayTestingBtn;
            // Neither EnquiryModel.Email nor IsDisplayTestingBtnVisible has a notifying setter, so
            // both notifications are raised by hand here.
            OnPropertyChanged(nameof(EnquiryModel));
            OnPropertyChanged(nameof(IsDisplayTestingBtnVisible));
        }

        public async Task SendEnquiry()
        {

            // The whole send runs on a worker task. Replacing EnquiryModel raises a binding
            // notification, so that step is marshalled back with BeginInvokeOnMainThread.
            await Task.Run(async () =>
            {
                UserDialogs.Instance.ShowLoading(AppResources.CustomerSupportShowLoadingEnquiry);
                var phoneInfo = await Util.GetPhoneInfoAsync();
                // The message body puts the app version, phone info and display connection state
                // ahead of the user's own description.
                var enquiry = new Enquiry
                {
                    shop = 28,
                    email = EnquiryModel.Email,
                    subject = "[CustomerSupport] " + EnquiryModel.Subject,
                    message = $"App: {BuildConfig.GetAppVersionWithDebug()}\n{phoneInfo}\nDisplay connected: {App.IsConnected}\n\n{EnquiryModel.Description}"
                };
                // The attached settings profile reuses the enquiry's subject and message and
                // carries the bytes from ProfileDataDefinitions.GetSettingsBytesData.
                enquiry.settings_profile = new SettingsProfile
                {
                    name = enquiry.subject,
                    description = enquiry.message,
                    settings_bytes = ProfileDataDefinitions.GetSettingsBytesData()
                };
                var result = await SelreVioApi.CreateEnquiry(enquiry);
                UserDialogs.Instance.HideLoading();
                if (result)
                {
                    // Stored only on success, so a failed send does not start the one-hour wait.
                    StoredSettings.LastSentCustomerSupport = DateTime.UtcNow.Ticks;
                    StoredSettings.Save();
                    MainThread.BeginInvokeOnMainThread(() => EnquiryModel = new CustomerSupportEnquiryViewModel());
                }

                // Called for both outcomes, with result passed along to the toast.
                Util.ToastResult(AppResources.CustomerSupportToastEnquirySent, result, 5000);
            });
        }

        public bool IsContactFrequencyHigh()
        {
            if (AppState.Instance.CurrentUser.CanDoUnlimitedSupportReports)
            {
                return false;
            }
            // LastSentCustomerSupport holds UTC ticks. For example, a send 30 minutes ago gives
            // 0.5 hours, which is below ContactFrequencyHours of 1, so the alert shows and true is
            // returned.
            var currentHoursFromLastReport = (DateTime.UtcNow - new System.DateTime(StoredSettings.LastSentCustomerSupport)).TotalHours;
            if (currentHoursFromLastReport < ContactFrequencyHours)
            {
                UserDialogs.Instance.Alert(AppResources.CustomerSupportAlertSubmitFrequency, AppResources.PopupAlertTitle);
                return true;
            }
            return false;
        }

        private async Task DoSendContactForm()
        {
            // The frequency check runs first and shows its own alert, so a blocked user never sees
            // the field-validation toast.
            if (IsContactFrequencyHigh())
            {
                return;
            }
            // Only null fields are rejected; an empty Subject or Description passes this test.
            if (EnquiryModel.Email == null || EnquiryModel.Subject == null || EnquiryModel.Description == null || Util.IsValidEmail(EnquiryModel.Email) == false)
            {
                Util.ToastAlert(AppResources.CustomerSupportToastFillAllFields);
                return;
            }
            if (App.IsConnected)
            {
                // The enquiry is sent from inside the callback given to CollectDisplayData, so
                // SendEnquiry runs only when that method invokes it.
                ProfileDataDefinitions.CollectDisplayData(async () =>
                {
                    await SendEnquiry();
                });
            }
            else
            {
                await SendEnquiry();
            }
        }
    }

}
