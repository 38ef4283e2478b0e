using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using Xamarin.Essentials;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Languages;
using SydeLio.Services;
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Texts;
using SydeLio.Utils.Requests;
using SydeLio.MessageExtractors;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard2Page : ContentPage
    {
        private static string TAG = "Dashboard2Page";

        Dashboard2ViewModel viewModel;
        long LastButtonChange;
        bool isLocked = false;

        Dictionary<byte, string> ErrorCodes { get; set; }

        Guid TAG_ID = Guid.NewGuid();

        /// <summary>
        /// 5000_0000 ticks of 100 ns each is 5 seconds, the window after a local button press
        /// during which incoming dashboard frames may not overwrite the light state.
        /// </summary>
        long ButtonUpdateInterval = 5000_0000;

        /// <summary>
        /// 0xEF is the code used while disconnected; GetErrorLink and GetErrorMessage treat it as
        /// the initial state.
        /// </summary>
        byte lastErrorCode = 0xEF;
        public Dashboard2Page()
        {
            InitializeComponent();
            speedValueLabel.VerticalOptions = LayoutOptions.EndAndExpand;
            lockIcon.VerticalOptions = LayoutOptions.EndAndExpand;
            roadBtn.VerticalOptions = LayoutOptions.StartAndExpand;
            SizeChanged += DashboardSizeChanged;

            // Starting the last change one full interval in the past lets the very first dashboard
            // frame apply its torch value right away.
            LastButtonChange = DateTime.Now.Ticks - ButtonUpdateInterval;
            viewModel = new Dashboard2ViewModel(Navigation);
            BindingContext = viewModel;
            ApplyDarkMode(MySettings.Default.DarkMode);

            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
            Log.Debug($"{TAG} created {TAG_ID}");
        }

        void DashboardSizeChanged(object sender, EventArgs args)
        {
            Page p = (Page) sender;
            SetupFont(p);
        }

        protected void SetupFont(Page page)
        {
            string infomsg = $"speedValueLabel.Text={speedValueLabel.Text} speedValueLabel.FontSize={speedValueLabel.FontSize:F1}, speedValueLabel_H={speedValueLabel.Height:F1}, speedValueLabel_W={speedValueLabel.Width:F1}";
            Util.sendInfoLogMessage(infomsg);

            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double targetSize = Math.Max(page.Height, page.Width);
            double font = speedValueLabel.FontSize;
            // Ratio of the primary font to the sum of all font sizes stacked on the page (primary,
            // five secondary rows, brand, six name rows); for any font f it is 1 / (1 + 5/1.8 +
            // 1/4 + 6/9), about 0.21.
            double maxFontHeight = font / (font + 5 * font / 1.8 + font / 4 + 6 * font / 9);
            // Fixed pixel heights reserved for the other page elements are taken off the longer
            // page side.
            double primaryValueToSize = targetSize - 130 - 20 - 40 - 10;
            // The current font is scaled by how far the label height is from the space it may use;
            // a zero label height before layout makes the divisor zero.
            if (speedValueLabel.Height <= 0) return;
            double primaryValueFontSize = font * maxFontHeight /
                    (speedValueLabel.Height / primaryValueToSize);

            Util.sendInfoLogMessage($"{font} {maxFontHeight:F1} {speedValueLabel.Height:F1} {page.Height:F1}");

            double speedLevelHeighNoMargin = speedValueLabel.Height;
            Resources["marginSecondaryValue"] = new Thickness(0, 0, 0, -10);
            double speedLevelHeighWithMargin = speedValueLabel.Height;
            // m1 is a margin that grows with the new font size relative to the label height per
            // unit of the current font.
            double m1 = 0.275 * primaryValueFontSize * speedValueLabel.Height / font;
            double adjustMarginSecondary4Factor1 = 0.11 * m1 / 0.275;

            double ratio = mainDisplayInfo.Height / mainDisplayInfo.Width;

            double largeFont = primaryValueFontSize;
            Util.sendInfoLogMessage($"SetupFont {DeviceInfo.Platform}({DeviceInfo.VersionString}) {DeviceInfo.Model} marginBelow={m1:F1} speedLevelHeighNoMargin={speedLevelHeighNoMargin:F1} speedLevelHeighWithMargin={speedLevelHeighWithMargin:F1}  largeFont={largeFont:F1}, displayH={mainDisplayInfo.Height:F0}, displayW={mainDisplayInfo.Width:F0}, displayW/H={ratio:F1}, height={Height:F1}, yDensity={mainDisplayInfo.Density:F2}, page.Height={page.Height:F0}, page.Width={page.Width:F0}");

            Resources["fontSizePrimaryValue"] = largeFont;
            Resources["fontSizeSecondaryValue"] = largeFont / 1.8;
            Resources["fontSizeName"] = largeFont / 9;
            Resources["fontSizeBrand"] = largeFont / 4;
            Resources["fontSizeIconsMaterialDesign"] = largeFont / 3;

            // Negative side margins of twice m1 let the large digits extend past their cell width;
            // the secondary margins use the same ratio of 1.8 as the font sizes.
            Resources["marginPrimaryValue"] = new Thickness(-2 * m1, 7 - adjustMarginSecondary4Factor1, -2 * m1, 13 - m1);
            Resources["marginSecondaryValue"] = new Thickness(-1.4 * m1, 4 - adjustMarginSecondary4Factor1 / 1.8, -1.4 * m1, 7 - m1/1.8);
        }

        void OnTapGestureTorchChange(object sender, EventArgs args) {
            bool newState = !MySettings.Default.DarkMode;

            LastButtonChange = DateTime.Now.Ticks;

            ApplyDarkMode(newState);
            // Re-applying the current lock state refreshes the lock icon colour, which uses the
            // textColor resource that ApplyDarkMode just changed.
            ApplyLockMode(isLocked);
            AppStatusModel appStatusModel = new AppStatusModel();
            appStatusModel.Torch = Convert.ToByte(newState);

            Util.SendAppComandOnce(Request.AppComandLightId24, Convert.ToByte(newState));
        }

        async void OnTapChangeBatteryChange(object sender, EventArgs args) {
            if (Util.IsBMS) return;

            string action = await Acr.UserDialogs.UserDialogs.Instance
                .ActionSheetAsync(AppResources.PopupSelectBatteryTitle,
                AppResources.PopupCancelAction, null, default, new string[] {
                    AppResources.Battery1Action, AppResources.Battery2Action, AppResources.Battery3Action
                }) ;

            // Cancel returns the cancel text, which does not contain "Battery" and so leaves the
            // setting unchanged.
            if(action.Contains("Battery")) {
                // The action text is read as starting with its battery digit: "2…" gives '2' - '0'
                // - 1 = 1, so the stored index is zero-based.
                int selected = action[0] - '0' - 1;
                MySettings.Default.BatteryUsed = (byte) selected;

                WeakReferenceMessenger.Default.Send("BatteryUsedChanged");
            }
        }

        async void OnTapGestureLockChange(object sender, EventArgs args)
        {
            LastButtonChange = DateTime.Now.Ticks;
            DisplaySettingsFrameModel displaySettings = new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS), 2).DisplaySettings ?? Defs.DisplaySettingsDefault;
            // Confirmation is asked only when turning the lock on while the immobilizer setting is
            // 0; unlocking never asks.
            if (!isLocked && displaySettings.Immobilizer == 0)
            {

                if (!await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(AppResources.WarningEnableImmobilizer, AppResources.Warning, AppResources.Confirm, AppResources.Cancel)) return;
            }

                isLocked = !isLocked;

                Util.SendAppComandOnce(Request.AppComandLockId25, Convert.ToByte(isLocked));

            // After locking with the immobilizer off, the display settings are read back, using
            // the request that matches the firmware feature level.
            if (isLocked && displaySettings.Immobilizer == 0)
            {
                RequestModel readImmobilizerRequest = FirmwareVersionUtils.IsFeatureCompatible("DisplaySettingsFirmware") ? 
                    Request.DisplaySettingsId29Read : Request.DisplaySettingsId05V01Read;
                MessageService.SendOnce(readImmobilizerRequest);
            }
        }

        string GetErrorLink()
        {
            switch (lastErrorCode)
            {
                case 0xEF:   return Link.USER_MANUAL_GETTINGS_STARTED;
                case 0xFF:  return Link.USER_MANUAL_TROUBLESHOOTING_SPEED_KMH;
                default:  return Link.USER_MANUAL_GETTINGS_STARTED;
            }
        }
        
        async void OnTapGestureError(object sender, EventArgs args)
        {
            if (GetErrorLink() == null)
                await DisplayAlert("Error report", GetErrorMessage(), "Ok");
            else if (await DisplayAlert("Error report", GetErrorMessage(), "More Info", "Ok"))
                await Launcher.OpenAsync(new Uri(GetErrorLink()));
        }

        internal void InitErrorCodes()
        {
            //Load data just once
            if (ErrorCodes == null)
                ErrorCodes = Defs.GetErrorCodes(MySettings.Default.MotorProtocol);
        }

        internal string GetErrorMessage()
        {
            InitErrorCodes();
            if (!Util.IsConnected)
            {
                // Without a connection the last received code is stale, so it is replaced by the
                // disconnected code before the message is built.
                ApplyError(0xEF, true);
            }
            // Codes missing from the protocol table are shown as "Unknown" rather than throwing.
            string msg = ErrorCodes.GetValueOrDefault(lastErrorCode, "Unknown");

            return $"ErrorCode: 0x{lastErrorCode:X2}\n" +
            $"Protocol: {Defs.GetProtocolName(MySettings.Default.MotorProtocol)}\n\n" +
            $"Message: {msg}";
        }

        void SaveSettings()
        {
            Application.Current.Properties["DarkMode"] = MySettings.Default.DarkMode;
            Application.Current.SavePropertiesAsync();
        }

        void ApplyLockMode(bool status)
        {
            this.isLocked = status;
            lockIcon.Text = isLocked ? DefsMaterialDesign.Iconlock : DefsMaterialDesign.IconLockOpen;
            lockIcon.TextColor = isLocked ? Color.Red : (Color)Resources["textColor"];
        }

        void ApplyModeButtonColor()
        {
            Color color;
            bool darkMode = MySettings.Default.DarkMode;
            if (App.OffRoadMode)
            {
                color = darkMode ? Color.FromHex("#720c04") : Color.FromHex("#ebb8b4");
            }
            else
            {
                color = darkMode ? Color.FromHex("#035f0a") : Color.FromHex("#b4ebb8");
            }
            Resources["backgroundModeButtonColor"] = color;
        }

        void ApplyDarkMode(bool isDarkMode)
        {
            // The setting is written and persisted only on a real change, so repeated dashboard
            // frames with the same torch value do not save each time.
            if (MySettings.Default.DarkMode != isDarkMode)
            {
                MySettings.Default.DarkMode = isDarkMode; SaveSettings();
            }
            if (isDarkMode)
            {
                Resources["backgroundColor"] = Color.Black;
                viewModel.BrandImgSource = BuildDef.BrandImgWhiteSource;
                DependencyService.Get<IStatusBarStyleManager>().SetDarkTheme();
                Resources["textColor"] = Color.Gray;
                Resources["backgroundButtonColor"] = Color.Gray;
            }
            else
            {
                Resources["backgroundColor"] = Color.White;
                viewModel.BrandImgSource = BuildDef.BrandImgBlackSource;
                DependencyService.Get<IStatusBarStyleManager>().SetLightTheme();
                Resources["textColor"] = Color.Black;
                // The light theme sets this resource to a hex string while the dark theme sets a
                // Color.
                Resources["backgroundButtonColor"] = "#D8D8D8";
            }

            // The mode button colour depends on both dark mode and off-road mode, so it is
            // refreshed after every theme change.
            ApplyModeButtonColor();
        }

        private void ApplyError(byte error, bool force = false)
        {
            lastErrorCode = error;
            InitErrorCodes();
            // Only a code whose table text is exactly "Normal" hides the error indicator; unknown
            // codes keep it visible.
            if (ErrorCodes.GetValueOrDefault(lastErrorCode, "Unknown") == "Normal")
            {
                viewModel.IsErrorVisible = false;
            }
            else
            {
                viewModel.IsErrorVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Log.Debug($"DashboardV2 OnAppearing");
            WeakReferenceMessenger.Default.Send("StartProcessLive");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Log.Debug($"DashboardV2 OnDisappearing");
            // Leaving the page always resets the status bar to the dark theme, whatever the page
            // theme was.
            DependencyService.Get<IStatusBarStyleManager>().SetDarkTheme();
            viewModel.DoProtocolDependentActions();
        }

        void OnTapGestureSettings(object sender, EventArgs args)
        {
            UnsubscribeToMessages();
            WeakReferenceMessenger.Default.Send("StopProcessLive");
            // The page is popped without awaiting, so navigation finishes after this handler
            // returns.
            Navigation.PopModalAsync();
        }

        void OnTapGestureTripRestart(object sender, EventArgs args)
        {
            MessageService.SendOnce(Request.DisplayResetTripId14V01);
            WeakReferenceMessenger.Default.Send("TripAppRestart");
        }

        protected override bool OnBackButtonPressed()
        {
            // Back stops live processing, unsubscribes and closes the page itself, as the
            // settings tap does.
            base.OnBackButtonPressed();
            WeakReferenceMessenger.Default.Send("StopProcessLive");

            UnsubscribeToMessages();
            Navigation.PopModalAsync();
            return true;
        }

        async Task OnSwitchBafangMode()
        {
            if (Util.IsBafang)
            {
                await Task.Delay(500);
                //make refresh
                if (viewModel.Dashboard.AssistLevelRaw > 0)
                {
                    viewModel.ExecuteDecreaseAssistCommand();
                    viewModel.ExecuteIncreaseAssistCommand();
                }
                else
                {
                    viewModel.ExecuteIncreaseAssistCommand();
                    viewModel.ExecuteDecreaseAssistCommand();
                }
            }
        }


        void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<string>(this, async (r, m) =>
            {
                // Only these four messages are logged.
                if(m is "DeviceConnected" or "BleConnectionLost" or "SwitchModeSucessfully" or "SwitchModeError")
                    Log.Debug($"{TAG} Received {m} message {TAG_ID}");

                switch (m)
                {
                    case "DeviceConnected":
                        //Connected -> subscribe to status data
                        WeakReferenceMessenger.Default.Send("StartProcessLive");
                        break;
                    case "BleConnectionLost":
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ApplyError(0xEF);
                        });
                        break;
                    case "SwitchModeSucessfully":
                        {
                            await OnSwitchBafangMode();
                            break;
                        }
                    case "SwitchModeError":
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                Util.Toast("Switched mode error!", 2500, true);
                                return;
                            });
                            break;
                        }

                }
            });

            //Register for DashboardModel
            WeakReferenceMessenger.Default.Register<DashboardModel>(this, (r, msg) =>
            {
                // Dashboard frames may arrive off the UI thread, so all view and resource updates
                // are marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    //Report error if exists
                    ApplyError(msg.ErrorCode);
                    viewModel.Dashboard = new Dashboard2LabelsModel(msg);

                    MySettings.Default.LatestVoltageRead = msg.Voltage;                    
                    MySettings.Default.LatestRange = msg.Range;
                    bool newMode = msg.OffRoadMode == 1;
                    if (newMode != App.OffRoadMode)
                    {
                        App.OffRoadMode = newMode;
                        ApplyModeButtonColor();
                    }

                    // Within the interval after a tap the device may still report the old torch
                    // state, so the frame's value is ignored until the interval has passed.
                    if (LastButtonChange + ButtonUpdateInterval < DateTime.Now.Ticks)
                        ApplyDarkMode(Convert.ToBoolean(msg.Torch));

                    ApplyLockMode(Convert.ToBoolean(msg.Lock));
                });
            });

            //Register for ByteArrayEventMessage
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, m) =>
            {
                if(m.Event is "DisplayResetTrip" or "AppEventSwitchMode")
                    Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");

                switch (m.Event)
                {
                    case "DisplayResetTrip":
                        {
                            // A first payload byte of 0 means the operation succeeded; an empty
                            // payload would throw here.
                            bool status = m.ReadBytes[0] == 0;
                            Util.sendInfoLogMessage($"Display ride reset {Util.OperationString(status)}");
                            break;
                        }
                    case "AppEventSwitchMode":
                        {
                            OnAppEventSwitchMode(m);
                            break;
                        }
                    case "UnsubscribeInBackground":
                        {
                            UnsubscribeToMessages();
                            break;
                        }
                    default: break;
                }
            });

            //Register for EffModel
            WeakReferenceMessenger.Default.Register<AverageEfficiencyModel>(this, (r, message) =>
            {
                // Once efficiency data arrives the chart label is hidden and replaced by the new
                // averages.
                viewModel.IsChartLabelVisible = false;
                AverageEfficiencyViewModel avgEff = new AverageEfficiencyViewModel(message);
                viewModel.Eff = avgEff;
            });
        }

        private void OnAppEventSwitchMode(ByteArrayEventMessage message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                bool status = message.ReadBytes[0] == 0;
                Util.sendInfoLogMessage($"SwitchModeSimple response {Util.OperationString(status)}");

                if (!status)
                {
                    Util.Toast("Switched mode error!", 2500, true);
                }
            });
        }

        public void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
    }
}
