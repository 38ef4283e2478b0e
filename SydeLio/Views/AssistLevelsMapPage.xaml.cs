using SydeLio.Controls;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.MessageExtractors;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using System;
using System.Collections.Generic;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Texts;

using SydeLio.ViewModels;

using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Utils.DBCaches;


using SydeLio.Utils.FrameHelpers;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class AssistLevelsMapPage : ContentPage, IDisplayWriteModelGenerator, ISettingActionButtons
    {
        private static string TAG = "AssistLevelsMapPage";
        private System.Guid TAG_ID = System.Guid.NewGuid();
        private AssistLevelsMapViewModel viewModel = new AssistLevelsMapViewModel(Defs.AssistLevelsMapViewModelRoad, Defs.AssistLevelsMapViewModelOffRoad); 
        public bool IsShowingProfile;
        SettingBytes _road;
        SettingBytes _offRoad;

        public AssistLevelsMapPage()
        {
            InitializeComponent();

            Container.Children.Add(
                new SettingControlButtonPanel(SettingControlButtonPanel.SettingControlType.ReadWrite, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));
            
            LoadFromSettings();
        }

        private void LoadFromSettings()
        {
            // A page built from a profile must keep the profile data; without this guard
            // OnAppearing would replace it with the cached display map.
            if (IsShowingProfile) {
                Log.Debug("AssistLevelsMapPage LoadFromSettings can't loads, is showing profile");
                return;
            }

            byte[] road = DBCache.Get(DBKey.ASSIST_LEVELS_MAP_ROAD);
            byte[] offRoad = DBCache.Get(DBKey.ASSIST_LEVELS_MAP_OFFROAD);
            // Both modes must be cached; if either is missing or fails to parse, the view model
            // stays at the defaults built from Defs.
            if (road != null && offRoad != null)
            {
                try
                {
                    var roadModel = new AssistLevelsMapExtractor(road).Extract;
                    var offRoadModel = new AssistLevelsMapExtractor(offRoad).Extract;
                    // The view model is replaced, so BindingContext must be reassigned below for
                    // the bindings to follow it.
                    viewModel = new AssistLevelsMapViewModel(roadModel, offRoadModel);
                }
                catch (Exception ex)
                {
                    Log.Debug("Loading from cache issue: " + ex.Message);
                }
            }

            BindingContext = viewModel;
            GenerateAssistLevelList();
        }

        void ReadButton_Pressed()
        {
            Log.Debug("ExecuteDisplayReadSettings");
            Util.sendInfoLogMessage(TAG + "ReadOnce");

            MessageService.SendOnce(new[] {
                Request.AssistLevelsMapRoadRead.Clone(null),
                Request.AssistLevelsMapOffRoadRead.Clone(null)
            });
        }

        void WriteButton_Pressed()
        {
            viewModel.ExecuteDisplayWriteSettings();
        }

        void GenerateAssistLevelList()
        {
            // The XAML declares three header controls (section header, modes header, map header)
            // ahead of the level rows; removing from index 3 onward keeps them and drops the
            // static rows and any earlier generated ones.
            while (PowerLevelList.Children.Count > 3)
                PowerLevelList.Children.RemoveAt(3);

            int index = 0;
            // A read-only profile view always uses map 0, ignoring the display's configured level
            // type.
            if (viewModel.IsEditable)
            {
                index = MySettings.Default.DisplaySettings.AssistLevelsType;
            }

            var levelsMap = MySettings.LevelsJumpingMap[index];

            // Slot 0 of the jumping map is skipped, so rows are numbered from 1; each visible row
            // binds to the level index held at that slot, so row labels and bound indices can
            // differ.
            for (int i = 1; i < levelsMap.Length; ++i)
            {
                int actual = levelsMap[i];
                var row = new ModeFourEntry();
                row.Label = LocalizationResourceManager.Instance[string.Format("PowerLevel{0}", i)];

                row.SetBinding(ModeFourEntry.Road1Property, string.Format("Road.Levels[{0}].Current", actual));
                row.SetBinding(ModeFourEntry.Road2Property, string.Format("Road.Levels[{0}].Speed", actual));
                row.SetBinding(ModeFourEntry.OffRoad1Property, string.Format("OffRoad.Levels[{0}].Current", actual));
                row.SetBinding(ModeFourEntry.OffRoad2Property, string.Format("OffRoad.Levels[{0}].Speed", actual));

                PowerLevelList.Children.Add(row);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing on every appearance and unsubscribing on disappearance keeps the page
            // from handling display frames while hidden.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
            LoadFromSettings();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        /// <summary>
        /// Profile constructor: shows stored setting bytes read-only, with no cache load and no
        /// button panel, which is added later via SetPageActions.
        /// </summary>
        public AssistLevelsMapPage(SettingBytes roadS, SettingBytes offroadS)
        {
            InitializeComponent();
            IsShowingProfile = true;
            _road = roadS;
            _offRoad = offroadS;
            // The setting values are hex strings; they are decoded to the raw frames the extractor
            // expects.
            byte[] road = roadS.value.HexBytes();
            byte[] offRoad = offroadS.value.HexBytes();
            if (road != null && offRoad != null)
            {
                try
                {
                    var roadModel = new AssistLevelsMapExtractor(road).Extract;
                    var offRoadModel = new AssistLevelsMapExtractor(offRoad).Extract;
                    viewModel = new AssistLevelsMapViewModel(roadModel, offRoadModel) { IsEditable = false };
                }
                catch (Exception ex)
                {
                    Log.Debug("Loading from cache issue: " + ex.Message);
                }
            }

            BindingContext = viewModel;
            GenerateAssistLevelList();
        }

        async void UploadButton_Pressed()
        {
            var settings = new List<SettingBytes>();

            // The upload sends the full write command, CRC included, as a hex string into the same
            // profile entries passed to the constructor, so this requires the profile constructor
            // to have run.
            _road.value = viewModel.RequestRoadWrite.CommandCRC.HexStr();
            _offRoad.value = viewModel.RequestOffRoadWrite.CommandCRC.HexStr();

            settings.Add(_road);
            settings.Add(_offRoad);
            await SelreVioApi.UpdateSettingBytes(settings);
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) => {
            // Only the four map events are logged with their payload; other events reach the
            // branches below unlogged.
            if (message.Event == "PowerLevelsRoadRead" || message.Event == "PowerLevelsOffRoadRead" || message.Event == "PowerLevelsRoadWrite" || message.Event == "PowerLevelsOffRoadWrite")
                {
                    Log.Debug(TAG + " Received " + message.Event + " message with payload " + Util.BytesToHexString(message.ReadBytes) + " " + TAG_ID);
                }

            if (message.Event == "PowerLevelsRoadRead")
            {
                var bModel = GetFromRead(message);
                if (bModel == null)
                    return;
                viewModel.Road = bModel;
                viewModel.StoreSettingsRoad();
            }
            else if (message.Event == "PowerLevelsOffRoadRead")
            {
                var bModel = GetFromRead(message);
                if (bModel == null)
                    return;
                viewModel.OffRoad = bModel;
                viewModel.StoreSettingsOffRoad();
            }
            else if (message.Event == "PowerLevelsRoadWrite")
            {
                WriteConfirmationReceived(message);
            }
            else if (message.Event == "PowerLevelsOffRoadWrite")
            {
                WriteConfirmationReceived(message);
            }
            else if (message.Event == "UnsubscribeInBackground")
            {
                UnsubscribeToMessages();
            }
            });
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }

        private AssistLevelsMapModeViewModel GetFromRead(ByteArrayEventMessage message)
        {
            // The frame is rejected unless its CRC16 check passes; a failed frame still shows a
            // toast but leaves the current model untouched.
            var isReceivedDataCorrect = FrameHelper.CheckCRC16(message.ReadBytes, 2);
            Util.ToastResult(message.Event, isReceivedDataCorrect);
            if (isReceivedDataCorrect)
            {
                return new AssistLevelsMapModeViewModel(new AssistLevelsMapExtractor(message.ReadBytes).Extract);
            }
            return null;
        }

        private void WriteConfirmationReceived(ByteArrayEventMessage message)
        {
            var writeSuccessful = message.IsValidWrite;
            Util.ToastResult(message.Event, writeSuccessful);
            Util.sendInfoLogMessage(message.Event + " response: " + Util.BytesToHexString(message.ReadBytes));
            if (writeSuccessful)
            {
                // Settings are stored only after the display confirms the write, so the local
                // cache never holds values the display refused.
                viewModel.StoreSettings();
            }
        }

        #region IDisplayWriteModelGenerator implementation

        public RequestModel[] GetDisplayWriteModels()
        {
            return viewModel.GetRequestModels();
        }

        /// <summary>
        /// Maps each read request to the frame the display should return after a successful write,
        /// built from the current view model values.
        /// </summary>
        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            return new Dictionary<RequestModel, byte[]>()
            {
                { Request.AssistLevelsMapRoadRead.Clone(null), viewModel.getDataFrame(viewModel.Road) },
                { Request.AssistLevelsMapOffRoadRead.Clone(null), viewModel.getDataFrame(viewModel.OffRoad) },
            };
        }

        #endregion

        #region ISettingActionButtons implementation

        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            Container.Children.Add(
                new SettingControlButtonPanel(type, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));
        }

        #endregion
    }
}
