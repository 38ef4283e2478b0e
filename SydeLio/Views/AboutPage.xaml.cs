/*
 * Fills an about page with the app version, phone details, display firmware and a motor controller
 * description. The constructor sets the app version and a placeholder firmware text, then binds
 * the view model. Each time the page appears, it reads cached display identity bytes and
 * controller records from DBCache. It picks the controller text by the MotorProtocol setting and
 * writes it through UpdateControllerInfo. Customer support visibility follows the current login
 * state.
 */
using System;
using SydeLio.Languages;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Texts;
using SydeLio.Utils.DBCaches;
using Xamarin.Forms;
using SydeLio.Helpers;
using SydeLio.MessageExtractors;
using SydeLio.Models;

namespace SydeLio.Views
{
    public partial class AboutPage : ContentPage
    {

        /// <summary>
        /// Prefix for this page's log messages.
        /// </summary>
        private static string TAG = "AboutPage";
        AboutViewModel _viewModel;
        private Guid TAG_ID = Guid.NewGuid();

        public AboutPage()
        {
            InitializeComponent();
            AppVersion.Text =  BuildConfig.GetAppVersionWithDebug();
            // Stays "Unknown" until LoadDisplayIdentity finds valid cached identity data.
            FirmwareVersion.Text = "Unknown";
            BindingContext = _viewModel = new AboutViewModel(Navigation, this);
            Util.sendInfoLogMessage(TAG + " created");
        }

        /// <summary>
        /// Runs on every appearance, so labels refresh from the current cache and settings. Display
        /// and controller data are set before the await, and phone info is set after it completes.
        /// </summary>
        protected override async void OnAppearing()
        {
            LoadDisplayIdentity();
            LoadProtocolSpecificData();
            PhoneInfo.Text = await Util.GetPhoneInfoAsync();
            // Re-evaluated on each appearance, so logging in or out elsewhere shows up when the
            // user returns.
            _viewModel.IsVisibleCustomerSupport = AppState.Instance.CurrentUser.IsLoggedIn;
        }


        private void UpdateFirmawareText(DisplayIdentityModel identityModel)
        {
            FirmwareVersion.Text = identityModel.VersionStr;
        }

        public void LoadProtocolSpecificData()
        {
            // Bafang and BafangSwap share one loader, distinguished by isSwap. The three ASI
            // variants share LoadAsiVersion, but isSwap is true only for ASI_SWAP, so
            // ASI_FROG_SWAP gets the plain "ASI controller" header. Any protocol value not listed
            // falls to "Controller: Unknown".
            switch (MySettings.Default.MotorProtocol){
                case MotorTypeUtil.Bafang:
                case MotorTypeUtil.BafangSwap:
                    LoadBafangVersion(MySettings.Default.MotorProtocol == MotorTypeUtil.BafangSwap);
                    break;
                case MotorTypeUtil.ASI_NORMAL:
                case MotorTypeUtil.ASI_SWAP:
                case MotorTypeUtil.ASI_FROG_SWAP:
                    LoadAsiVersion(MySettings.Default.MotorProtocol == MotorTypeUtil.ASI_SWAP);
                    break;
                case MotorTypeUtil.Kunteng:
                    UpdateControllerInfo("Controller: Kunteng");
                    break;
                case MotorTypeUtil.KuntengSwap:
                    UpdateControllerInfo("Controller: Kunteng Rx/Tx swap");
                    break;
                case MotorTypeUtil.Lishui:
                    UpdateControllerInfo("Controller: Lishui");
                    break;
                case MotorTypeUtil.LishuiSwap:
                    UpdateControllerInfo("Controller: Lishui Rx/Tx swap");
                    break;
                case MotorTypeUtil.Tongsheng:
                    UpdateControllerInfo("Controller: Tongsheng");
                    break;
                case MotorTypeUtil.TongshengSwap:
                    UpdateControllerInfo("Controller: Tongsheng Rx/Tx swap");
                    break;
                case MotorTypeUtil.CanBafang:
                    UpdateControllerInfo("Controller: CAN Bafang");
                    break;
                case MotorTypeUtil.Vesc:
                    UpdateControllerInfo("Controller: VESC");
                    break;
                case MotorTypeUtil.VescSwap:
                    UpdateControllerInfo("Controller: VESC Rx/Tx swap");
                    break;
                case MotorTypeUtil.Li2:
                    UpdateControllerInfo("Controller: Li2");
                    break;
                case MotorTypeUtil.Li2Swap:
                    UpdateControllerInfo("Controller: Li2 Rx/Tx swap");
                    break;
                default:
                    UpdateControllerInfo("Controller: Unknown");
                    break;
            }
        }

