/*
 * Serves as the abstract base for pages that show and edit one group of Bafang motor settings,
 * held as a road view model and an off-road view model. A page either shows given profile bytes
 * read-only (the byte-array constructor or InitializeFromProfile) or works live from the cached
 * bytes in MySettings, which it reloads each time it appears. Buttons send read or write requests
 * through MessageService. Replies come back as ByteArrayEventMessage events named "Bafang" + TAG +
 * "Read" or "Write"; these rebuild the view models, save them to settings and then send a live
 * request. Subclasses supply the view model for an extractor, the mode visuals and the upload
 * frame update, and must call SubscribeToMessages for replies to reach the page.
 */
using SydeLio.Messages;
using SydeLio.MessageExtractors;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Views;
using Xamarin.Forms;
using SydeLio.Models;


namespace SydeLio.Views
{
    public abstract class BafangMotorBasePage : ContentPage, IDisplayWriteModelGenerator
    {



        /// <summary>
        /// Read only while IsShowingProfiles is true; ToggleModeProfiles flips it to switch between
        /// the two shown profiles.
        /// </summary>
        public bool ShowOffRoadProfile;
        /// <summary>
        /// Set to true by InitializeFromProfile, and it is never reset here; while true,
        /// LoadFromSettings does nothing and the mode comes from ShowOffRoadProfile instead of the
        /// app flag.
        /// </summary>
        public bool IsShowingProfiles = false;
        public bool IsOffRoad
        {
            get
            {
                if(IsShowingProfiles)
                {
                    return ShowOffRoadProfile;
                }
                // In live view the page counts as off-road only when the app flag is set and
                // BafangSwitchMode is 1, so with switch mode 0 it always acts as road.
                return App.OffRoadMode && MySettings.Default.BafangSwitchMode == 1;
            }
        }
        public string ModeText
        {
            get { return IsOffRoad ? Utils.Texts.Text.OFFROAD : Utils.Texts.Text.ROAD; }
        }

        /// <summary>
        /// Dereferenced without a null check by UploadButton_Pressed and GetExpectedFrames, so a
        /// subclass has to assign it before either runs.
        /// </summary>
        protected DisplayedSettingBytes _settingBytes;
        protected DisplayedSettingBytes _settingBytesOffRoad;

        public IBafangMotorBaseViewModel _viewModelRoad;
        public IBafangMotorBaseViewModel _viewModelOffRoad;

        /// <summary>
        /// Follows IsOffRoad, so toggling ShowOffRoadProfile or App.OffRoadMode changes which model
        /// GetRequestModel and WriteButton_Pressed use.
        /// </summary>
        public IBafangMotorBaseViewModel _selectedViewModel
        {
            get { return IsOffRoad ? _viewModelOffRoad : _viewModelRoad; }
        }

        /// <summary>
        /// The key for Request.BafangRequestsRead, the BafangSettings cache, the error-code table
        /// and the event names matched in SubscribeToMessages; subclasses override it.
        /// </summary>
        protected virtual string TAG {get;set;} = "Base";
        /// <summary>
        /// A fresh value per instance, used only in debug logs to tell instances with the same TAG
        /// apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();


        public BafangMotorBasePage()
        {
            
        }
        /// <summary>
        /// Either array may be null, and a null array gives a null extractor for that mode.
        /// </summary>
        public BafangMotorBasePage(byte[] road, byte[] offRoad = null)
        {
            var roadExtractor = road != null ? new BafangMotorExtractor(road) : null;
            var offRoadExtractor = offRoad != null ? new BafangMotorExtractor(offRoad) : null;
            InitializeFromProfile(roadExtractor, offRoadExtractor);
        }

        protected abstract byte[] GetUpdatedDataFrame(byte[] inputFullRead);

        public bool ModeChangeAvailable {
            get {
                // In profile view a mode change is offered only when an off-road profile exists;
                // in live view it is offered only when switch mode is 1.
                return (IsShowingProfiles && _viewModelOffRoad != null) ||
                    (!IsShowingProfiles && MySettings.Default.BafangSwitchMode == 1);
            }
        }

        /// <summary>
        /// Marks both models read-only and binds the page to the selected one, which is the road
        /// model unless ShowOffRoadProfile was already set.
        /// </summary>
        public void InitializeFromProfile(BafangMotorExtractor road, BafangMotorExtractor offRoad = null)
        {
            IsShowingProfiles = true;
            _viewModelRoad = GetViewModel(road);
            _viewModelRoad.IsEditable = false;
            if(offRoad != null){
                _viewModelOffRoad = GetViewModel(offRoad);
                _viewModelOffRoad.IsEditable = false;
            }
            this.BindingContext = _selectedViewModel;
        }

