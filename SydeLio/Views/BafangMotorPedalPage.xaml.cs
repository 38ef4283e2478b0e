/*
 * Shows and edits Bafang motor pedal settings for road and off-road modes, keeping one view model
 * per mode. Each constructor fills the two view models from defaults, from saved setting bytes, or
 * from a full display-settings read. The page binds to the base class's selected view model and
 * rebinds whenever the mode visuals are refreshed. On write, both modes' pedal frames are spliced
 * into a full read frame, and a trimmed copy of that frame is returned.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SydeLio.Controls;
using SydeLio.MessageExtractors;
using SydeLio.ModelsApi;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using Frame = SydeLio.Utils.Frames.Frame;
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BafangMotorPedalPage : BafangMotorBasePage, ISettingActionButtons
    {

        protected override string TAG { get; set; } = "Pedal";

        public BafangMotorPedalPage()
        {
            Init();
            // With no input bytes, each mode starts from its own default pedal frame.
            _viewModelRoad =
                new BafangMotorPedalViewModel(BafangDefinitions.MotorPedalRoadDefault);
            _viewModelOffRoad =
                new BafangMotorPedalViewModel(BafangDefinitions.MotorPedalOffRoadDefault);
            BindingContext = _selectedViewModel;
            SetPageActions(SettingControlButtonPanel.SettingControlType.BafangReadWrite);
            // Messages are received under the "Pedal" tag.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        public BafangMotorPedalPage(byte[] road, byte[] offRoad = null) : base(road, offRoad)
        {
        }

        public BafangMotorPedalPage(DisplayedSettingBytes road, DisplayedSettingBytes offRoad)
        {
            Init();
            _settingBytes = road;
            _settingBytesOffRoad = offRoad;
            // A null setting leaves that mode's extractor null, and InitializeFromProfile receives
            // it as null.
            var roadBuffer = road != null ? new BafangMotorExtractor(road.value.HexBytes()) : null;
            var offRoadBuffer = offRoad != null ? new BafangMotorExtractor(offRoad.value.HexBytes()) : null;
            InitializeFromProfile(roadBuffer, offRoadBuffer);
        }

        public BafangMotorPedalPage(DisplayedSettingBytes bytes, bool isFullReadFrame)
        {
            Init();
            _settingBytes = bytes;

            // A full read frame holds both modes, so the pedal section of each is extracted.
            // Otherwise the bytes are a single motor frame, used for road only.
            if (isFullReadFrame)
            {
                var buffers = new BafangDisplaySettingsExtractor(bytes.value.HexBytes());
                InitializeFromProfile(buffers.Pedal(Modes.Road), buffers.Pedal(Modes.OffRoad));
            }
            else
            {
                var buffer = new BafangMotorExtractor(bytes.value.HexBytes());
                InitializeFromProfile(buffer, null);
            }
        }

        public void Init()
        {
            InitializeComponent();
            Title = LocalizationResourceManager.Instance["BAFANG_PEDAL_TITLE"];
        }

        protected override void UpdateModeVisuals()
        {
            ModeSelector.Text = ModeText;
            ModeSelector.IsEnabled = ModeChangeAvailable;
            // Rebinding is needed here because the selected view model can change when the mode
            // changes.
            BindingContext = _selectedViewModel;
        }

        protected override IBafangMotorBaseViewModel GetViewModel(BafangMotorExtractor extractor)
        {
            return new BafangMotorPedalViewModel(extractor);
        }

        //Setting posible actions for Read and Write
        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            Container.Children.Add(new SettingControlButtonPanel(
                type,
                ReadButton_Pressed,
                WriteButton_Pressed,
                UploadButton_Pressed));
        }

        protected override byte[] GetUpdatedDataFrame(byte[] inputFullRead)
        {
            // Skip(1) drops the first byte of each write frame, so only the bytes after it are
            // copied.
            var roadPedal = _viewModelRoad.getWriteFrame().Skip(1).ToArray();
            var offRoadPedal = _viewModelOffRoad.getWriteFrame().Skip(1).ToArray();

            // The destination index is 3, plus the mode's offset within the display settings, plus
            // the pedal offset within that mode. inputFullRead is changed in place.
            Array.Copy(roadPedal, 0,
                inputFullRead,
                3 + Frame.BafangDisplaySettings.Road.Offset + Frame.BafangMode.Pedal.Offset,
                roadPedal.Count());

            Array.Copy(offRoadPedal, 0,
                inputFullRead,
                3 + Frame.BafangDisplaySettings.OffRoad.Offset + Frame.BafangMode.Pedal.Offset,
                offRoadPedal.Count());

            // The result starts at index 2 and takes twice the off-road offset in bytes.
            return inputFullRead.Skip(2).Take(2 * Frame.BafangDisplaySettings.OffRoad.Offset).ToArray();
        }
    }
}
