/*
 * Edits throttle settings for a road mode and an off-road mode, each held in its own
 * BafangMotorThrottleViewModel. The constructors either start from default frames, pass raw bytes
 * to the base page, or parse stored hex setting bytes through extractors and hand the result to
 * InitializeFromProfile. On write, GetUpdatedDataFrame splices both view models' write frames into
 * a full display-settings buffer and returns a trimmed slice of it. Init must run first in a
 * constructor, because it loads the XAML controls that later steps use.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using SydeLio.Controls;
using SydeLio.Helpers;
using SydeLio.Utils;
using SydeLio.Utils.Frames;
using Frame = SydeLio.Utils.Frames.Frame;
using SydeLio.Utils.Extensions;
using static SydeLio.Utils.Enums;
using SydeLio.ViewModels;
using SydeLio.Utils.Definitions;
using Acr.UserDialogs;
using SydeLio.ModelsApi;
using SydeLio.MessageExtractors;

namespace SydeLio.Views
{
    public partial class BafangMotorThrottlePage : BafangMotorBasePage, ISettingActionButtons
    {
        public void Init()
        {
            InitializeComponent();
            Title = LocalizationResourceManager.Instance["BAFANG_THROTTLE_TITLE"];
        }

        protected override string TAG { get; set; } = "Throttle";

        public BafangMotorThrottlePage() : base()
        {
            Init();
            _viewModelRoad = new BafangMotorThrottleViewModel(BafangDefinitions.MotorThrottleRoadDefault);
            _viewModelOffRoad = new BafangMotorThrottleViewModel(BafangDefinitions.MotorThrottleOffRoadDefault);
            // The binding points at whichever view model the base page has selected;
            // UpdateModeVisuals assigns it again.
            BindingContext = _selectedViewModel;

            SetPageActions(Controls.SettingControlButtonPanel.SettingControlType.BafangReadWrite);
            // Messages are subscribed under TAG, so TAG must be set before this line runs.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        public BafangMotorThrottlePage(byte[] road, byte[] offRoad = null) : base(road, offRoad)
        {
        }

        public BafangMotorThrottlePage(DisplayedSettingBytes road, DisplayedSettingBytes offRoad)
        {
            Init();
            _settingBytes = road;
            _settingBytesOffRoad = offRoad;

            // A null road or off-road entry gives a null extractor, and that null is passed on to
            // InitializeFromProfile as is.
            var extractor = road != null ? new BafangMotorExtractor(road.value.HexBytes()) : null;
            var extractorOffRoad = offRoad != null ? new BafangMotorExtractor(offRoad.value.HexBytes()) : null;

            InitializeFromProfile(extractor, extractorOffRoad);
        }

        public BafangMotorThrottlePage(DisplayedSettingBytes bytes, bool isFullReadFrame) : base()
        {
            Init();
            _settingBytes = bytes;

            // A full read frame holds both modes, so the throttle section is taken out for each
            // one. Otherwise the bytes form one motor frame and only the road side gets data.
            if (isFullReadFrame)
            {
                BafangDisplaySettingsExtractor extractor = new BafangDisplaySettingsExtractor(bytes.value.HexBytes());
                InitializeFromProfile(extractor.Throttle(Modes.Road), extractor.Throttle(Modes.OffRoad));
            }
            else
            {
                var extractor = new BafangMotorExtractor(bytes.value.HexBytes());
                InitializeFromProfile(extractor, null);
            }
        }

        protected override void UpdateModeVisuals()
        {
            ModeSelector.Text = ModeText;
            ModeSelector.IsEnabled = ModeChangeAvailable;
            BindingContext = _selectedViewModel;
        }

        protected override IBafangMotorBaseViewModel GetViewModel(BafangMotorExtractor extractor)
        {
            return new BafangMotorThrottleViewModel(extractor);
        }

        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            // The panel is appended to Container, so Init must already have run.
            Container.Children.Add(new SettingControlButtonPanel(type, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));
        }

        protected override byte[] GetUpdatedDataFrame(byte[] inputFullRead)
        {
            // The first byte of each write frame is dropped, and only the rest is copied.
            byte[] framePartRoad = _viewModelRoad.getWriteFrame().Skip(1).ToArray();
            var frameBytesRoad = framePartRoad.Count();
            byte[] framePartOffRoad = _viewModelOffRoad.getWriteFrame().Skip(1).ToArray();
            var frameBytesOffRoad = framePartOffRoad.Count();

            // The target index is 3 plus the mode offset plus the throttle offset. For example,
            // offsets of 0 and 10 would make the copy start at index 13. The caller's array is
            // changed in place, and Array.Copy throws if it is too short.
            Array.Copy(framePartRoad, 0, inputFullRead, 3 +
                                                       Frame.BafangDisplaySettings.Road.Offset + 
                                                       Frame.BafangMode.Throttle.Offset, frameBytesRoad);

            Array.Copy(framePartOffRoad, 0, inputFullRead, 3 +
                                                           Frame.BafangDisplaySettings.OffRoad.Offset + 
                                                           Frame.BafangMode.Throttle.Offset, frameBytesOffRoad);

            // The result starts at index 2 and holds up to twice the off-road offset in bytes.
            // Take returns fewer bytes if the buffer ends sooner.
            return inputFullRead.Skip(2)
                                .Take(2 * Frame.BafangDisplaySettings.OffRoad.Offset)
                                .ToArray();
        }
    }
}
