using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Texts;
using System.Linq;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.RequestHelpers;
using SydeLio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Log = SydeLio.Utils.Log;
using SydeLio.Utils.DBCaches;
using SydeLio.Languages;
using SydeLio.Messages;
using SydeLio.ModelsApi;
using SydeLio.MessageExtractors;
using SydeLio.Controls;
using SydeLio.Utils.FrameHelpers;

namespace SydeLio.Views
{
    public partial class DisplaySettingsPage : ContentPage, IDisplayWriteModelGenerator, ISettingActionButtons
    {
        public DisplaySettingsViewModel _viewModel;
        
        static string TAG = "DisplaySettingsPage";
        /// <summary>
        /// Holds the most recently created editable page; the profile constructor does not set it.
        /// </summary>
        public static DisplaySettingsPage PersistentPage = null;
        private Guid TAG_ID = Guid.NewGuid();
        private SettingBytes _bytes;
        public bool IsShowingProfile = false;
        
        public DisplaySettingsPage()
        {
            InitializeComponent();
            Container.Children.Add(
                 new SettingControlButtonPanel(SettingControlButtonPanel.SettingControlType.ReadWrite,
                    ReadButton_Pressed, WriteButton_Pressed,UploadButton_Pressed));

            LoadFromSettings();
            Util.sendInfoLogMessage(string.Format("{0} created {1}", TAG, TAG_ID));
            PersistentPage = this;

            // Only the editable page subscribes; the handlers below are registered once per
            // instance under the same TAG.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }
        private void LoadFromSettings()
        {
            if (IsShowingProfile)
            {
                Log.Debug(TAG + " LoadFromSettings can't load, is showing profile");
                return;
            }

            // If the cache has no usable settings, the extractor yields null and the defaults are
            // used instead.
            byte[] settingsBytes = DBCache.Get(DBKey.DISPLAY_SETTINGS);
            DisplaySettingsExtractor extractor = new DisplaySettingsExtractor(settingsBytes);

            DisplaySettingsFrameModel frameModel = extractor.DisplaySettings ?? Defs.DisplaySettingsDefault;

            MySettings.Default.DisplaySettings = new DisplaySettingsModel(frameModel);
            _viewModel = new DisplaySettingsViewModel(frameModel, Navigation);
            BindingContext = _viewModel;

        }
        private void ReadButton_Pressed()
        {
            MessageService.SendOnce(RequestHelper.DisplaySettingsRead);
        }
        private void WriteButton_Pressed()
        {
            _viewModel.sendWriteSettings();
        }
        /// <summary>
        /// Read-only profile view: the view model is built from the profile's hex bytes, editing is
        /// off, and no message subscription or local settings load happens here.
        /// </summary>
        public DisplaySettingsPage(SettingBytes bytes)
        {
            InitializeComponent();
            // Set before anything else so LoadFromSettings, which OnAppearing calls, returns early
            // and never replaces the profile's view model with locally stored settings.
            IsShowingProfile = true;
            _bytes = bytes;
            DisplaySettingsExtractor extractor = new DisplaySettingsExtractor(bytes.value.HexBytes());

            _viewModel = new DisplaySettingsViewModel(extractor, Navigation);
            _viewModel.IsEditable = false;
            BindingContext = _viewModel;
            Util.sendInfoLogMessage(string.Format("{0} created {1}", TAG, TAG_ID));
        }
        /// <summary>
        /// Uses _bytes, which only the profile constructor assigns; the uploaded value is the
        /// current view model's write command, not the profile bytes as they were loaded.
        /// </summary>
        private async void UploadButton_Pressed()
        {
            var request = _viewModel.GetWriteRequest().Command;
            // Only the first byte of the write command is replaced before upload; the CRC16 is
            // computed after this change so the stored frame stays consistent with the new first
            // byte.
            request[0] = 32;
            _bytes.value = FrameHelper.GetFrameWithCRC16(request).HexStr();
            await SelreVioApi.UpdateSettingBytes(new List<SettingBytes>() { _bytes });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloaded on every appearance so settings saved while the page was hidden are shown.
            LoadFromSettings();
            _viewModel.UpdateFields();
        }
        void SubscribeToMessages()
        {
            Log.Debug($"{TAG} SubscribeToMessages {TAG_ID}");

            WeakReferenceMessenger.Default.Register<string>(this, (r, e) =>
            {
                if (e == Constants.BatteryUsedChanged)
                {
                    Log.Debug($"{TAG} Received {e} message {TAG_ID}");

                    _viewModel.UpdateBatteryUsed();
                    // A battery-usage change is written straight to the display, so the device and
                    // the view model stay in step without pressing Write.
                    _viewModel.sendWriteSettings();
                }
            });

            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                var ev = message.Event;
                if (ev == Constants.DisplaySettingsWrite || ev == Constants.DisplaySettingsNewWrite ||
                    ev == Constants.DisplaySettingsRead || ev == Constants.DisplaySettingsNewRead ||
                    ev == Constants.RalteVanRead)
                {
                    Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                }

                switch (message.Event)
                {
                    case Constants.DisplaySettingsWrite:
                    case Constants.DisplaySettingsNewWrite:
                        // Both write events pass the same name, so the log shows the new-write
                        // event name even for a plain write response.
                        ProcessSettingsWriteResponse(Constants.DisplaySettingsNewWrite, message);
                        break;

                    case Constants.DisplaySettingsRead:
                    case Constants.DisplaySettingsNewRead:
                        ProcessSettingsRead(message);
                        break;
                    case Constants.RalteVanRead:
                        // The third byte of the response decides the controller type: zero means
                        // EPAC, any other value means not EPAC.
                        var isEpac = message.ReadBytes[2]==0;
                        Util.sendInfoLogMessage($"IsEpac: {isEpac} - {Util.BytesToHexString(message.ReadBytes)}", "SubscribeToMessages");
                        MySettings.Default.IsEpac = isEpac;
                        break;

                    case Constants.UnsubscribeInBackground:
                        UnsubscribeToMessages();
                        break;
                }

            });
        }
        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
        /// <summary>
        /// Process a response received by the expected Write request.
        /// </summary>
        private void ProcessSettingsWriteResponse(string evName, ByteArrayEventMessage message)
        {
            var isValidDisplaySettingsWrite = message.IsValidWrite;
            Util.ToastResult(AppResources.ToastDisplaySettingsWrite, isValidDisplaySettingsWrite);
            Util.sendInfoLogMessage($"{evName} response: {message.ReadBytes.HexStr()}, {TAG_ID}");

            if (!isValidDisplaySettingsWrite)
            {
                return;
            }

            // The response carries only a success flag, so the settings that were stored come from
            // the last request sent; without that request nothing is saved and an error is shown.
            if (DisplaySettingsViewModel.LastWriteRequest == null)
            {
                Util.ToastAlert(AppResources.ToastErrorSavingDisplaySettings);
                return;
            }

            // The stored frame is the request with its CRC, which keeps it in the same form that a
            // read response saves below.
            var extractor = new DisplaySettingsExtractor(DisplaySettingsViewModel.LastWriteRequest.CommandCRC);
            MySettings.Default.DisplaySettings = new DisplaySettingsModel(extractor.DisplaySettings);
            DBCache.SaveSettings(DBKey.DISPLAY_SETTINGS, DisplaySettingsViewModel.LastWriteRequest.CommandCRC);
            _viewModel.ActionsBeforeStoring();
            _viewModel.StoreSettings();
        }

