using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Languages;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Texts;
using SydeLio.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplaySettingsMWPage : ContentPage
    {
        private static string TAG = "DisplaySettingsPage";

        DisplaySettingsViewModel _viewModel;
        private Guid TAG_ID = Guid.NewGuid();

        public DisplaySettingsMWPage()
        {
            InitializeComponent();
            // Seeds the page from the cached display bytes and falls back to the defaults when the
            // extractor yields no settings.
            _viewModel = new DisplaySettingsViewModel(
                new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS)).DisplaySettings ?? Defs.DisplaySettingsDefault, Navigation);
            BindingContext = _viewModel;
            Util.sendInfoLogMessage($"{TAG} created {TAG_ID}");
        }

        void SubscribeToMessages()
        {
            Log.Debug($"{TAG} SubscribeToMessages {TAG_ID}");
            WeakReferenceMessenger.Default.Register<string>(this, (r, e) =>
            {
                // A battery change is written straight back to the display after the view model
                // updates.
                if (e == "BatteryUsedChanged")
                {
                    Log.Debug($"{TAG} Received {e} message {TAG_ID}");
                    _viewModel.UpdateBatteryUsed();
                    _viewModel.sendWriteSettings();
                }
            });
            // The first switch only logs the payload and the second one acts on it, so a new event
            // needs a case in both to be logged.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                switch (message.Event)
                {
                    case "DisplaySettingsWrite":
                    case "DisplaySettingsNewWrite":
                    case "DisplaySettingsRead":
                    case "DisplaySettingsNewRead":
                    case "RalteVanRead":
                        Log.Debug($"{TAG} Received {message.Event} message with payload {message.ReadBytes.BytesToHexString()} {TAG_ID}");
                        break;
                }
                switch (message.Event)
                {
                    case "DisplaySettingsWrite":
                    case "DisplaySettingsNewWrite":
                        ProcessSettingsWriteResponse("DisplaySettingsNewWrite", message);
                        break;
                    case "DisplaySettingsRead":
                    case "DisplaySettingsNewRead":
                        ProcessSettingsRead(message); break;
                    case "RalteVanRead":
                        // A third byte of 0x00 marks the bike as EPAC, so the payload must hold at
                        // least three bytes.
                        var isEpac = message.ReadBytes[2] == 0x00;
                        Util.sendInfoLogMessage($"IsEpac: {isEpac} - {message.ReadBytes.BytesToHexString()}");
                        MySettings.Default.IsEpac = isEpac;
                        break;
                    case "UnsubscribeInBackground":
                        UnsubscribeToMessages();
                        break;
                }
            });
        }

        void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }

        void ProcessSettingsWriteResponse(string evName, ByteArrayEventMessage message)
        {
            // A first response byte of 0x00 means success, and the result toast is shown before
            // the failure return.
            var success = message.ReadBytes[0] == 0x00;
            Util.ToastResult(AppResources.ToastDisplaySettingsWrite, success);
            Util.sendInfoLogMessage($"{evName} response: {message.ReadBytes.HexStr()}, {TAG_ID}");
            if (!success) return;
            // What gets cached is built from the last request sent, not from the response, so
            // without a recorded request nothing is stored.
            if (DisplaySettingsViewModel.LastWriteRequest == null)
            {
                Util.ToastAlert(AppResources.ToastErrorSavingDisplaySettings);
                return;
            }

            MySettings.Default.DisplaySettings = new DisplaySettingsModel(new DisplaySettingsExtractor(DisplaySettingsViewModel.LastWriteRequest.CommandCRC).DisplaySettings);
            // The cache keeps the written command bytes, which the constructor parses again on the
            // next load.
            DBCache.SaveSettings(DBKey.DISPLAY_SETTINGS, DisplaySettingsViewModel.LastWriteRequest.CommandCRC);
            StoreSettings();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.UnlockedVisibilityMW = BuildDef.IsRalteVan && MySettings.Default.RalteVanUnlocked;
            // Handlers are registered on appearing and removed on disappearing, so replies are
            // handled only while the page is shown.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }


        void ProcessSettingsRead(ByteArrayEventMessage message)
        {
            var displaySettingsExtractor = new DisplaySettingsExtractor(message.ReadBytes);
            Util.ToastResult(AppResources.ToastDisplaySettingsRead, displaySettingsExtractor.IsValid);
            // An invalid read leaves the current view model, settings and cache unchanged.
            if (!displaySettingsExtractor.IsValid) return;
            // Replaces the view model and binding context so every picker shows the values just
            // read.
            BindingContext = _viewModel = new DisplaySettingsViewModel(displaySettingsExtractor, Navigation);
            MySettings.Default.DisplaySettings = new DisplaySettingsModel(displaySettingsExtractor.DisplaySettings);
            DBCache.SaveSettings(DBKey.DISPLAY_SETTINGS, message.ReadBytes);
            StoreSettings();
        }

        internal void StoreSettings()
        {
            Util.sendInfoLogMessage("Store SydeLio settings");
            // The change message is sent only when the protocol actually differs.
            if (MySettings.Default.MotorProtocol != _viewModel.SelectedProtocolType.Value)
            {
                MySettings.Default.MotorProtocol = _viewModel.SelectedProtocolType.Value;
                Util.sendInfoLogMessage($"Motor protocol changed to: 0x{MySettings.Default.MotorProtocol:X2}");
                WeakReferenceMessenger.Default.Send("ProtocolTypeChanged");
            }
            if (MySettings.Default.BafangSwitchMode != _viewModel.SelectedBafangModeSwitch.Value)
            {
                MySettings.Default.BafangSwitchMode = _viewModel.SelectedBafangModeSwitch.Value;
                WeakReferenceMessenger.Default.Send("BafangSwitchModeUpdate");
                // On Bafang, mode 0x00 rewrites the mode settings, and any other mode sends one
                // switch-mode request with RoadMode 0.
                if (Util.IsBafang)
                    if (MySettings.Default.BafangSwitchMode == 0x00)
                        Util.BafangWriteModeSettings(false);
                    else
                        MessageService.SendOnce(new AppStatusModel
                        {
                            RoadMode = 0,
                            MessageType = "AppEventSwitchMode"
                        }.RequestModel);
            }
            MySettings.Default.AssistLevels = _viewModel.SelectedAssistLevels.Value;
            // save current settings to app properties
            App.Current.Properties[nameof(MySettings.Default.MotorProtocol)] = MySettings.Default.MotorProtocol;
            App.Current.Properties[nameof(MySettings.Default.BafangSwitchMode)] = MySettings.Default.BafangSwitchMode;
            // Preferred units go into app properties but not into MySettings.
            App.Current.Properties[nameof(MySettings.Default.PreferredUnits)] = _viewModel.SelectedPreferredUnits.Value;
            App.Current.Properties[nameof(MySettings.Default.AssistLevels)] = MySettings.Default.AssistLevels;
            // The save is not awaited.
            App.Current.SavePropertiesAsync();
        }
    }

}