        protected virtual void UpdateModeVisuals()
        {
        }
        /// <summary>
        /// The base returns null, so subclasses override this to build their own view model from
        /// the extractor.
        /// </summary>
        protected virtual IBafangMotorBaseViewModel GetViewModel(BafangMotorExtractor extractor){
            return null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loading comes first so that UpdateModeVisuals sees the freshly cached models.
            LoadFromSettings();
            UpdateModeVisuals();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
        }

        protected void SaveSettings(string modeText)
        {
            // Any text other than the OFFROAD text selects the road model.
            var selectedViewModel = modeText == Utils.Texts.Text.OFFROAD ? _viewModelOffRoad : _viewModelRoad;
            selectedViewModel.SaveSettings(modeText);
        }

        protected void ReadSettings()
        {
            Util.sendInfoLogMessage("readBafang" + TAG + "Once", nameof(ReadSettings));
            // The reply arrives later as the Read event and is handled in OnBafangRead.
            MessageService.SendOnce(Request.BafangRequestsRead[TAG]);
        }

        protected IBafangMotorBaseViewModel GetViewModel(byte[] settings)
        {
            return GetViewModel(new BafangMotorExtractor(settings));
        }
        protected void LoadFromSettings()
        {
            if(IsShowingProfiles)
            {
                return;
            }
            // A null cache entry for a mode leaves that mode's current view model in place.
            var roadInput = MySettings.Default.BafangSettings[Utils.Texts.Text.ROAD][TAG];
            var offRoadInput = MySettings.Default.BafangSettings[Utils.Texts.Text.OFFROAD][TAG];
            Util.sendInfoLogMessage("Bafang" + TAG + " cache settings Road:" + Util.BytesToHexString(roadInput) + " - OffRoad" + Util.BytesToHexString(offRoadInput));

            if(roadInput != null)
            {
                _viewModelRoad = GetViewModel(roadInput);
            }
            if(offRoadInput != null)
            {
                _viewModelOffRoad = GetViewModel(offRoadInput);
            }
        }

        protected async void InitializeProfilesButton_Pressed(object sender, EventArgs e)
        {
            var result = await DisplayAlert(
                LocalizationResourceManager.Instance["PopupWarningTitle"],
                LocalizationResourceManager.Instance["BafangInitializeSettings"],
                LocalizationResourceManager.Instance["PopupOkAction"],
                LocalizationResourceManager.Instance["PopupCancelAction"]
            );
            // Bafang initialization runs only after the user confirms the warning popup.
            if (result == true)
            {
                Util.InitializeBafang(true);
            }
        }

        protected void StatusButton_Pressed()
        {
            Util.BafangStatusPopUp(false);
        }

        protected void ReadButton_Pressed()
        {
            ReadSettings();
        }

        protected void ToggleModeProfiles()
        {
            ShowOffRoadProfile = !ShowOffRoadProfile;
            UpdateModeVisuals();
        }

        protected void ReadDisplayButton_Pressed(object sender, EventArgs e)
        {
            Util.sendInfoLogMessage("readModeBafang" + TAG + "Once", nameof(ReadDisplayButton_Pressed));
            MessageService.SendOnce(Request.BafangDisplaySettingsId11Read);
        }

        protected void ModeSelectorButton_Pressed(object sender, EventArgs e)
        {
            if(IsShowingProfiles)
            {
                ToggleModeProfiles();
                return;
            }
            // Any nonzero result stops the mode switch and opens the status popup instead.
            var bafangsettings = Util.LoadBafangSettingsModes(new[] { Utils.Texts.Text.ROAD, Utils.Texts.Text.OFFROAD });
            if (bafangsettings != 0)
            {
                Util.BafangStatusPopUp(true);
                return;
            }

            var modeselector = (Button)sender;
            // The target mode comes from the pressed button's current text: exactly the ROAD text
            // means road.
            var isRoad = modeselector.Text ==  Utils.Texts.Text.ROAD;

            Util.sendInfoLogMessage($"{"Bafang"}{TAG} modeselector_changed {modeselector.Text}  {isRoad}, {e.GetType()}");

            // When connected, the mode is written to the device and the visuals wait for the mode
            // messages handled in SubscribeToMessages; offline, only the local flag is flipped and
            // redrawn.
            if (Util.IsConnected)
            {
                Util.BafangWriteModeSettings(isRoad);
            }
            else
            {
                App.OffRoadMode = !App.OffRoadMode;
                UpdateModeVisuals();
            }
        }

