/*
 * Shows and edits a Bafang motor's basic settings, with separate road and off-road view models.
 * Each constructor fills these from a different source: built-in defaults, raw bytes handed to the
 * base page, saved profile bytes, or a full display-settings read frame. When the mode changes,
 * UpdateModeVisuals rebinds the page to the selected view model. On write, GetUpdatedDataFrame
 * patches both modes' basic sections into a full read buffer.
 */
using SydeLio.Controls;
using SydeLio.Helpers;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using static SydeLio.Utils.Events;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using Frame = SydeLio.Utils.Frames.Frame;
using SydeLio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BafangMotorBasicPage : BafangMotorBasePage, ISettingActionButtons
    {
        /// <summary>
        /// Hides the base Init. InitializeComponent must run first, because the constructors then
        /// reach XAML elements such as Container and ModeSelector.
        /// </summary>
        public new void Init()
        {
            InitializeComponent();
            Title = LocalizationResourceManager.Instance["BAFANG_BASIC_TITLE"];
        }

        protected override string TAG { get; set; } = "Basic";

        public BafangMotorBasicPage() : base()
        {
            Init();
            _viewModelRoad = new BafangMotorBasicViewModel(BafangDefinitions.MotorBasicRoadDefault);
            _viewModelOffRoad = new BafangMotorBasicViewModel(BafangDefinitions.MotorBasicOffRoadDefault);
            // Both view models are created before the binding context is assigned.
            BindingContext = _selectedViewModel;
            SetPageActions(SettingControlButtonPanel.SettingControlType.BafangReadWrite);
            // Registers SubscribeToMessages under the TAG value "Basic".
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        /// <summary>
        /// Adds no setup of its own; everything is left to the base constructor.
        /// </summary>
        public BafangMotorBasicPage(byte[] road, byte[] offRoad = null) : base(road, offRoad)
        {
        }

        public BafangMotorBasicPage(DisplayedSettingBytes road, DisplayedSettingBytes offRoad)
        {
            Init();
            _settingBytes = road;
            _settingBytesOffRoad = offRoad;
            // A missing profile gives a null extractor, and that null is passed straight to
            // InitializeFromProfile.
            var extractor = road == null ? null : new BafangMotorExtractor(road.value.HexBytes());
            var extractorOffRoad = offRoad == null ? null : new BafangMotorExtractor(offRoad.value.HexBytes());
            InitializeFromProfile(extractor, extractorOffRoad);
        }

        public BafangMotorBasicPage(DisplayedSettingBytes bytes, bool isFullReadFrame)
        {
            Init();
            _settingBytes = bytes;
            _settingBytesOffRoad = null;

            BafangMotorExtractor extractor;
            // A full read frame holds both modes, so the display extractor supplies road and
            // off-road sections even though _settingBytesOffRoad stays null.
            if (isFullReadFrame)
            {
                var extractorDisplay = new BafangDisplaySettingsExtractor(bytes.value.HexBytes());
                InitializeFromProfile(extractorDisplay.Basic(Modes.Road), extractorDisplay.Basic(Modes.OffRoad));
                return;
            }

            extractor = new BafangMotorExtractor(bytes.value.HexBytes());
            InitializeFromProfile(extractor, null);
        }

        protected override void UpdateModeVisuals()
        {
            // The selector is disabled when no mode change is available. Reassigning
            // BindingContext makes the bindings follow the newly selected mode.
            ModeSelector.Text = ModeText;
            ModeSelector.IsEnabled = ModeChangeAvailable;
            BindingContext = _selectedViewModel;
        }

        protected override IBafangMotorBaseViewModel GetViewModel(BafangMotorExtractor extractor)
        {
            return new BafangMotorBasicViewModel(extractor);
        }

        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            // Appends a new panel each time it is called, so a second call adds a second panel.
            Container.Children.Add(
                new SettingControlButtonPanel(
                    type,
                    ReadButton_Pressed,
                    WriteButton_Pressed,
                    UploadButton_Pressed
                )
            );
        }

        /// <summary>
        /// Drops the first byte of each write frame and overwrites inputFullRead in place. Road
        /// data starts at index 3 + Road.Offset + Basic.Offset. The returned copy skips two leading
        /// bytes and keeps 2 × OffRoad.Offset bytes.
        /// </summary>
        protected override byte[] GetUpdatedDataFrame(byte[] inputFullRead)
        {
            var RoadDataFrame = _viewModelRoad.getWriteFrame().Skip(1).ToArray();
            var OffRoadDataFrame = _viewModelOffRoad.getWriteFrame().Skip(1).ToArray();

            Array.Copy(RoadDataFrame, 0, inputFullRead, 3 + Frame.BafangDisplaySettings.Road.Offset + Frame.BafangMode.Basic.Offset, RoadDataFrame.Count());
            Array.Copy(OffRoadDataFrame, 0, inputFullRead, 3 + Frame.BafangDisplaySettings.OffRoad.Offset + Frame.BafangMode.Basic.Offset, OffRoadDataFrame.Count());

            return inputFullRead.Skip(2).Take(2 * Frame.BafangDisplaySettings.OffRoad.Offset).ToArray();
        }
    }
}
