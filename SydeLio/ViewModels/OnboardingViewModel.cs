/*
 * Supplies the onboarding carousel: a fixed list of eleven slides, each with a localized title and
 * text, an embedded image and an optional button text and link. Position tracks the current slide,
 * and every real change re-announces the skip button's text and visibility, which both depend on
 * whether the last slide is showing. On the last slide, skipping marks the tutorial completed and
 * saves before closing the modal; on any other slide it only closes the modal. A slide button
 * opens its link externally, or completes onboarding when it has no link. Three animated images
 * are preloaded in the background during construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using SydeLio.Languages;
using SydeLio.Utils;
using SydeLio.Utils.CachedValues;
using SydeLio.Utils.Texts;
using SydeLio.Models;
using FFImageLoading;
using Xamarin.Essentials;
using Xamarin.Forms;
using SydeLio.ModelsApi;
using SydeLio.Services;

namespace SydeLio.ViewModels
{
    public class OnboardingViewModel : BaseViewModel
    {
        private const string WelcomePic = "resource://SydeLio.Resources.onboarding.welcome_c1_v2.png";
        private const string CustomizePic = "resource://SydeLio.Resources.onboarding.customize.jpg";
        private const string HelpPic = "resource://SydeLio.Resources.onboarding.need_help.jpeg";
        private const string UserManualPic = "resource://SydeLio.Resources.onboarding.user_manual.jpg";
        private const string EnjoyPic = "resource://SydeLio.Resources.onboarding.enjoy.jpeg";

        private const string SearchScreenGif = "resource://SydeLio.Resources.onboarding.search_screen.gif";
        private const string FwUpdateGif = "resource://SydeLio.Resources.onboarding.fw_update.gif";
        private const string ShowRidesGif = "resource://SydeLio.Resources.onboarding.show_rides.gif";
        private const string ActivateGif = "resource://SydeLio.Resources.onboarding.activate_now_shop_search.gif";

        private const string ConnectorSameTypePic = "resource://SydeLio.Resources.onboarding.connectors_same_type.jpeg";
        private const string ConnectorRadConnectionPic = "resource://SydeLio.Resources.onboarding.connectors_rad_connection.jpg";
        private const string ConnectorRadBrokenGuidePic = "resource://SydeLio.Resources.onboarding.connectors_rad_broken_guide.jpeg";
        private const string OverVoltagePic = "resource://SydeLio.Resources.onboarding.over_voltage_alert.jpeg";
        private const string SydeLioScreenLayoutV1Pic = "resource://SydeLio.Resources.onboarding.sydelio_screen_layout_v1.jpeg";

        private ObservableCollection<OnboardingModel> items;
        private int position;

        /// <summary>
        /// On the last slide the button confirms completion; on earlier slides it offers skipping.
        /// </summary>
        public string SkipButtonText => IsLastPosition ? AppResources.OnboardingGotIt : AppResources.OnboardingSkip;

        /// <summary>
        /// Always true on the last slide. Before that it is true only when CachedValues.IsPurchased
        /// is false.
        /// </summary>
        public bool IsSkipButtonVisible => IsLastPosition || !CachedValues.IsPurchased;


        public ObservableCollection<OnboardingModel> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        public int Position
        {
            get => position;
            set
            {
                // SetProperty returns false when the value is unchanged, so the two dependent
                // properties are re-announced only on a real move.
                if (!SetProperty(ref position, value))
                    return;
                OnPropertyChanged(nameof(SkipButtonText));
                OnPropertyChanged(nameof(IsSkipButtonVisible));
            }
        }


        public ICommand SkipCommand { get; private set; }

        public ICommand ButtonCommand { get; set; }

        public OnboardingViewModel()
        {
            // Preloading runs on a thread-pool thread and the constructor does not wait for it.
            // PreloadImages catches its own exceptions, so a failed load is only logged.
            Task.Run(PreloadImages);
            // Assigns the items field directly, so no change notification is raised during
            // construction.
            InitializeOnBoarding();

            SkipCommand = new Command(() => { ExecuteSkipCommand(); });
            // A null parameter completes onboarding; any other string is opened as a URI.
            ButtonCommand = new Command<string>((a) => { ExecuteButtonCommand(a); });
        }
        private async Task PreloadImages()
        {
            try
            {
                Log.Debug("preload started - " + Assembly.GetExecutingAssembly().GetName().Name);
                // The ?assembly= suffix names the assembly that holds the embedded resource. The
                // three preloads are awaited one after another, so an exception in one skips the
                // rest and goes to the catch.
                await ImageService.Instance.LoadEmbeddedResource(SearchScreenGif + "?assembly=" + typeof(OnboardingViewModel).GetTypeInfo().Assembly.GetName().Name)
                                           .PreloadAsync();
                await ImageService.Instance.LoadEmbeddedResource(FwUpdateGif + "?assembly=" + typeof(OnboardingViewModel).GetTypeInfo().Assembly.GetName().Name)
                                           .PreloadAsync();
                await ImageService.Instance.LoadEmbeddedResource(ShowRidesGif + "?assembly=" + typeof(OnboardingViewModel).GetTypeInfo().Assembly.GetName().Name)
                                           .PreloadAsync();
                Log.Debug("preload finished");
            }
            catch (Exception ex)
            {
                Log.Debug("Error preload images " + ex.Message + "\n " + ex.StackTrace);
            }
        }

        private void ExecuteButtonCommand(string link)
        {
            if (link == null)
            {
                CompleteOnBoarding();
            }
            else
            {
                // new Uri throws on a string that is not an absolute URI. The launch task is not
                // awaited, so this method returns before the link opens.
                Launcher.OpenAsync(new Uri(link));
            }
        }

        private void InitializeOnBoarding()
        {
            // The slide order here is the carousel order. The five-argument slides add a button
            // text and a link, while the last slide passes a button text but no link argument.
            items = new ObservableCollection<OnboardingModel>
            {
                new OnboardingModel(AppResources.OnboardingWelcomeTitle, AppResources.OnboardingWelcomeText, WelcomePic, AppResources.MoreInfo, Link.SYDELIO_MAIN_WEBSITE),
                new OnboardingModel(AppResources.OnboardingLinkTitle, AppResources.OnboardingLinkText, SearchScreenGif),
                new OnboardingModel(AppResources.OnboardingActivateTitle, AppResources.OnboardingActivateText, ActivateGif, AppResources.MoreInfo, Link.USER_MANUAL_ACTIVATION),
                new OnboardingModel(AppResources.OnboardingCustomizeTitle, AppResources.OnboardingCustomizeText, CustomizePic),
                new OnboardingModel(AppResources.OnboardingRideTitle, AppResources.OnboardingRideText, ShowRidesGif),
                new OnboardingModel(AppResources.OnboardingUpgradeTitle, AppResources.OnboardingUpgradeText, FwUpdateGif),
                new OnboardingModel(AppResources.OnboardingLayoutsTitle, AppResources.OnboardingLayoutsText, SydeLioScreenLayoutV1Pic, AppResources.MoreInfo, Link.USER_MANUAL_DISPLAY_SCREENS),
                new OnboardingModel(AppResources.OnboardingOverVoltageTitle, AppResources.OnboardingOverVoltageText, OverVoltagePic),
                new OnboardingModel(AppResources.OnboardingHelpTitle, AppResources.OnboardingHelpText, HelpPic, AppResources.SydelioFacebookGroup, Link.FACEBOOK_GROUP),
                new OnboardingModel(AppResources.OnboardingManualTitle, AppResources.OnboardingManulText, UserManualPic, AppResources.UserManual, Link.USER_MANUAL_GETTINGS_STARTED),
                new OnboardingModel(AppResources.OnboardingEndTitle, AppResources.OnboardingEndText, EnjoyPic, AppResources.OnboardingEndBtnText)
            };
        }

        private void ExecuteSkipCommand()
        {
            if (IsLastPosition)
            {
                CompleteOnBoarding();
            }
            else
            {
                ExitOnBoarding();
            }
        }

        private static void CompleteOnBoarding()
        {
            // The completed flag is persisted before the modal closes, so it is stored even if
            // closing fails.
            StoredSettings.TutorialCompleted = true;
            StoredSettings.Save();
            ExitOnBoarding();
        }

        private static void ExitOnBoarding()
        {
            // Pops the top modal page of the main page's navigation; the task is not awaited.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// With eleven items this is true only at Position 10. It reads Items, which must be set
        /// before the property is used.
        /// </summary>
        private bool IsLastPosition => Position == Items.Count - 1;
    }
}
