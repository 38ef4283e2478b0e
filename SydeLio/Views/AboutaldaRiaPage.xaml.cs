/*
 * Shows an about screen with the app version (marked "Dev" in debug runs), the phone's platform
 * and screen metrics, the display firmware version and motor-controller details. The constructor
 * fills the static labels and binds an AboutViewModel. Each time the page appears, raw records are
 * read from DBCache, decoded by extractor classes and written into labels. The controller section
 * is chosen from the motor protocol in MySettings, and is only filled when a branch builds its
 * text.
 */
using SydeLio.Helpers;
using SydeLio.Languages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Texts;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutaldaRiaPage : ContentPage
    {
        private AboutViewModel _viewModel;
        private static string TAG = "AboutaldaRiaPage";
        private Guid TAG_ID = Guid.NewGuid();

        public AboutaldaRiaPage()
        {
            InitializeComponent();
            // runType stays empty unless a debug flag is set, so the label reads "v" plus the
            // version plus a space, with "Dev" added only in debug runs.
            string runType = "";
            if (BuildConfig.Flags.ForceDebug || App.isDebugMode)
            {
                runType = "Dev";
            }
            AppVersion.Text = $"v{BuildConfig.Version} {runType}";

            // The display metrics and the label update are queued to the main thread, so PhoneInfo
            // may be filled after the constructor returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                var device = DeviceDisplay.MainDisplayInfo;
                PhoneInfo.Text = $"Phone {DeviceInfo.Platform}({DeviceInfo.VersionString}) {device.Height}x{device.Width}({device.Density}dpi)";
            });

            // "Unknown" stays on screen until LoadDisplayIdentity finds a valid cached identity
            // record.
            FirmwareVersion.Text = "Unknown";

            // The view model gets this page's Navigation and the page itself, and also serves as
            // the binding context for the XAML.
            BindingContext = _viewModel = new AboutViewModel(Navigation, this);
            Util.sendInfoLogMessage(TAG + " created");
        }

        /// <summary>
        /// Runs on every appearance, so the firmware and controller values are re-read from the
        /// cache each time the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            LoadDisplayIdentity();
            LoadProtocolSpecificData();
        }

        private void UpdateFirmawareText(DisplayIdentityModel identityModel)
        {
            FirmwareVersion.Text = identityModel.VersionStr;
        }

        /// <summary>
        /// Protocols 1 and 4 take the Bafang branch, and 9, 10 and 11 take the ASI branch. Any
        /// other value leaves the controller labels unchanged.
        /// </summary>
        public void LoadProtocolSpecificData()
        {
            var motorProtocol = MySettings.Default.MotorProtocol;

            switch (motorProtocol)
            {
                case 1:
                case 4:
                    LoadBafangVersion();
                    break;

                case 9:
                case 10:
                case 11:
                    LoadAsiVersion();
                    break;
            }
        }

        private void UpdateControllerInfo(string text)
        {
            // The label holding this text is only made visible here, once some controller text has
            // been built.
            ControllerInfo.Text = text;
            ControllerInfoLabel.IsVisible = true; 
        }

        private void LoadAsiVersion()
        {
            AsiOneParameterExtractor versionExtractor = new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_FIRMWARE_VERSION), 0);
            AsiOneParameterExtractor maxCurrentExtractor = new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_MAX_CURRENT), 0);
            AsiOneParameterExtractor maxVoltageExtractor = new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_MAX_VOLTAGE), 0);
            AsiOneParameterExtractor ratedRPMExtractor = new AsiOneParameterExtractor(DBCache.Get(DBKey.ASI_RATED_RPM), 0);

            // The lock status shown as "Status" is read from the rated-RPM record, not from a
            // separate flags record.
            string asiFlagsTxt = string.Format("{0}", ratedRPMExtractor.IsAsiLocked);
            Log.Debug("lock status " + asiFlagsTxt);

            // For the AsiLuna protocol the current, voltage, RPM and status lines are left out, so
            // only the firmware line is shown.
            string detailsText = MySettings.Default.MotorProtocol == (byte)Enums.BikeProtocol.AsiLuna ? "" :
                $"Max Current: {maxCurrentExtractor.ExtractMaxCurrent}\n\tMax Voltage: {maxVoltageExtractor.ExtractMaxVoltage}\n\tMotor rated RPM: {ratedRPMExtractor.ExtractRatedRpm}\n\tStatus: {asiFlagsTxt}";

            string text = $"ASI controller:\n\tFirmware version: {versionExtractor.ExtractVersion}\n\t{detailsText}";
            UpdateControllerInfo(text);
        }

        private void LoadBafangVersion()
        {
            var raw = DBCache.Get(DBKey.BAFANG_VERSION);
            var Extractor = new BafangMotorExtractor(raw);

            // If the cached data is not valid, the method returns silently and no controller text
            // is shown.
            if (!Extractor.IsValid)
            {
                return;
            }

            var Model = Extractor.Version;
            UpdateBafangVersionText(Model);
        }

        void UpdateBafangVersionText(BafangMotorVersionModel model)
        {
            var text = $"Bafang Version:\n\tManufacturer: {model.Manufacturer}\n\tModel: {model.Model}\n\tHwVersion: {model.HwVersion}\n\tFwVersion: {model.FwVersion}\n\tVoltage: {model.VoltageStr}\n\tMaxCurrent: {model.MaxCurrent}A";
            UpdateControllerInfo(text);
        }

        private void LoadDisplayIdentity()
        {
            var raw = DBCache.Get(DBKey.LAST_DISPLAY_IDENTITY);
            // A missing record keeps "Unknown" without any message, whereas a record that fails
            // validation shows a 2.5-second toast.
            if (raw == null) return;
            var identitiyExtractor = new DisplayIdentityExtractor(raw, 2);
            if (identitiyExtractor != null && !identitiyExtractor.IsValid)
            {
                Util.Toast($"Couldn't read display version {Util.OperationString(false)}", 2500, false);
                return;
            }

            var identityModel = identitiyExtractor.Extract;

            UpdateFirmawareText(identityModel);
            // The log line joins VersionMid and VersionMaj with a dot, in that order.
            Util.sendInfoLogMessage($"Version: {identityModel.VersionMid}.{identityModel.VersionMaj}");
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var copyRight = AppResources.CopyAlarm + "\n\n" + AppResources.CopyAlarm;
            DisplayAlert(AppResources.CopyTitle, copyRight, AppResources.PopupOkAction);
        }

        private void ShowTutorialCommand(object sender, EventArgs e)
        {
            // The push is not awaited, so the handler returns before the onboarding page finishes
            // opening.
            Navigation.PushModalAsync(new OnboardingPage());
        }
    }
}
