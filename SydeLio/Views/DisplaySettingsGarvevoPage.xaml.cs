using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Controls;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Extensions;
using SydeLio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplaySettingsGarvevoPage : ContentPage
    {
        private DisplaySettingsViewModel _viewModel;

        private static string TAG = "DisplaySettingsGarvevoPage";

        Guid TAG_ID = Guid.NewGuid();
        

        public DisplaySettingsGarvevoPage()
        {
            InitializeComponent();
            
            // Offset 2 matches the read and write parsing below. With nothing usable cached, the
            // defaults fill the form.
            DisplaySettingsFrameModel dispSettings = new DisplaySettingsExtractor(DBCache.Get(Utils.Texts.DBKey.DISPLAY_SETTINGS), 2).DisplaySettings ?? Utils.Definitions.Defs.DisplaySettingsDefault;

            _viewModel = new DisplaySettingsViewModel(dispSettings, Navigation);
            BindingContext = _viewModel;
            Util.sendInfoLogMessage(string.Format("{0} created {1}", TAG, TAG_ID));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The page reacts to display messages only while visible. OnDisappearing removes the
            // subscription.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                if (message.Event == "DisplaySettingsNewWrite" || message.Event == "DisplaySettingsNewRead")
                    Log.Debug(string.Format("{0} Received {1} message with payload {2} {3}", TAG, message.Event, Util.BytesToHexString(message.ReadBytes), TAG_ID));

                switch (message.Event)
                {
                    case "DisplaySettingsNewWrite":
                        {
                            ProcessSettingsWriteResponse("DisplaySettingsNewWrite", message);
                            break;
                        }

                    case "DisplaySettingsNewRead":
                        {
                            ProcessSettingsRead(message);
                            break;
                        }

                    // Drops the subscription when the app goes to background, even though the page
                    // has not disappeared.
                    case "UnsubscribeInBackground":
                        {
                            UnsubscribeToMessages();
                            break;
                        }
                }
            });

        }

        private void UnsubscribeToMessages()
        {

            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug(string.Format("{0} Unsubscribed from messages {1}", TAG, TAG_ID));
        }

        private void ProcessSettingsWriteResponse(string evName, ByteArrayEventMessage message)
        {
            // Treats the first payload byte as the status: zero means the display accepted the
            // write. The payload must hold at least one byte.
            var writeCompleted = message.ReadBytes[0] == 0;
            Util.ToastResult(Languages.AppResources.ToastDisplaySettingsWrite, writeCompleted);
            Util.sendInfoLogMessage(string.Format("{0} response: {1}, {2}", evName, message.ReadBytes.HexStr(), TAG_ID));

            if (!writeCompleted) return;

            // The write response carries no settings, so the cache and stored settings are rebuilt
            // from the last request sent. Without a recorded request, nothing is saved.
            if (DisplaySettingsViewModel.LastWriteRequest == null)
            {
                Util.ToastAlert(Languages.AppResources.ToastErrorSavingDisplaySettings);
                return;
            }

            var settExtractor = new DisplaySettingsExtractor(DisplaySettingsViewModel.LastWriteRequest.CommandCRC, 2);
            MySettings.Default.DisplaySettings = new DisplaySettingsModel(settExtractor.DisplaySettings);
            DBCache.SaveSettings(Utils.Texts.DBKey.DISPLAY_SETTINGS, DisplaySettingsViewModel.LastWriteRequest.CommandCRC);

            StoreSettings();

        }

        /// <summary>
        /// An invalid payload leaves the view model, cache and stored settings untouched.
        /// </summary>
        private void ProcessSettingsRead(ByteArrayEventMessage message)
        {
            var settExtractor = new DisplaySettingsExtractor(message.ReadBytes, 2);
            Util.ToastResult(Languages.AppResources.ToastDisplaySettingsRead, settExtractor.IsValid);

            if (!settExtractor.IsValid) return;

            // Replaces the view model so the pickers show what the display returned. This must
            // come before StoreSettings, which reads the selections from _viewModel.
            BindingContext = _viewModel = new DisplaySettingsViewModel(settExtractor, Navigation);
            MySettings.Default.DisplaySettings = new DisplaySettingsModel(settExtractor.DisplaySettings);
            DBCache.SaveSettings(Utils.Texts.DBKey.DISPLAY_SETTINGS, message.ReadBytes);

            StoreSettings();
        }

        /// <summary>
        /// Copies the current picker selections into MySettings and app properties, notifying
        /// listeners only for values that actually changed.
        /// </summary>
        internal void StoreSettings()
        {
            Util.sendInfoLogMessage("Store SydeLio settings");

            // Comparing first keeps ProtocolTypeChanged from firing on every save.
            if (MySettings.Default.MotorProtocol != _viewModel.SelectedProtocolType.Value)
            {
                MySettings.Default.MotorProtocol = _viewModel.SelectedProtocolType.Value;

                Util.sendInfoLogMessage(string.Format("Motor protocol changed to: 0x{0:X2}", MySettings.Default.MotorProtocol));

                WeakReferenceMessenger.Default.Send("ProtocolTypeChanged");

            }

            if (MySettings.Default.BafangSwitchMode != _viewModel.SelectedBafangModeSwitch.Value)
            {
                MySettings.Default.BafangSwitchMode = _viewModel.SelectedBafangModeSwitch.Value;

                WeakReferenceMessenger.Default.Send("BafangSwitchModeUpdate");

                // On a Bafang motor, mode 0 rewrites the mode settings. Any other mode sends one
                // AppEventSwitchMode request with RoadMode 0.
                if (Util.IsBafang)
                {
                    if (MySettings.Default.BafangSwitchMode == 0)
                        Util.BafangWriteModeSettings(false);
                    else
                    {
                        var model = new AppStatusModel() { RoadMode = 0 };
                        model.MessageType = "AppEventSwitchMode";
                        Services.MessageService.SendOnce(new[] { model.RequestModel });

                    }
                }

            }

            // Assist levels are always overwritten and send no change message.
            MySettings.Default.AssistLevels = _viewModel.SelectedAssistLevels.Value;

            Application.Current.Properties["MotorProtocol"] = MySettings.Default.MotorProtocol;
            Application.Current.Properties["BafangSwitchMode"] = MySettings.Default.BafangSwitchMode;
            Application.Current.Properties["PreferredUnits"] = _viewModel.SelectedPreferredUnits.Value;
            Application.Current.Properties["AssistLevels"] = MySettings.Default.AssistLevels;
            Application.Current.SavePropertiesAsync();
        }
    }
}
