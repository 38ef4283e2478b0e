/*
 * Backs an about screen with three groups of commands. Web commands open fixed links through the
 * system launcher. Navigation commands push pages onto the INavigation given to the constructor.
 * The refresh command reads the saved motor protocol, sends the matching read requests once
 * through the message service, and then tells the owning page to reload its protocol-specific
 * display. The constructor must receive both the navigation and the page, because the navigation
 * commands and the refresh path use them.
 */
using System.Windows.Input;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using SydeLio.ViewModels;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio
{
    public class AboutViewModel : BaseViewModel
    {
        public string BrandName => LocalizationResourceManager.Instance["BrandName"];
        private bool _isVisibleCustomerSupport = false;
        public Page ownerPage;
        public INavigation Navigation;

        public ICommand OpenWebCommandWiki { get; }
        public ICommand OpenWebCommandFirmwareUpdate { get; }
        public ICommand OpenWebCommandIssues { get; }
        public ICommand OpenWebCommandProduct { get; }
        public ICommand OpenWebCommandFacebookGroup { get; }
        public ICommand ShowUserProfilePageCommand { get; }
        public ICommand ShowCustomerSupportPageCommand { get; }
        public ICommand ShowTutorialCommand { get; }
        /// <summary>
        /// This property is expression-bodied, so each read builds a new Command that wraps the
        /// same refresh logic.
        /// </summary>
        public ICommand RefreshControllerInfo => new Command(() =>
        {
            ExecuteRefreshControllerInfo();
        });

        public bool IsVisibleCustomerSupport { get => _isVisibleCustomerSupport; set => SetProperty(ref _isVisibleCustomerSupport, value); }

        public AboutViewModel(INavigation _navigation, Page _page)
        {
            ownerPage = _page;
            Navigation = _navigation;
            OpenWebCommandWiki = new Command(async () =>
            {
                // Launcher.OpenAsync hands the URI to the platform's default handler. The other
                // web commands follow the same pattern with different Link constants.
                await Launcher.OpenAsync(new System.Uri(Link.USER_MANUAL));
            });

            OpenWebCommandFirmwareUpdate = new Command(async () =>
            {
                await Launcher.OpenAsync(new System.Uri(Link.USER_MANUAL_FIRMWARE_UPDATE));
            });

            OpenWebCommandIssues = new Command(async () =>
            {
                await Launcher.OpenAsync(new System.Uri(Link.BITBUCKET_ISSUES));
            });

            OpenWebCommandProduct = new Command(async () =>
            {
                await Launcher.OpenAsync(new System.Uri(Link.PRODUCT));
            });

            OpenWebCommandFacebookGroup = new Command(async () =>
            {
                await Launcher.OpenAsync(new System.Uri(Link.FACEBOOK_GROUP));
            });

            ShowUserProfilePageCommand = new Command(async () =>
            {
                await Navigation.PushAsync(new UserProfilePage());
            });


            ShowCustomerSupportPageCommand = new Command(async () =>
            {
                // Logged-in users get the in-app support page. Everyone else is sent to the user
                // manual link, which is the same target as OpenWebCommandWiki.
                if(AppState.Instance.CurrentUser.IsLoggedIn)
                {
                    await Navigation.PushAsync(new CustomerSupportPage());
                }
                else
                {
                    await Launcher.OpenAsync(new System.Uri(Link.USER_MANUAL));
                }
            });


            ShowTutorialCommand = new Command(() =>
            {
                // The onboarding page is pushed modally rather than onto the navigation stack. The
                // push task is not awaited, so the command returns without waiting for it.
                Navigation.PushModalAsync(new OnboardingPage());
            });
        }


        private void ExecuteRefreshControllerInfo()
        {
            // The stored setting is an integer cast to the enum. A value that matches no case
            // sends nothing but still reaches the page reload below.
            switch ((SelectedMotorProtocol)MySettings.Default.MotorProtocol)
            {
                case SelectedMotorProtocol.Bafang:
                case SelectedMotorProtocol.Shimano:
                    // In the IsRalteVan build no Bafang or Shimano version request is sent.
                    if (BuildDef.IsRalteVan == false)
                    {
                        Services.MessageService.SendOnce(Request.BafangRequestsRead["Version"]);
                    }
                    break;

                case SelectedMotorProtocol.BafangCAN:
                case SelectedMotorProtocol.BroseCAN:
                    // Both CAN variants request the same five forwarded reads in one SendOnce
                    // call: version, max current, max voltage, rated system voltage and rated rpm.
                    Services.MessageService.SendOnce(
                        Request.ForwardAsiVersionRead,
                        Request.ForwardAsiMaxCurrentRead,
                        Request.ForwardAsiMaxVoltageRead,
                        Request.ForwardAsiRatedSystemVoltageRead,
                        Request.ForwardAsiRatedRpmRead);
                    break;

                // This protocol asks only for the version.
                case SelectedMotorProtocol.BroseCANnew:
                    Services.MessageService.SendOnce(Request.ForwardAsiVersionRead);
                    break;
            }

            // The pattern match limits the reload to an AboutPage owner. LoadProtocolSpecificData
            // runs as soon as the SendOnce calls above return.
            if (ownerPage is AboutPage page)
            {
                page.LoadProtocolSpecificData();
            }
        }
    }
}
