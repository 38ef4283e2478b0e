/*
 * Provides a shared base page for dealer editing of Bafang motor settings. The page keeps one view
 * model for each riding mode and picks one through a Mode that lives in MySettings. Subclasses
 * supply the picker, the TAG and the view-model factories. Read replies from the motor become the
 * current mode's view model and are saved to settings. Writes send the selected view model's
 * frame, and a successful reply saves it as well. OnAppearing rebuilds all three view models from
 * MySettings, and it runs again when a display read-success message arrives.
 */
using CommunityToolkit.Mvvm.Messaging;

using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.ViewModels;
using Plugin.SimpleAudioPlayer.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SydeLio.Utils.RequestHelpers.RequestHelper;

using TAG_ID = System.Guid;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class DealerBafangMotorBasePage : ContentPage, IDisplayWriteModelGenerator
    {
        /// <summary>
        /// Subclasses override TAG. It is part of the settings keys, the request lookup, the
        /// message types and the error-code table key, so these keys only match if every one of
        /// them uses the same value.
        /// </summary>
        protected virtual string TAG { get; set; } = "Base";

        /// <summary>
        /// Created once for each page instance and added to log lines, so messages from different
        /// instances of the same TAG can be told apart.
        /// </summary>
        private TAG_ID TAG_ID = System.Guid.NewGuid();

        public IBafangMotorBaseViewModel _viewModelEpac;
        public IBafangMotorBaseViewModel _viewModelRoad;
        public IBafangMotorBaseViewModel _viewModelOffRoad;

        protected virtual void UpdateModeVisuals() { }

        /// <summary>
        /// The base versions return null, so a subclass that does not override them leaves the mode
        /// slots null after a load or a read.
        /// </summary>
        protected virtual IBafangMotorBaseViewModel GetViewModel(BafangMotorExtractor extractor)
        {
            return null;
        }

        protected virtual IBafangMotorBaseViewModel GetViewModel(BafangModeExtractor extractor)
        {
            return null;
        }

        protected virtual Picker pickerMode { get; set; }

        /// <summary>
        /// Mode is stored in MySettings rather than on the page, so every page that reads MwMode
        /// sees the same selected mode.
        /// </summary>
        public RalteVanModes Mode
        {
            get { return MySettings.MwMode; }
            set { MySettings.MwMode = value; }
        }

        /// <summary>
        /// Any Mode other than Road or OffRoad falls back to the EPAC view model. The result may be
        /// null if that slot was never filled.
        /// </summary>
        public IBafangMotorBaseViewModel _selectedViewModel
        {
            get
            {
                var viewModel = _viewModelEpac;
                if (Mode == RalteVanModes.Road)
                {
                    viewModel = _viewModelRoad;
                }
                else if (Mode == RalteVanModes.OffRoad)
                {
                    viewModel = _viewModelOffRoad;
                }

                return viewModel;
            }
        }

        public void InitializePickerMode()
        {
            pickerMode.ItemsSource = Defs.RalteVanBafangModesList;
            // This indexes the list by the enum value, so the RalteVanModes values must line up
            // with the list positions.
            pickerMode.SelectedItem = Defs.RalteVanBafangModesList[(int)Mode];

            // Each call attaches the handler again, so calling this twice makes every selection
            // run the handler twice.
            pickerMode.SelectedIndexChanged += PickerMode_SelectedIndexChanged;
        }

        public void SetViewModel(IBafangMotorBaseViewModel model)
        {
            // Only the slot for the current Mode is replaced, and the other two modes keep their
            // view models.
            switch (Mode)
            {
                case RalteVanModes.EPAC:
                    _viewModelEpac = model;
                    break;
                case RalteVanModes.Road:
                    _viewModelRoad = model;
                    break;
                case RalteVanModes.OffRoad:
                    _viewModelOffRoad = model;
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This restores the picker from the stored Mode before the view models are rebuilt. If
            // the selection changes, the picker's handler also runs.
            pickerMode.SelectedItem = Defs.RalteVanBafangModesList[(int)Mode];

            LoadFromSettings();

            UpdateModeVisuals();
        }

        protected void SaveSettings(String modeText)
        {
	        IBafangMotorBaseViewModel viewModel = _selectedViewModel;

	        // The same frame is kept in two places: in memory under [modeText][TAG], and in the
	        // database under the Id "Bafang"+modeText+TAG. For example, modeText "Road" with TAG
	        // "Assist" gives the Id "BafangRoadAssist".
	        var settingsByte = new SettingsBytesDB
	        {
		        Id = "Bafang" + modeText + TAG,
		        Value = viewModel.getWriteFrame()
	        };
	        // Callers pass the Mode name, while LoadFromSettings reads with Text.EPAC, Text.ROAD
	        // and Text.OFFROAD. Saved frames are only read back if those constants equal the enum
	        // names.
	        MySettings.Default.BafangSettings[modeText][TAG] = viewModel.getWriteFrame();

	        App.DB_Settings.SaveSettingBytes(settingsByte);
        }

        protected void ReadSettings()
        {
            var message = "readBafang" + TAG + "DealerOnce";
	        Util.sendInfoLogMessage(message);

            // The read request is looked up by TAG+"Dealer". Its reply is handled by the
            // subscription for the event "Bafang"+TAG+"DealerRead".
            var request = Request.BafangRequestsRead[TAG + "Dealer"];

            Util.SendMessageOnce(request);
        }

        protected IBafangMotorBaseViewModel GetViewModel(byte[] settings)
        {
            // Wraps the raw bytes in an extractor and passes it to the virtual overload that the
            // subclass implements.
            var extractor = new BafangMotorExtractor(settings);
            return this.GetViewModel(extractor);
        }

        protected void LoadFromSettings()
        {
            var _settings = MySettings.Default.BafangSettings;

            var _bafangData = _settings[Text.EPAC][TAG];
            var _bafangDataNavMode = _settings[Text.ROAD][TAG];
            var _bafangDataOffRoadMode = _settings[Text.OFFROAD][TAG];

            Util.sendInfoLogMessage("Bafang" + TAG + " settings EPAC:" + Util.BytesToHexString(_bafangData) +
				", ROAD:" + Util.BytesToHexString(_bafangDataNavMode) +
				", OFFROAD:" + Util.BytesToHexString(_bafangDataOffRoadMode));

            // A null entry leaves that mode's current view model in place instead of clearing it.
            if (_bafangData != null)
            {
                _viewModelEpac = this.GetViewModel(_bafangData);
            }

            if (_bafangDataNavMode != null)
            {
                _viewModelRoad = this.GetViewModel(_bafangDataNavMode);
            }

            if (_bafangDataOffRoadMode != null)
            {
                _viewModelOffRoad = this.GetViewModel(_bafangDataOffRoadMode);
            }
        }

        protected async void InitializeProfilesButton_Pressed(object sender, EventArgs e)
        {
            // Asks the user to confirm first. On confirmation, both the EPAC display block and the
            // settings display block are requested together.
            var result = await DisplayAlert(LocalizationResourceManager.Instance["PopupWarningTitle"], LocalizationResourceManager.Instance["BafangInitializeSettings"], LocalizationResourceManager.Instance["PopupOkAction"], LocalizationResourceManager.Instance["PopupCancelAction"]);

            if (result == true)
            {
                Util.SendMessageOnce(new RequestModel[]
                {
                    Request.BafangDisplayEpacId27Read, Request.BafangDisplaySettingsId11Read
                });
            }
        }

        protected void StatusButton_Pressed(object sender, EventArgs e)
        {
            Util.BafangStatusPopUp(false);
        }

        protected void ReadDisplayButton_Pressed(object sender, EventArgs e)
        {
            var message = "readMode" + "Bafang" + Mode + "Once";
	        Util.sendInfoLogMessage(message);

            // EPAC has its own display request. Road and OffRoad share the Id11 settings request.
            if (Mode == RalteVanModes.EPAC)
            {
                Util.SendMessageOnce(new RequestModel[]
                {
                    Request.BafangDisplayEpacId27Read
                });
            }
            else
            {
                Util.SendMessageOnce(new RequestModel[]
                {
                    Request.BafangDisplaySettingsId11Read
                });
            }
        }

        protected void WriteDisplayButton_Pressed(object sender, EventArgs e)
        {
            var message = "writeMode" + "Bafang" + Mode + "Once";
	        Util.sendInfoLogMessage(message);

            // The write goes through BafangService rather than this page's frame, and it covers
            // the whole display block for the current mode.
            if (Mode == RalteVanModes.EPAC)
            {
                BafangService.WriteBafangEPACSettingsToDisplay();
            }
            else
            {
                BafangService.WriteBafangSettingsModesToDisplay();
            }
        }

        /// <summary>
        /// Indices must follow the order of RalteVanBafangModesList; an index outside 0 to 2 keeps
        /// the current Mode.
        /// </summary>
        void PickerMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (((Picker)sender).SelectedIndex)
            {
                case 0:
                    Mode = RalteVanModes.EPAC;
                    break;
                case 1:
                    Mode = RalteVanModes.Road;
                    break;
                case 2:
                    Mode = RalteVanModes.OffRoad;
                    break;
            }

            Util.sendInfoLogMessage("Mode selected is " + Mode);

            UpdateModeVisuals();
        }

        protected void ReadButton_Pressed(object sender, EventArgs e)
        {
            ReadSettings();
        }

        public RequestModel GetRequestModel()
        {
            RequestModel requestModel = new RequestModel();
            // The selected view model's write frame is wrapped in a pass-through frame. This
            // throws if no view model is selected for the current Mode.
            requestModel.Command = FrameHelper.GetPassThroughFrame(_selectedViewModel.getWriteFrame());
            // OnBafangWrite reads the status from byte index 1 of this three-byte reply.
            requestModel.ReceiveLength = 3;
            // This message type is the event name that SubscribeToMessages routes to
            // OnBafangWrite.
            requestModel.MessageType = "Bafang" + TAG + "DealerWrite";
            requestModel.ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT;

            return requestModel;
        }

        protected void WriteButton_Pressed(object sender, EventArgs e)
        {
            // A missing view model counts as invalid, so the alert then shows "ValidInputs =
            // False" and nothing is sent.
            var result = _selectedViewModel?.ValidInputs() ?? false;
            if (!result)
            {
                DisplayAlert("Alert", "ValidInputs = " + result, "OK");
                return;
            }

            Util.SendMessageOnce(GetRequestModel());
        }

        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[] {
                GetRequestModel()
            };
        }

        protected void SubscribeToMessages()
        {
            Log.Debug(TAG + " SubscribeToMessages " + TAG_ID);

            // Both display read-success messages re-run OnAppearing. That reloads the picker and
            // the view models from the updated settings.
            WeakReferenceMessenger.Default.Register<string>(this, async (r, e) =>
            {
                switch (e)
                {
                    case "BafangDisplaySettingsReadSuccess":
                    case "BafangDisplayEPACReadSuccess":
                        Log.Debug(TAG + " Received " + e + " message " + TAG_ID);

                        this.OnAppearing();
                        break;

                    case "UnsubscribeInBackground":
                        this.UnsubscribeToMessages();
                        break;
                }
            });

            // Only events built from this page's TAG are handled, so sibling pages with other TAGs
            // ignore each other's replies.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, m) =>
            {
                if (m.Event == "Bafang" + TAG + "DealerWrite")
                {
                    Log.Debug(TAG + " Received " + m.Event + " message with payload " + Util.BytesToHexString(m.ReadBytes) + " " + TAG_ID);

                    OnBafangWrite(m);
                }
                else if (m.Event == "Bafang" + TAG + "DealerRead")
                {
                    Log.Debug(TAG + " Received " + m.Event + " message with payload " + Util.BytesToHexString(m.ReadBytes) + " " + TAG_ID);

                    OnBafangRead(m);
                }
            });
        }

        void OnBafangRead(ByteArrayEventMessage message)
        {
            try
            {
                // Util.BafangMsgReceivedConfirmation turns the reply bytes into an extractor. The
                // matching GetViewModel overload is then chosen from that extractor's type.
                var extractor = Util.BafangMsgReceivedConfirmation(TAG, message.ReadBytes);

                var viewModel = GetViewModel(extractor);
                SetViewModel(viewModel);
                // This stores the new model under the current Mode, then saves it under the Mode
                // name and refreshes the visuals. If any step throws, the remaining steps are
                // skipped and a four-second error toast is shown instead.
                SaveSettings(Mode + "");
                UpdateModeVisuals();
            }
            catch (Exception ex)
            {
                Util.Toast("Bafang" + TAG + " dealer error " + ex.Message, 4000, true);
            }

            // A copy of LiveRequest is sent whether the read succeeded or failed.
            MessageService.SendOnce(LiveRequest.Clone());
        }

        void OnBafangWrite(ByteArrayEventMessage message)
        {
            // The status byte is looked up in the code table for this TAG, and unknown codes map
            // to Text.ERROR. For example, an unknown code 7 becomes Text.ERROR followed by " -
            // (7)". A known code other than OK instead gets Text.ERROR appended after it.
            var status = BafangDefinitions.BafangPagesErrorCodes[TAG].GetValueOrDefault(message.ReadBytes[1], Text.ERROR);
            var success = status == Text.OK;
            if (!success)
            {
                if (status == Text.ERROR)
                {
                    status = status + " - (" + ((int)message.ReadBytes[1]) + ")";
                }
                else
                {
                    status = status + " " + Text.ERROR;
                }
            }

            Util.Toast("Bafang " + TAG + " dealer write " + status, 2500, !success);

            Util.sendInfoLogMessage("Response received from write: " + Util.BytesToHexString(message.ReadBytes)
                + ", " + ((int)message.ReadBytes[1]) + " - " + status);

            // Settings are saved only after the motor confirms the write, so a failed write leaves
            // the stored frame unchanged.
            if (success)
            {
                SaveSettings(Mode + "");
            }

            MessageService.SendOnce(LiveRequest.Clone());
        }

        void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug(TAG + " Unsubscribed from messages " + TAG_ID);
        }

        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            // Returns a new empty dictionary on every call.
            return new Dictionary<RequestModel, byte[]>();
        }
    }
}