        private void ProcessSettingsRead(ByteArrayEventMessage message)
        {
            var extractor = new DisplaySettingsExtractor(message.ReadBytes);

            Util.ToastResult(AppResources.ToastDisplaySettingsRead, extractor.IsValid);
            if (!extractor.IsValid)
            {
                return;
            }

            // A valid read replaces the view model, so bindings show the device's values and later
            // writes start from them.
            BindingContext = _viewModel = new DisplaySettingsViewModel(extractor, Navigation);
            MySettings.Default.DisplaySettings = new DisplaySettingsModel(extractor.DisplaySettings);
            // Saving the raw response lets LoadFromSettings rebuild the same values next time the
            // page appears.
            DBCache.SaveSettings(DBKey.DISPLAY_SETTINGS, message.ReadBytes);
            _viewModel.ActionsBeforeStoring();
            _viewModel.StoreSettings();
        }

        public void SetProtocolForProfileApply(byte protocol)
        {
            _viewModel.SelectedProtocolType = Defs.ProtocolTypeEntries.GetFirstOrDefault(protocol);
        }
        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[] { _viewModel.GetWriteRequest() };
        }

        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            // The read request maps to the frame data the current view model would produce, so a
            // later read can be compared against it.
            return new Dictionary<RequestModel, byte[]> {
                { RequestHelper.DisplaySettingsRead, _viewModel.getDisplaySettingsFrameData() }
            };
        }

        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            Container.Children.Add(
                 new SettingControlButtonPanel(
                    type, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));

        }
    }
}
