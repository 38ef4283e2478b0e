/*
 * Backs the main dashboard. It holds a Dashboard2LabelsModel for the shown values, an efficiency
 * chart taken from AverageEfficiencyViewModel, and commands for assist level, ride mode and range
 * stats. Assist changes and mode switches first ask FirmwareVersionUtils whether the firmware
 * supports app events; if it does, they send a single event request. Otherwise they fall back to
 * computing a level or building an AppStatusModel request. Range stats and mode switching return
 * early when IsBMS is true. DoProtocolDependentActions sends its protocol-specific read requests
 * only once per process.
 */
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils.Requests;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using static SydeLio.Utils.Util;
using SydeLio.Utils.Texts;
using Acr.UserDialogs;
using SydeLio.Views;
using System.Runtime.InteropServices;
using Xamarin.Essentials;
using SydeLio.Utils.Definitions;
using SydeLio.Languages;

namespace SydeLio.ViewModels
{
    public class Dashboard2ViewModel : SimpleBaseViewModel
    {
        private const string TAG = "Dashboard2ViewModel";
        /// <summary>
        /// A per-instance id, so the creation log line can tell instances apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        INavigation Navigation { get; set; }

        private Models.Dashboard2LabelsModel _dashboard;
        public Models.Dashboard2LabelsModel Dashboard
        {
            get => _dashboard;
            set => SetProperty(ref _dashboard, value);
        }


        /// <summary>
        /// Set in the constructor from BuildDef.IsBrandTextVisible. IsBrandImgVisible is its
        /// inverse, and neither raises change notification.
        /// </summary>
        public bool IsBrandTextVisible { get; set; } = true;
        public bool AreAssistButtonsVisible
        {
            get => !IsBMS;
        }

        private string _brandImgSoruce = "";
        public string BrandName => LocalizationResourceManager.Instance["BrandName"];
        public bool IsBrandImgVisible => !IsBrandTextVisible;
        public string BrandImgSource { get => _brandImgSoruce; set => SetProperty(ref _brandImgSoruce, value); }

        public bool _isErrorVisible = true;

        public bool IsErrorVisible
        {
            get => _isErrorVisible;
            set => SetProperty(ref _isErrorVisible, value);
        }

        public Command SwitchModeCommand { get; set; }
        public Command DecreaseAssistCommand { get; set; }
        public Command IncreaseAssistCommand { get; set; }
        public Command ShowRangeStatsCommand { get; set; }
        public bool _isChartLabelVisible = true;
        public bool IsChartLabelVisible
        {
            get => _isChartLabelVisible;
            set => SetProperty(ref _isChartLabelVisible, value);
        }
        public Microcharts.Chart EfficiencyChart { get; set; }
        public AverageEfficiencyViewModel _eff;
        public AverageEfficiencyViewModel Eff
        {
            get => _eff;
            set => SetProperty(ref _eff, value);
        }

        public Dashboard2ViewModel(INavigation navigation)
        {
            Log.Debug($"{TAG} creating {TAG_ID}");
            Navigation = navigation;
            Dashboard = new Dashboard2LabelsModel(new DashboardModel());
            Eff = new AverageEfficiencyViewModel();
            // EfficiencyChart is a plain property copied once from Eff.Chart; assigning a new Eff
            // later does not update it.
            EfficiencyChart = Eff.Chart;

            SwitchModeCommand = new Command(async () => await ExecuteSwitchModeCommand());
            DecreaseAssistCommand = new Command(() => ExecuteDecreaseAssistCommand());
            IncreaseAssistCommand = new Command(() => ExecuteIncreaseAssistCommand());
            ShowRangeStatsCommand = new Command(() => ExecuteShowRangeStatsCommand());

            IsBrandTextVisible = BuildDef.IsBrandTextVisible;
            BrandImgSource = BuildDef.BrandImgBlackSource;
        }

        private void ExecuteShowRangeStatsCommand()
        {
            // Range stats are not opened when IsBMS is true.
            if (IsBMS)
            {
                return;
            }
            // PushModalAsync is not awaited, so the command returns before the page is shown.
            Navigation.PushModalAsync(new NavigationPage(new RangeStatsPage()));
        }

        public void ExecuteIncreaseAssistCommand()
        {
            // With the AppEventsLevelsChange feature, a single event byte is sent and the local
            // AssistLevelRaw is not consulted.
            if (FirmwareVersionUtils.IsFeatureCompatible("AppEventsLevelsChange"))
            {
                MessageService.SendOnce(Request.AppEventLevelChange, new byte[] { 0xFF });
                return;
            }
            // Otherwise the next level is worked out from the raw level, passed as text, with a
            // step of +1. A null from GetAssistLevel means nothing is sent.
            var level = StaticUtils.GetAssistLevel($"{Dashboard.AssistLevelRaw}", 1);
            if (level == null)
            {
                return;
            }
            MessageService.SendAsssitLevel(level, "ChangeAssist");
        }