        /// <summary>
        /// Every controller branch ends here, and this is where the controller label is made
        /// visible.
        /// </summary>
        void UpdateControllerInfo(string text)
        {
            ControllerInfo.Text = text;
            ControllerInfoLabel.IsVisible = true;
        }

        void LoadAsiVersion(bool isSwap)
        {
            // Each extractor wraps a different cached key at offset 0, and its Extract property
            // formats that one value.
            AsiOneParameterExtractor fw1 =
                new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_FIRMWARE_VERSION), 0);
            AsiOneParameterExtractor fw2 = new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_MAX_CURRENT), 0);
            AsiOneParameterExtractor fw3 = new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_MAX_VOLTAGE), 0);
            AsiOneParameterExtractor fw4 = new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_RATED_SYSTEM_VOLTAGE), 0);

            AsiOneParameterExtractor fw5 = new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_RATED_RPM), 0);
            // The lock status comes from the rated RPM record, is logged, and is shown as
            // "Status".
            var lStat = $"{fw5.IsAsiLocked}";
            
            Log.Debug("lock status " + lStat);
            
            // For ASI_FROG_SWAP only the firmware version is shown, and the text ends with a
            // trailing "\n\t". For ASI_SWAP the result starts "ASI Rx/Tx swap
            // controller:\n\tFirmware version: ..." and lists all five fields.
            String trailingText = MySettings.Default.MotorProtocol == MotorTypeUtil.ASI_FROG_SWAP ? "" :
                "Max Current: " + fw2.ExtractMaxCurrent + "\n\t" +
                "Max Voltage: " + fw3.ExtractMaxVoltage + "\n\t" +
                "Rated System Voltage: " + fw4.ExtractRatedSystemVoltage + "\n\t" +
                "Motor rated RPM: " + fw5.ExtractRatedRpm + "\n\t" +
                "Status: " + lStat;

            String text = "ASI" + (isSwap ? " Rx/Tx swap":"") + " controller:\n\t" +
                "Firmware version: " + fw1.ExtractVersion + "\n\t" +
                trailingText;

            UpdateControllerInfo(text);
        }


        void LoadBafangVersion(bool isSwap)
        {
            BafangMotorExtractor extractor =
                new BafangMotorExtractor(DBCache.Get(DBKey.BAFANG_VERSION));

            // With invalid cached Bafang data nothing is written, so the controller label keeps
            // whatever it already had, including text from an earlier appearance.
            if (!extractor.IsValid)
            {
                return;
            }

            BafangMotorVersionModel model = extractor.Version;

            UpdateBafangVersionText(model, isSwap);
        }

        private void UpdateBafangVersionText(BafangMotorVersionModel model, bool isSwap)
        {
            // Fields are joined with "\n\t" so they render as an indented list under the header,
            // and MaxCurrent gets an "A" unit suffix.
            string text = "Bafang" + (isSwap ? " Rx/Tx swap" : "") + " Version:\n\t" +
                "Manufacturer: " + model.Manufacturer + "\n\t" +
                "Model: " + model.Model + "\n\t" +
                "HwVersion: " + model.HwVersion + "\n\t" +
                "FwVersion: " + model.FwVersion + "\n\t" +
                "Voltage: " + model.VoltageStr + "\n\t" +
                "MaxCurrent: " + model.MaxCurrent + "A";

            UpdateControllerInfo(text);
        }

        void LoadDisplayIdentity()
        {
            byte[] data = DBCache.Get(DBKey.LAST_DISPLAY_IDENTITY);
            // With no cached identity, the firmware label keeps its current text and no toast is
            // shown.
            if (data == null)
            {
                return;
            }

            // Passed to the extractor as the start position within the cached bytes.
            const int VERSION_OFFSET = 2;

            DisplayIdentityExtractor extractor =
                new DisplayIdentityExtractor(data, VERSION_OFFSET);

            if (extractor == null || !extractor.IsValid)
            {
                // Shown only when cached bytes exist but fail validation.
                Util.Toast("Couldn't read display version " + Util.OperationString(), 2500);
                return;
            }

            DisplayIdentityModel model = extractor.Extract;

            UpdateFirmawareText(model);

            // Logs VersionMid before VersionMaj, so Mid 3 and Maj 1 log as "Version: 3.1".
            Util.sendInfoLogMessage($"Version: {model.VersionMid}.{model.VersionMaj}", "LoadDisplayIdentity");
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The alert message is built from resource strings, with two copies separated by a
            // blank line.
            string msg = AppResources.CopyAlarm + "\n\n" + AppResources.CopyAlarm;
            // The returned task is not awaited, so the handler returns while the alert is still
            // open.
            DisplayAlert(AppResources.CopyTitle, msg, AppResources.PopupOkAction);
        }
    }
}
