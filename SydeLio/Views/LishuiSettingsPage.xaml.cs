using System;
using System.Collections.Generic;

using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Controls;
using SydeLio.Messages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.ViewModels;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class LishuiSettingsPage : ContentPage, IDisplayWriteModelGenerator, ISettingActionButtons
    {
        LishuiSettingsViewModel viewModel;

        private static string TAG = "LishuiSettingsPage";

        private Guid TAG_ID = Guid.NewGuid();

        SettingBytes _road;
        SettingBytes _offRoad;
        SettingBytes _fullRead;

        public bool IsShowingProfile;

        public LishuiSettingsPage()
        {
            InitializeComponent();
            LoadFromSettings();
            // This page only supports ReadWrite in its endpoint
            Container.Children.Add(new SettingControlButtonPanel( SettingControlButtonPanel.SettingControlType.ReadWrite, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed ));
        }

        void LoadFromSettings()
        {
            // Profile pages keep the view model built from their arrays; reloading from the cache
            // here would replace the shown profile with the saved device settings.
            if (IsShowingProfile)
            {
                Log.Debug(TAG + " LoadFromSettings not possible, is showing profile");
            }
            else
            {
                // If any one of the four cached blocks is missing, all four defaults are used, so
                // saved and default values are never mixed.
                if (DBCache.Get(DBKey.LISHUI_SETTINGS_ROAD) == null || DBCache.Get(DBKey.LISHUI_SETTINGS_OFFROAD) == null || DBCache.Get(DBKey.LISHUI_LIVE_ROAD) == null || DBCache.Get(DBKey.LISHUI_LIVE_OFFROAD) == null)
                {
                    Util.sendInfoLogMessage(TAG + " Loading defaults");
                    viewModel = new LishuiSettingsViewModel(LishuiDefinitions.RoadSettingsDefault, LishuiDefinitions.RoadLiveDefault, LishuiDefinitions.OffRoadSettingsDefault, LishuiDefinitions.OffRoadLiveDefault);
                }
                else
                {
                    Util.sendInfoLogMessage(TAG + " Loading saved settings");
                    viewModel = new LishuiSettingsViewModel(DBCache.Get(DBKey.LISHUI_SETTINGS_ROAD), DBCache.Get(DBKey.LISHUI_LIVE_ROAD), DBCache.Get(DBKey.LISHUI_SETTINGS_OFFROAD), DBCache.Get(DBKey.LISHUI_LIVE_OFFROAD));
                }
                BindingContext = viewModel;
            }
        }

        public LishuiSettingsPage(SettingBytes road, SettingBytes offRoad)
        {
            IsShowingProfile = true;

            _road = road;
            _offRoad = offRoad;

            InitializeComponent();

            Util.sendInfoLogMessage(TAG + " Loading specific arrays");

            LishuiSettingsExtractor roadExtractor = new LishuiSettingsExtractor(road.value.HexBytes());
            LishuiSettingsExtractor offroadExtractor = new LishuiSettingsExtractor(offRoad.value.HexBytes());
            // Profiles carry no live data, so empty live models fill those slots.
            viewModel = new LishuiSettingsViewModel(roadExtractor.Extract, new LishuiLiveModel(), offroadExtractor.Extract, new LishuiLiveModel());
            // Profile views are read-only until shown through SetPageActions.
            viewModel.IsEditable = false;
            BindingContext = viewModel;
        }

        public LishuiSettingsPage(SettingBytes fullRead)
        {
            IsShowingProfile = true;
            // Copied so that writing value on upload does not change the caller's SettingBytes
            // instance.
            _fullRead = new SettingBytes(fullRead.id, fullRead.name, fullRead.value);
            InitializeComponent();

            Util.sendInfoLogMessage(TAG + " Loading single array");

            LishuiDisplaySettingsExtractor extractor = new LishuiDisplaySettingsExtractor( fullRead.value.HexBytes() );
            viewModel = new LishuiSettingsViewModel(extractor);
            viewModel.IsEditable = false;
            BindingContext = viewModel;
        }

        /// <summary>
        /// Reloads on each appearance so values stored by a read or write while the page was hidden
        /// are shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Log.Debug(TAG + " OnAppearing");
            // Subscribing here and unsubscribing on disappearing keeps one handler per visible
            // page.
            LoadFromSettings();
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void ReadButton_Pressed()
        {
            Util.sendInfoLogMessage(TAG + "ReadOnce");
            MessageService.SendOnce(Request.LishuiReadV08.Clone());
        }

        private async void WriteButton_Pressed()
        {
            if (!viewModel.ValidInputs)
            {
                await UserDialogs.Instance.AlertAsync(LocalizationResourceManager.Instance["PopupCheckValuesMessage"], LocalizationResourceManager.Instance["PopupErrorTitle"], LocalizationResourceManager.Instance["PopupOkAction"]);
            }
            else
            {
                MessageService.SendOnce(viewModel.GetWriteRequest());
            }
        }

        /// <summary>
        /// Uploads the edited values to the online account; needs a page built from a profile,
        /// since _fullRead or both _road and _offRoad must be set or this throws on null.
        /// </summary>
        private async void UploadButton_Pressed()
        {
            List<SettingBytes> list = new List<SettingBytes>();
            if (_fullRead != null)
            {
                // A single-array profile stores the whole write command with its CRC, so it keeps
                // the same frame layout the controller accepts.
                _fullRead.value = viewModel.GetWriteRequest().CommandCRC.HexStr();
                list.Add(_fullRead);
            }
            else
            {
                // Two-array profiles keep road and off-road frames apart, matching how they were
                // extracted in the two-argument constructor.
                _road.value = viewModel.getLishuiSettingsRoadDataFrame().HexStr();
                _offRoad.value = viewModel.getLishuiSettingsOffRoadDataFrame().HexStr();

                list.Add(_road);
                list.Add(_offRoad);
            }
            await SelreVioApi.UpdateSettingBytes(list);
        }

        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[] { viewModel.GetWriteRequest() };
        }

        void SubscribeToMessages()
        {
            // Both event names are logged before handling so the payload is recorded even when the
            // read turns out to be invalid.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, message) =>
            {
                switch (message.Event)
                {
                    case "LishuiSettingsRead":
                    case "LishuiSettingsWrite":
                        Log.Debug(string.Format("{0} Received {1} message with payload {2} {3}", TAG, message.Event, Util.BytesToHexString(message.ReadBytes), TAG_ID));
                        break;
                }

                switch (message.Event)
                {
                    case "LishuiSettingsRead":
                        LishuiDisplaySettingsExtractor extractor = new LishuiDisplaySettingsExtractor(message.ReadBytes);
                        Util.ToastResult(message.Event, extractor.IsValid);
                        // An invalid read keeps the current view model and stores nothing.
                        if (extractor.IsValid)
                        {
                            viewModel = new LishuiSettingsViewModel(extractor);
                            // Stored before binding, so the cache holds exactly what the
                            // controller returned.
                            viewModel.StoreSettings();
                            BindingContext = viewModel;
                        }
                        break;
                    case "LishuiSettingsWrite":
                        bool result = message.IsValidWrite;
                        Util.ToastResult(message.Event, result);
                        Util.sendInfoLogMessage(TAG + " write response: " + Util.BytesToHexString(message.ReadBytes));
                        // Only a confirmed write is stored locally; a failed write leaves the
                        // cache as it was.
                        if (result)
                        {
                            viewModel.StoreSettings();
                        }
                        break;
                    // Lets the page drop its subscription when the app goes to the background
                    // while the page is still showing.
                    case "UnsubscribeInBackground":
                        UnsubscribeToMessages();
                        break;
                }
            });
        }

        void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug(string.Format("{0} Unsubscribed from messages {1}", TAG, TAG_ID));
        }

        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            // Maps the read request to the frame the current values would produce, so a read after
            // writing can be compared against it.
            var expectedFrames = new Dictionary<RequestModel, byte[]>
            {
                { Request.LishuiReadV08.Clone(), viewModel.getWriteFrame() }
            };
            return expectedFrames;
        }

        /// <summary>
        /// Adds a further button panel under the one from the default constructor; the profile
        /// constructors add none, so this is their only panel.
        /// </summary>
        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            Container.Children.Add(new SettingControlButtonPanel(type, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));
        }
    }
}