        /// <summary>
        /// Is using RawAssistLevel retrieved from display
        /// </summary>
        public void ExecuteDecreaseAssistCommand()
        {
            if (FirmwareVersionUtils.IsFeatureCompatible("AppEventsLevelsChange"))
            {
                MessageService.SendOnce(Request.AppEventLevelChange, new byte[] { 0xFE });
                return;
            }
            // Same as the increase path, but with a step of -1 and event byte 0xFE instead of
            // 0xFF.
            var level = StaticUtils.GetAssistLevel($"{Dashboard.AssistLevelRaw}", -1);
            if (level == null)
            {
                return;
            }
            MessageService.SendAsssitLevel(level, "ChangeAssist");
        }


        private async Task ExecuteSwitchModeCommand()
        {
            if (IsBMS)
            {
                return;
            }
            // The settings-profile switch is used only when IsBafang is true, BafangSwitchMode is
            // 1 and the build is not RalteVan. Every other case sends a simple mode switch.
            if (Util.IsBafang && MySettings.Default.BafangSwitchMode == 1 && !BuildDef.IsRalteVan)
            {
                await SwitchModeAsync();
            }
            else
            {
                SwitchModeSimple();
            }
        }

        public void SwitchModeSimple()
        {
            // The byte is 0x00 when App.OffRoadMode is true and 0x01 otherwise.
            byte roadMode = App.OffRoadMode ? (byte)0x00 : (byte)0x01;

            if (FirmwareVersionUtils.IsFeatureCompatible("AppEventsFirmware"))
            {
                MessageService.SendOnce(Request.AppEventSwitchMode, new byte[] { roadMode, 0x00 });
                return;
            }

            // Firmware without AppEventsFirmware receives the same road-mode byte wrapped in an
            // AppStatusModel request.
            var appStatusModel = new AppStatusModel
            {
                RoadMode = roadMode,
                MessageType = "AppEventSwitchMode"
            };
            MessageService.SendOnce(appStatusModel.RequestModel);
        }

        public async Task SwitchModeAsync()
        {
            // A result of 0 from LoadBafangSettingsModes lets the switch write the opposite of
            // App.OffRoadMode. Any other value shows an alert listing the missing profiles
            // instead.
            if (LoadBafangSettingsModes(Text.ROAD, Text.OFFROAD) == 0)
            {
                sendInfoLogMessage($"Switch mode from dashboard {Dashboard.RoadBtnText} - {!App.OffRoadMode}");
                BafangWriteModeSettings(!App.OffRoadMode);
                return;
            }

            var w = $"Please write succensfully all bafang profiles Road/OffRoad to be able to switch\nProfiles Missing:\n";
            // The missing names are read from MySettings.Default.BafangSettingsNotAvailable and
            // placed one per line.
            foreach (var m in MySettings.Default.BafangSettingsNotAvailable)
            {
                w += $"{m}\n";
            }
            await UserDialogs.Instance.AlertAsync(w, $"Missing bafang profiles", Text.OK);
        }



        public void DoProtocolDependentActions()
        {
            // The flag is set before any request is sent, so a call that stops partway is not
            // repeated by a later call.
            if (!IsOneProtocolActionDone)
            {
                IsOneProtocolActionDone = true;
                switch (MySettings.Default.MotorProtocol)
                {
                    case 1:
                    case 4:
                        // For protocols 1 and 4, the version read and initialization are skipped
                        // in RalteVan builds.
                        if (BuildDef.IsRalteVan)
                        {
                            break;
                        }
                        SendMessageOnce(Request.BafangRequestsRead["Version"]);
                        InitializeBafang(false);
                        break;
                    case 9:
                    case 10:
                        // Protocols 9 and 10 request five values in one call, and protocol 11
                        // requests only the version. Any other protocol sends nothing but still
                        // sets the flag.
                        SendMessageOnce(
                            Request.ForwardAsiVersionRead,
                            Request.ForwardAsiMaxCurrentRead,
                            Request.ForwardAsiMaxVoltageRead,
                            Request.ForwardAsiRatedSystemVoltageRead,
                            Request.ForwardAsiRatedRpmRead
                            );
                        break;
                    case 11:
                        SendMessageOnce(Request.ForwardAsiVersionRead);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every Dashboard2ViewModel instance and stays true for the
        /// rest of the process.
        /// </summary>
        static bool IsOneProtocolActionDone = false;
    }
}
