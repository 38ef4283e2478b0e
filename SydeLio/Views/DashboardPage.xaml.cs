using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.FileHandlers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.ViewModels;
using FFImageLoading;
using FFImageLoading.Transformations;
using Microcharts;
using OxyPlot;
using OxyPlot.Series;
using Plugin.SimpleAudioPlayer;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class DashboardPage : ContentPage
    {
        private DashboardViewModel viewModel;
        private Dictionary<byte, string> ErrorCodes { get; set; }
        private static String TAG = "DashboardPage";
        Guid TAG_ID = Guid.NewGuid();
        private long LastButtonChange = DateTime.Now.Ticks;
        private long ButtonUpdateInterval = 50000000;
        private TimeSpan keepErrorInterval = new TimeSpan(0, 0, 10);
        private byte lastErrorCode = 239;

        private bool isLocked = false;

        private ISimpleAudioPlayer player;
        private volatile bool canPlay = true;
        private volatile bool alarmTriggered = false;
        private volatile bool isChargingMode = false;

        public DashboardPage()
        {
            InitializeComponent();
            SizeChanged += DashboardSizeChanged;
            SetupFont();
            // The last change time is moved back by one full interval so the first dashboard
            // packet can apply the torch and lock state right away, without waiting 5 seconds.
            LastButtonChange = DateTime.Now.Ticks - ButtonUpdateInterval;
            UpdateUnits();
            viewModel = new DashboardViewModel(new DashboardModel());
            BindingContext = viewModel;
            ButtonsClicks();
            ApplyDarkMode(MySettings.Default.DarkMode);
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
            player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            Log.Debug($"Created {TAG_ID}");
        }

        void DashboardSizeChanged(object sender, EventArgs e)
        {
            Page page = (Page)sender;
            SetupFont();
        }

        protected void SetupFont()
        {
            // Assuming the average Label has a FontSize of 14
            double baseFontScale = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            double plt = 1;

            if (Device.RuntimePlatform == Device.iOS)
            {
                plt = 1.2;
            }

            // This factor normalizes the platform's default label size to 14. For example, a
            // default of 17 gives 14 / 17 ≈ 0.82.
            double baseGlobalFontScale = 14 / baseFontScale;

            // Getting display height in dp
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var dpMainPagePortrait = mainDisplayInfo.Height / mainDisplayInfo.Density;

            // Since device.Height is sometimes 0, we try to use it, otherwise we use dpMainPagePortrait
            // Finally, we generate a fontSize according to a defined factor that should work well for 5'4" height screens also.
            double fontSizePrimaryValue = (this.Height > 0 ? this.Height : dpMainPagePortrait) / 7.6 * baseGlobalFontScale * plt;

            Resources["fontSizePrimaryValue"] = fontSizePrimaryValue;
            Resources["fontSizeSecondaryValue"] = fontSizePrimaryValue / 1.8;
            Resources["fontSizeName"] = fontSizePrimaryValue / 10.5;
            Resources["fontSizeUnit"] = (fontSizePrimaryValue / 11.5);
            Resources["fontSizeBrand"] = (fontSizePrimaryValue / 4.0);
            // The negative margins are scaled by the font size so the large digits keep the same
            // tight spacing at any screen size.
            Resources["marginPrimaryValue"] = new Thickness(-40, -(fontSizePrimaryValue / 4.5), -40, -(fontSizePrimaryValue / 4.0));
            Resources["marginSecondaryValue"] = new Thickness(-35, -(fontSizePrimaryValue / 10.0), -35, -(fontSizePrimaryValue / 8.5));
        }
        private async Task TriggerAlarm()
        {
            // Not awaited, so the sound loops while the alert is open. Dismissing the alert sets
            // canPlay to false, which ends the loop after the current 12.5 second play.
            PlayAlarmRepeat();

            await DisplayAlert(LocalizationResourceManager.Instance["AlarmTitle"], LocalizationResourceManager.Instance["AlarmText"], LocalizationResourceManager.Instance["PopupOkAction"]);

            canPlay = false;
        }

        public async Task PlayAlarmRepeat()
        {
            player.Load(FileHandler.GetStreamFromSharedAssembly("Audio.analog_alarm.mp3"));
            player.Volume = 1;
            player.Loop = false;
            // The alarm plays at most 5 times, at 12.5 seconds each, about 62.5 seconds in total,
            // even if the alert is never dismissed.
            int maxPlays = 5;
            while (canPlay && maxPlays > 0)
            {
                maxPlays--;
                player?.Play();
                await Task.Delay(12500);
                player?.Stop();
            }
        }

        private void ButtonsClicks()
        {
            plusAssistBtn.Clicked += (s, e) =>
            {
                IncreaseAssistLevel();
            };
            minusAssistBtn.Clicked += (s, e) =>
            {
                DecreaseAssistLevel();
            };
            roadBtn.Clicked += async (s, e) =>
            {
                if (MySettings.Default.MotorProtocol == ProtocolType.Bafang &&
                    MySettings.Default.BafangSwitchMode == (byte)BafangSwitchModeEnum.Profiles && !BuildDef.IsRalteVan)
                {
                    await SwitchModeAsync();
                }
                else
                {
                    SwitchModeSimple();
                }
            };
        }
        /// <summary>
        /// Returns the level one step up or down, or the same level when the operation is 0,
        /// clamped to the ends of the list. Returns null when the shown value is not an integer,
        /// for example before the first packet arrives.
        /// </summary>
        internal int? GetAssistLevel(int operation)
        {
            int actualLevel = 0;
            try
            {
                actualLevel = int.Parse(this.viewModel.AssistLevelValue);
            }
            catch (Exception)
            {
                return null;
            }
            // The allowed levels come from the protocol's map, or from the default jump map when
            // the protocol has none. The array is picked by the configured number of assist
            // levels.
            var levels = MySettings.ProtocolLevelsMap.GetValueOrDefault(MySettings.Default.MotorProtocol, MySettings.LevelsJumpingMap)[MySettings.Default.AssistLevels];
            // If the current level is not in the list, IndexOf gives -1. With an operation of +1
            // that moves to the first entry, and with 0 or -1 it is clamped to the first entry.
            var indexOfProtocol = Array.IndexOf(levels, actualLevel);
            indexOfProtocol += operation;
            if (indexOfProtocol < 0)
            {
                indexOfProtocol = 0;
            }
            if (indexOfProtocol > levels.Length - 1)
            {
                indexOfProtocol = levels.Length - 1;
            }
            return levels[indexOfProtocol];
        }

        public void IncreaseAssistLevel()
        {
            MessageService.SendAsssitLevel(GetAssistLevel(1), "IncreaseAssist");
        }
        public void DecreaseAssistLevel()
        {
            MessageService.SendAsssitLevel(GetAssistLevel(-1), "DecreaseAssist");
        }

        public void SwitchModeSimple()
        {

            // This sends the opposite of the current mode. The button text is only changed when
            // the controller replies with success, in OnAppEventSwitchMode.
            AppStatusModel appStatusModel = new AppStatusModel { RoadMode = (byte)(App.OffRoadMode ? 0 : 1), MessageType = Events.AppEventSwitchMode };
            MessageService.SendOnce(appStatusModel.RequestModel);
        }

        public async Task SwitchModeAsync()
        {

            // A result of 0 means both the Road and OffRoad profiles were loaded. Any other value
            // lists the profiles that are missing instead of writing.
            if (Util.LoadBafangSettingsModes(new string[] { Text.ROAD, Text.OFFROAD }) == 0)
            {
                Util.sendInfoLogMessage($"Switch mode from dashboard {roadBtn.Text} - {!App.OffRoadMode}");
                Util.BafangWriteModeSettings(!App.OffRoadMode);
            }
            else
            {
                var notAvailable = "Please write succensfully all bafang profiles Road/OffRoad to be able to switch\nProfiles Missing:\n";
                foreach (var setting in MySettings.Default.BafangSettingsNotAvailable)
                {
                    notAvailable += setting + "\n";
                }
                await this.DisplayAlert("Missing bafang profiles", notAvailable, "OK");
            }
        }

        private void OnTapGestureTorchChange(object sender, EventArgs args)
        {
            var currVal = !MySettings.Default.DarkMode;
            LastButtonChange = DateTime.Now.Ticks;
            ApplyDarkMode(currVal);
            AppStatusModel appStatusModel = new AppStatusModel();
            appStatusModel.Torch = Convert.ToByte(currVal);
            Util.SendAppComandOnce(Request.AppComandLightId24, Convert.ToByte(currVal));
        }

        private async void OnTapChangeBatteryChange(object sender, EventArgs args)
        {
            string[] operations = { LocalizationResourceManager.Instance["Battery1Action"],
                LocalizationResourceManager.Instance["Battery2Action"],
                LocalizationResourceManager.Instance["Battery3Action"]};

            string batteryChoice = await Acr.UserDialogs.UserDialogs.Instance.ActionSheetAsync(LocalizationResourceManager.Instance["PopupSelectBatteryTitle"], LocalizationResourceManager.Instance["PopupCancelAction"], null, null, operations);
            // A cancelled sheet returns the cancel label, which has to lack "Battery" to be
            // ignored. Every battery label has to contain "Battery" in every language, or the
            // choice is dropped.
            if (batteryChoice.Contains("Battery"))
            {
                // The first character of the chosen label is read as an ASCII digit and turned
                // into a zero-based index, so "1..." gives 49 - 48 - 1 = 0 and "3..." gives 2.
                // This only holds while each battery label starts with a single digit from 1 to 9.
                var batteryNumber = (int)batteryChoice[0] - 48 - 1;
                MySettings.Default.BatteryUsed = (byte)batteryNumber;
                WeakReferenceMessenger.Default.Send<string>("BatteryUsedChanged");
            }
        }

        private void OnTapGestureLockChange(object sender, EventArgs args)
        {
            LastButtonChange = DateTime.Now.Ticks;
            isLocked = !isLocked;
            ApplyLockMode(isLocked);
            Util.SendAppComandOnce(Request.AppComandLockId25, Convert.ToByte(isLocked));
        }
        private void OnTapGestureError(object sender, EventArgs args)
        {
            DisplayAlert("Error report", GetErrorMessage(), "Ok");
        }

        internal void InitErrorCodes()
        {
            // The table is loaded once, for the protocol active at that time. It is not reloaded
            // if the protocol changes while the page exists.
            if (ErrorCodes == null)
                ErrorCodes = Defs.GetErrorCodes(MySettings.Default.MotorProtocol);
        }
        internal string GetErrorMessage()
        {
            InitErrorCodes();
            // When disconnected, the shown error is forced to 239, the initial code, so the report
            // does not show a stale controller error.
            if (!Util.IsConnected) { ApplyError(239, true); }
            var message = ErrorCodes.GetValueOrDefault(lastErrorCode, "Unknown");
            return $"ErrorCode: 0x{lastErrorCode:X2}\n" +
                $"Protocol:"+ Defs.GetProtocolName(MySettings.Default.MotorProtocol) + "\n\n" +
                $"Message: {message}";
        }

        private void SaveSettings()
        {
            Application.Current.Properties["DarkMode"] = MySettings.Default.DarkMode;
            Application.Current.SavePropertiesAsync();
        }

        private void ApplyLockMode(bool status)
        {
            isLocked = status;
            lockIcon.Source = isLocked ? "lock_on_icon.png" : "lock_off_icon.png";
        }
        private void ApplyDarkMode(bool isDarkMode)
        {
            // Settings are saved only on a real change, because this also runs for every dashboard
            // packet after the 5 second window.
            if (MySettings.Default.DarkMode != isDarkMode)
            {
                MySettings.Default.DarkMode = isDarkMode;
                SaveSettings();
            }

            if (isDarkMode)
            {
                BackgroundColor = Color.Black;
                viewModel.BrandImgSource = viewModel.BrandImgWhiteSource;
                DependencyService.Get<IStatusBarStyleManager>().SetDarkTheme();
                Resources["textColor"] = Color.Gray;
                Resources["backgroundButtonColor"] = Color.Gray;

            }
            else
            {
                BackgroundColor = Color.White;
                viewModel.BrandImgSource = BuildDef.BrandImgBlackSource;
                DependencyService.Get<IStatusBarStyleManager>().SetLightTheme();
                Resources["textColor"] = Color.Black;
                Resources["backgroundButtonColor"] = "#D8D8D8";
            }
        }

        private void ApplyError(byte error, bool force = false)
        {
            lastErrorCode = error;
            InitErrorCodes();


            // The icon is hidden only when the table maps the code to "Normal". Codes that are not
            // in the table count as errors.
            if (ErrorCodes.GetValueOrDefault(lastErrorCode, "Unknown") == "Normal")
            {
                errorIcon.IsVisible = false;

            }
            else
            {
                errorIcon.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            WeakReferenceMessenger.Default.Send<string>("StartProcessLive");
            UpdateUnits();
        }
        private void UpdateUnits()
        {
            speedUnit.Text = UnitsModel.Speed;
            distanceUnit.Text = UnitsModel.Distance;
            efficiencyUnit.Text = UnitsModel.Efficiency;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The status bar is set back to dark on leaving, whichever theme the dashboard used.
            DependencyService.Get<IStatusBarStyleManager>().SetDarkTheme();
            WeakReferenceMessenger.Default.Send<string>("StopProcessLive");
            DoProtocolDependentActions();
            UnsubscribeToMessages();
        }

        protected void DoProtocolDependentActions()
        {
            switch (MySettings.Default.MotorProtocol)
            {
                case ProtocolType.Bafang:
                case ProtocolType.Bafang33:
                    Util.SendMessageOnce(Request.BafangRequestsRead["Version"]);
                    Util.InitializeBafang(false);
                    break;
                case ProtocolType.ForwardAsiSWX02:
                case ProtocolType.ForwardAsiSWX03:
                    Util.SendMessageOnce(Request.ForwardAsiVersionRead,
                        Request.ForwardAsiMaxCurrentRead,
                        Request.ForwardAsiMaxVoltageRead,
                        Request.ForwardAsiRatedSystemVoltageRead,
                        Request.ForwardAsiRatedRpmRead
                    );
                    break;
                case ProtocolType.Tsdz2WsLcd5:
                    Util.SendMessageOnce(Request.ForwardAsiVersionRead);
                    break;
                default:
                    break;
            }
        }
        private void OnTapGestureSettings(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }
        private void OnTapGestureTripRestart(object sender, EventArgs args)
        {
            MessageService.SendOnce(Request.DisplayResetTripId14V01);
            WeakReferenceMessenger.Default.Send<string>("TripAppRestart");
        }

        /// <summary>
        /// Returning true consumes the back press, so the hardware back button does not leave the
        /// dashboard.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            return true;
        }
        internal void ChangeModeText()
        {
            if (roadBtn.Text == Text.OFFROAD)
            {
                roadBtn.Text = Text.ROAD;
            }
            else
            {
                roadBtn.Text = Text.OFFROAD;
            }
        }

        private async Task OnSwitchBafangMode()
        {
            // prevent unstable data for first ride values.
            if (Util.IsBafang)
            {
                // The 500 ms wait lets the switched profile settle before the level is resent.
                await Task.Delay(500);
                // The current level is read first, then 0 is sent, then the level is sent back.
                // This makes the controller re-apply the level after a profile switch. A null
                // level is passed on as it is.
                var level = GetAssistLevel(0);
                MessageService.SendAsssitLevel(0, "ChangeAssist");
                MessageService.SendAsssitLevel(level, "ChangeAssist");
            }

        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<string>(this, async (r, m) =>
            {
                if (m == Request.SwitchModeSucessfully || m == Request.SwitchModeError)
                {
                    Log.Debug($"{TAG} Received {m} message {TAG_ID}");
                }
                switch (m)
                {
                    case Request.SwitchModeSucessfully:
                        await OnSwitchBafangMode();
                        break;
                    case Request.SwitchModeError:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.HideLoading();
                            Util.Toast("Switched mode error!", 2500, true);
                        });
                        break;
                    case Request.UnsubscribeInBackground:
                        UnsubscribeToMessages();
                        break;
                }
            });

            WeakReferenceMessenger.Default.Register<DashboardModel>(this, (object r, DashboardModel msg) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        ApplyError(msg.ErrorCode);
                        viewModel.Dashboard = msg;

                        MySettings.Default.LatestVoltageRead = msg.Voltage;

                        // ideally this wouldnt be needed to be changed here but displayV1 lcd always reset back to road - so it messes up on the recycled view in the controllers but doesnt happen any other way
                        App.OffRoadMode = (msg.OffRoadMode == 1);

                        // handling way to not actually send commands to set the display buttons since this is called too often.
                        if (LastButtonChange + ButtonUpdateInterval < DateTime.Now.Ticks)
                        {
                            ApplyDarkMode(Convert.ToBoolean(msg.Torch));
                            ApplyLockMode(Convert.ToBoolean(msg.Lock));
                        }

                        // Charging is detected in two stages. A reading below the charging
                        // threshold while locked arms charging mode, and a later reading at or
                        // above the alarm voltage fires the alarm once. alarmTriggered is never
                        // cleared here, so the alarm fires at most once for each page instance.
                        if (MySettings.Default.MonitorCharging && isLocked && !isChargingMode && !alarmTriggered && MySettings.Default.LatestVoltageRead < MySettings.Default.ChargingVoltageThreshold)
                        {
                            isChargingMode = true;
                        }

                        if (MySettings.Default.MonitorCharging && isLocked && isChargingMode && !alarmTriggered && MySettings.Default.LatestVoltageRead >= MySettings.Default.ChargingVoltageAlarm)
                        {
                            alarmTriggered = true;
                            // Not awaited, so the packet handler returns while the alert stays
                            // open on screen.
                            TriggerAlarm();
                        }
                    });
            });
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, m) =>
            {
                if (m.Event == Request.DisplayResetTrip || m.Event == Events.AppEventSwitchMode)
                {
                    Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");

                }
                switch (m.Event)
                {
                    case Request.DisplayResetTrip:
                        // A first byte of 0 means success. An empty payload would throw here.
                        var val = m.ReadBytes[0] == 0;
                        Util.sendInfoLogMessage("Display ride reset " + Util.OperationString(val));
                        break;
                    case Events.AppEventSwitchMode:
                        OnAppEventSwitchMode(m);
                        break;
                }
            });
        }

        private void OnAppEventSwitchMode(ByteArrayEventMessage message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var success = message.ReadBytes[0] == 0;
                Util.sendInfoLogMessage("SwitchModeSimple response " + Util.OperationString(success));
                if (success) { ChangeModeText(); } else { Util.Toast("Switched mode error!", 2500, true); };
            });
        }

        public void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");

        }
    }
}
