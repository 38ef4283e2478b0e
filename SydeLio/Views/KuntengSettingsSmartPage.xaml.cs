using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WeakReferenceMessenger = CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger;
using CommunityToolkit.Mvvm.Messaging;

using SydeLio.Controls;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Texts;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Extensions;
using SydeLio.ViewModels;
using SydeLio.MessageExtractors;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KuntengSettingsSmartPage : ContentPage, IDisplayWriteModelGenerator, ISettingActionButtons
    {
        private static string TAG = "KuntengSettingsSmartPage";

        private KuntengSettingsSmartViewModel viewModel = null;

        private SettingBytes _road = null;
        private SettingBytes _offRoad = null;
        private SettingBytes _fullRead = null;

        public bool IsShowingProfile = false;

        Guid TAG_ID = Guid.NewGuid();

        public KuntengSettingsSmartPage()
        {
            InitializeComponent();
            Container.Children.Add(new SettingControlButtonPanel(SettingControlButtonPanel.SettingControlType.ReadWrite, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));

            LoadFromSetings();
        }

        void LoadFromSetings()
        {
            // OnAppearing also calls this, so a page showing a profile returns here. Otherwise the
            // profile's values would be replaced with the cached device values.
            if (IsShowingProfile)
            {
                Log.Debug(TAG + " LoadFromSettings not possible, is showing profile");
                return;
            }

            // Falls back to the road defaults when the cache holds nothing or the extractor yields
            // null. The off-road line below does the same with its own defaults.
            KuntengModel road = (new KuntengMotorExtractor(DBCache.Get(DBKey.KUNTENG_ROAD))).Extract ?? KuntengDefinitions.RoadDefault;
            KuntengModel offRoad = (new KuntengMotorExtractor(DBCache.Get(DBKey.KUNTENG_OFFROAD))).Extract ?? KuntengDefinitions.OffRoadDefault;

            viewModel = new KuntengSettingsSmartViewModel(road, offRoad);

            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadFromSetings();
            // Messages are handled only while the page is visible. OnDisappearing removes the
            // subscription under the same TAG.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        public KuntengSettingsSmartPage(SettingBytes settingBytes1, SettingBytes settingBytes2)
        {
            InitializeComponent();
            // Read-only view of a stored profile. No button panel is added here; SetPageActions
            // lets the caller choose one.
            IsShowingProfile = true;

            _road = settingBytes1;
            _offRoad = settingBytes2;

            viewModel = new KuntengSettingsSmartViewModel(road: settingBytes1.value.HexBytes(), offRoad: settingBytes2.value.HexBytes());
            viewModel.IsEditable = false;

            BindingContext = viewModel;
        }

        public KuntengSettingsSmartPage(SettingBytes fullRead)
        {
            InitializeComponent();
            IsShowingProfile = true;
            // Upload writes into _fullRead.value. Holding a new SettingBytes means that assignment
            // replaces the value on this instance, not on the caller's object.
            _fullRead = new SettingBytes(fullRead.id, fullRead.name, fullRead.value);

            var kuntengDisplaySettings = new KuntengDisplaySettingsExtractor(fullRead.value.HexBytes());
            viewModel = new KuntengSettingsSmartViewModel(kuntengDisplaySettings.Road, kuntengDisplaySettings.OffRoad);
            viewModel.IsEditable = false;

            BindingContext = viewModel;
        }

        private void ReadButton_Pressed()
        {
            Util.sendInfoLogMessage(TAG + "ReadOnce", "ReadButton_Pressed");
            MessageService.SendOnce(Request.KuntengReadV09.Clone());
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

        private async void UploadButton_Pressed()
        {
            List<SettingBytes> settings = new List<SettingBytes>();

            if(_fullRead != null)
            {
                // A full-read profile is stored as the whole write command, CRC included, as one
                // hex string. The profile constructor that takes one SettingBytes parses this same
                // layout back.
                _fullRead.value = viewModel.GetWriteRequest().CommandCRC.HexStr();
                settings.Add(_fullRead);
            }
            else
            {
                // A two-part profile keeps road and off-road as separate frames, each re-encoded
                // from the current view model.
                _road.value = viewModel.getKuntengRoadDataFrame().HexStr();
                _offRoad.value = viewModel.getKuntengOffRoadDataFrame().HexStr();

                settings.Add(_road);
                settings.Add(_offRoad);
            }

            await SelreVioApi.UpdateSettingBytes(settings);
        }

        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[] { viewModel.GetWriteRequest() };
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r , message)=>
            {
                if(message.Event == "KuntengSettingsRead"|| message.Event == "KuntengSettingsWrite")
                {
                    Log.Debug($"{TAG} Received {message.Event} message with payload {message.ReadBytes.BytesToHexString()} {TAG_ID}");
                }

                switch (message.Event)
                {
                    case "KuntengSettingsRead":
                        KuntengDisplaySettingsExtractor kuntengDisplaySettings = new KuntengDisplaySettingsExtractor(message.ReadBytes);
                        message.Event.ToastResult(kuntengDisplaySettings.IsValid);
                        // The toast is shown before this check, so an invalid read still reports
                        // failure. The current view model and binding stay as they were.
                        if (!kuntengDisplaySettings.IsValid) return;

                        viewModel = new KuntengSettingsSmartViewModel(kuntengDisplaySettings.Road, kuntengDisplaySettings.OffRoad);
                        // Caching the read values means the next LoadFromSetings starts from what
                        // the device reported.
                        viewModel.StoreSettings();

                        BindingContext = viewModel;

                        break;

                    case "KuntengSettingsWrite":
                        // Only a first byte of 0x00 counts as a successful write.
                        bool result = message.ReadBytes[0] == 0x00;

                        message.Event.ToastResult(result);
                        Util.sendInfoLogMessage($"{TAG} write response: {message.ReadBytes.BytesToHexString()}");
                        if (!result)
                            break;

                        // The cache is updated only after the device confirms. This keeps it
                        // matching the controller rather than unconfirmed edits.
                        viewModel.StoreSettings();

                        break;

                    case "UnsubscribeInBackground":
                        // Lets a background transition drop the registration even when
                        // OnDisappearing has not run.
                        UnsubscribeToMessages();
                        break;

                    default:
                        break;
                }
                
                return;
            });
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }

        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            return new Dictionary<RequestModel, byte[]>
            {
                { Request.KuntengReadV09.Clone(), viewModel.getWriteFrame() }
            };
        }

        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            // Profile pages get their panel only through this call. The default constructor
            // already adds a ReadWrite panel, so calling this there adds a second one.
            Container.Children.Add(new SettingControlButtonPanel(type, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));
        }
    }
}