        public RequestModel GetRequestModel()
        {
            return _selectedViewModel.GetRequestModel();
        }
        protected void WriteButton_Pressed()
        {

            // Invalid inputs stop the write before anything is logged or sent.
            if ( ! _selectedViewModel.ValidInputs())
            {
                return;
            }

            Util.sendInfoLogMessage($"{"Bafang"}{TAG}Write {_selectedViewModel.getWriteFrame()}");
            // The device reply comes back as the Write event and is handled in OnBafangWrite.
            MessageService.SendOnce(GetRequestModel());

        }

        protected async void UploadButton_Pressed()
        {
            var uploadArray = new List<SettingBytes>();
            // Display settings: the stored hex is decoded, updated by the subclass and wrapped
            // into the write request's command. Its first byte is then replaced before the CRC16
            // is added, so the checksum covers the changed byte. The result is uploaded under the
            // name BafangDisplayReadAll and copied back into _settingBytes.
            if (_settingBytes.name.Contains("BafangDisplay"))
            {
                var frame = _settingBytes.value.HexBytes();
                frame = GetUpdatedDataFrame(frame);

                var data = Request.BafangDisplaySettingsId11Write.CloneRequest(frame).Command;

                data[0] = 32;
                var crc16Frame = FrameHelper.GetFrameWithCRC16(data);
                var increaseBafangApiNumber = new SettingBytes(_settingBytes.id, "BafangDisplayReadAll", crc16Frame.HexStr());
                uploadArray.Add(increaseBafangApiNumber);
                _settingBytes.value = increaseBafangApiNumber.value;
            }
            else if (_settingBytesOffRoad != null)
            {
                // When off-road bytes exist, both profiles are uploaded as two records holding
                // each model's full write frame.
                _settingBytes.value = _viewModelRoad.getWriteFrame().ToArray().HexStr();
                uploadArray.Add(new SettingBytes(_settingBytes.id, _settingBytes.name, _settingBytes.value));
                _settingBytesOffRoad.value = _viewModelOffRoad.getWriteFrame().ToArray().HexStr();
                uploadArray.Add(new SettingBytes(_settingBytesOffRoad.id, _settingBytesOffRoad.name, _settingBytesOffRoad.value));

            }
            else
            {
                var selectedViewModel = IsOffRoad ? _viewModelOffRoad : _viewModelRoad;
                // A single record holds the selected model's write frame minus its first byte; a
                // 10-byte frame, for example, becomes 9 bytes, or 18 hex characters.
                _settingBytes.value = selectedViewModel.getWriteFrame().Skip(1).ToArray().HexStr();
                uploadArray.Add(new SettingBytes(_settingBytes.id, _settingBytes.name, _settingBytes.value));
            }

            // The local list entries for the four display names are refreshed only after the
            // upload call returns.
            await SelreVioApi.UpdateSettingBytes(uploadArray);
            _settingBytes.UpdateValueInListSetting("BafangDisplayAllBasic");
            _settingBytes.UpdateValueInListSetting("BafangDisplayAllPedal");
            _settingBytes.UpdateValueInListSetting("BafangDisplayAllThrottle");
            _settingBytes.UpdateValueInListSetting("BafangDisplayReadAll");
        }

        public RequestModel[] GetDisplayWriteModels()
        {
            return new[] { GetRequestModel() };   
        }

        /// <summary>
        /// Funcao da hora em que agente recebe a resposta do pacote de escrita
        /// </summary>
        private void OnBafangWrite(ByteArrayEventMessage message)
        {
            // The second byte of the reply is looked up in this page's error-code table, and an
            // unlisted code maps to the ERROR text.
            var stringResult = Utils.Definitions.BafangDefinitions.BafangPagesErrorCodes[TAG].GetValueOrDefault(message.ReadBytes[1], Utils.Texts.Text.ERROR);
            bool success = stringResult == Utils.Texts.Text.OK;

            // An unlisted code such as 7 gives the ERROR text followed by " - (7)", while a listed
            // non-OK code gets the ERROR text appended.
            if(!success && stringResult == Utils.Texts.Text.ERROR)
            {
                stringResult = $"{stringResult} - ({(int)message.ReadBytes[1]})";
            }else if(!success){
                stringResult = $"{stringResult} {Utils.Texts.Text.ERROR}";
            }
            Util.Toast("Bafang " + TAG + " write " + stringResult, 2500, !success);
            
            Util.sendInfoLogMessage($"Response received from write: {Util.BytesToHexString(message.ReadBytes)}, {(int)message.ReadBytes[1]} - {stringResult}");
            if (success)
            {
                // With switch mode 0 one setting serves both modes, so the off-road model is
                // rebuilt from the road write frame and both are saved; otherwise only the current
                // mode is saved.
                if(MySettings.Default.BafangSwitchMode == 0)
                {
                    _viewModelOffRoad = GetViewModel(_viewModelRoad.getWriteFrame());
                    SaveSettings(Utils.Texts.Text.ROAD);
                    SaveSettings(Utils.Texts.Text.OFFROAD);

                }else{
                    SaveSettings(ModeText);
                }
                BafangService.WriteBafangSettingsModesToDisplay();
            }

            // The live request is sent after every write reply, whether it succeeded or not.
            MessageService.SendOnce(RequestHelper.LiveRequest.Clone());
        }

        private void OnBafangRead(ByteArrayEventMessage message)
        {
            try
            {
                var extractor = Util.BafangMsgReceivedConfirmation(TAG, message.ReadBytes);
                // Takes the first-setup path when switch mode is 0 or either mode has no cached
                // bytes: both models are built from the same reply and both are saved.
                if(MySettings.Default.BafangSwitchMode == 0 ||
                    MySettings.Default.BafangSettings[Utils.Texts.Text.ROAD][TAG] == null ||
                    MySettings.Default.BafangSettings[Utils.Texts.Text.OFFROAD][TAG] == null)
                {
                    Util.sendInfoLogMessage("First time setup bafang basic");
                    _viewModelRoad = GetViewModel(extractor);
                    _viewModelOffRoad = GetViewModel(extractor);
                    SaveSettings(Utils.Texts.Text.ROAD);
                    SaveSettings(Utils.Texts.Text.OFFROAD);
                }
                else
                {
                    // Otherwise only the current mode's model is replaced and saved, and the other
                    // mode keeps its cached values.
                    var viewModelRead = GetViewModel(extractor);
                    if(ModeText == Utils.Texts.Text.OFFROAD)
                    {
                        _viewModelOffRoad = viewModelRead;
                    }else{
                        _viewModelRoad = viewModelRead;
                    }
                    SaveSettings(ModeText);
                }
                UpdateModeVisuals();
                
            }
            catch (Exception ex)
            {
                // A failure while parsing the reply is shown as a toast, and the live request
                // below is still sent.
                Util.Toast("Bafang" + TAG + " error " + ex.Message, 4000, true);
            }

            MessageService.SendOnce(RequestHelper.LiveRequest.Clone());
        }

        protected void SubscribeToMessages()
        {
            Log.Debug($"{TAG} SubscribeToMessages {TAG_ID}");
            // Registers string notifications from elsewhere in the app; only the five names in the
            // switch have any effect.
            WeakReferenceMessenger.Default.Register<string>(this, async (r, e) =>
            {
                if(e == "BafangDisplaySettingsReadSuccess" || e == "SwitchModeSucessfully" || e =="BafangSettingsInit" || e == "BafangSwitchModeUpdate")
                {
                    Log.Debug($"{TAG} Received {e} message {TAG_ID}");
                }
                switch (e)
                {
                    case "BafangDisplaySettingsReadSuccess":
                        {
                            // Runs OnAppearing again, which reloads the cached settings and
                            // redraws the mode visuals.
                            OnAppearing();
                            break;
                        }
                    case "SwitchModeSucessfully":
                        {
                            Util.sendInfoLogMessage("Bafang" + TAG + " SwitchModeSucessfully to " + ModeText + " msg received");
                            UpdateModeVisuals();
                            break;
                        }
                    case "BafangSettingsInit":
                        ReadSettings();
                        break;
                    case "BafangSwitchModeUpdate":
                        UpdateModeVisuals();
                        break;
                    case "UnsubscribeInBackground":{
                        UnsubscribeToMessages();
                        break;
                    }
                }
            });
            // Matches event names built from TAG, so each page reacts only to replies for its own
            // settings group.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, m) =>
            {
                if (m.Event == "Bafang" + TAG + "Write")
                {
                    Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                    OnBafangWrite(m);
                }
                else if (m.Event == "Bafang" + TAG + "Read")
                {
                    Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                    OnBafangRead(m);
                }
            });
        
        }

        private void UnsubscribeToMessages()
        {
            // The unsubscribe call is keyed by TAG.
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }

        /// <summary>
        /// Lists each read request with the bytes its reply should hold. The settings read expects
        /// the selected mode's write frame minus its first three bytes. A throttle page also
        /// expects the display settings read to match the stored hex minus its first two bytes.
        /// </summary>
        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            var viewModel = IsOffRoad ? _viewModelOffRoad : _viewModelRoad;
            var expectedForm = new Dictionary<RequestModel, byte[]>
            {
                { Request.BafangRequestsRead[TAG], viewModel.getWriteFrame().Skip(3).ToArray() },
            };
            if(_settingBytes.name == "BafangDisplayAllThrottle")
            {
                expectedForm.Add(Request.BafangDisplaySettingsId11Read, _settingBytes.value.HexBytes().Skip(2).ToArray());
            }
            
            return expectedForm;
        }
    }
}
