/*
 * Holds and edits the settings of a CAN Bafang controller for a Xamarin.Forms view. There are two
 * 6011 settings models, road and off-road, chosen by OffRoadSelected, plus a basic-settings model
 * and a motor-version model. Commands send read requests through MessageService. The Receive
 * methods then parse each reply, store the raw bytes in DBCache and raise property notifications.
 * A 6011 write keeps a copy of what was sent, and the next valid 6011 read is compared with it. A
 * mismatch or a malformed frame asks the user whether to send a support dump. The profile
 * constructor fills the models from saved hex strings and turns editing off.
 */
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Models.CANBafang;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace SydeLio
{
    public class CANBafangViewModel : BaseViewModel
    {
        /// <summary>
        /// Both models start empty. The parameterless constructor fills them from the cache, while
        /// the profile constructor fills only the road model.
        /// </summary>
        private CANBafangSettings6011 _roadModel = new CANBafangSettings6011();
        private CANBafangSettings6011 _offroadModel = new CANBafangSettings6011();
        
        private CANBafangBasicSettingsModel _basicSettingsModel = new CANBafangBasicSettingsModel() 
        { 
            ThrottleLimited = false,
            PowerLimited = false
        };
        private CANBafangMotorVersionModel _motorVersionModel;
        private CANBafangUnknownFramesModel _unknownFramesModel;

        public CANBafangBasicSettingsModel BasicSettingsModel { get => _basicSettingsModel; set => SetProperty(ref _basicSettingsModel, value); }
        public CANBafangMotorVersionModel MotorVersionModel { get => _motorVersionModel; set => SetProperty(ref _motorVersionModel, value); }
        /// <summary>
        /// CurrentModel, and through it every value bound below, follows this flag. Setting it
        /// raises no change notification of its own.
        /// </summary>
        public bool OffRoadSelected { get; set; }

        /// <summary>
        /// Reads and writes go straight to the selected model, so the same edit lands in the road
        /// or the off-road data depending on OffRoadSelected.
        /// </summary>
        public ushort LowVoltageProtection { get => CurrentModel.UndervoltageV; 
            set
            {
                CurrentModel.UndervoltageV = value;
                OnPropertyChanged(nameof(LowVoltageProtection));
            }
        }
        public byte MaxCurrentLimit
        {
            get => CurrentModel.MaxCurrentFullBatteryA;
            set
            {
                CurrentModel.MaxCurrentFullBatteryA = value;
                OnPropertyChanged(nameof(MaxCurrentLimit));
            }
        }

        public bool IsWrite6011Enabled { get => _isWrite6011Enabled; set => SetProperty(ref _isWrite6011Enabled, value); }
        /// <summary>
        /// The motor version request is sent before the basic settings request.
        /// </summary>
        public ICommand ReadParamsCommand => new Command(ExecuteReadBasicSettings);
        private void ExecuteReadBasicSettings(object obj)
        {
            MessageService.SendOnce(Request.CANBafangMotorVersionRead);
            MessageService.SendOnce(Request.CANBafangBasicSettingsRead);
        }

        public ICommand WriteParamsCommand => new Command(ExecuteWriteBasicSettings);

        private void ExecuteWriteBasicSettings(object obj)
        {
            Util.SendRequestOnce(Request.CANBafangBasicSettingsWrite, BasicSettingsModel.ToBinaryFrame());
        }

        /// <summary>
        /// Each read builds nine new wrappers over CurrentModel's limit arrays, so edits made
        /// through them write directly into the selected model. Raising AssistLevels after a read
        /// rebuilds the rows.
        /// </summary>
        public ObservableCollection<CANBafangAssistLevel> AssistLevels => CANBafangAssistLevel.GetCollection(CurrentModel);
        public int AssistLevelsHeight => CANBafangAssistLevel.GetFullHeight();

        private CANBafangSettings6011 CurrentModel => OffRoadSelected ? _offroadModel : _roadModel;
        /// <summary>
        /// Copy of the last frame sent by WriteControllerCommand. While it is non-null, the next
        /// valid 6011 read is checked against it.
        /// </summary>
        private CANBafangSettings6011 _lastWritten6011;
        private bool _isWrite6011Enabled;

        public void Receive6011Data(byte[] readBytes)
        {
            // Only frames of exactly 64 bytes are accepted. For null or any other length, the user
            // is offered the dump and the model, the cache and the write check are all left
            // unchanged.
            if(readBytes == null || (readBytes.Length != 64)) 
            {
                // Marshalled to the main thread because SendCustomerDataDump shows a dialog.
                Device.BeginInvokeOnMainThread(SendCustomerDataDump);
                return;
            }
            IsWrite6011Enabled = true;

            var newFrame = new CANBafangSettings6011();
            newFrame.FromBinaryFrame(readBytes);
            // Compared with the type's != operator. On a mismatch the dump is offered, but the
            // received frame is still loaded below.
            if(_lastWritten6011 != null && _lastWritten6011 != newFrame)
            {
                // Failed write 6011
                Device.BeginInvokeOnMainThread(SendCustomerDataDump);
            }
            // Cleared whether or not the frame matched, so one write leads to at most one
            // comparison.
            _lastWritten6011 = null;
            CurrentModel.FromBinaryFrame(readBytes);
            // The frame goes into whichever model and cache key OffRoadSelected picks at the
            // moment the reply arrives.
            DBCache.SaveSettings(OffRoadSelected ? DBKey.CAN_BAFANG_6011_OFFROAD : DBKey.CAN_BAFANG_6011_ROAD, readBytes);
            OnPropertyChanged(nameof(AssistLevels));
            OnPropertyChanged(nameof(LowVoltageProtection));
            OnPropertyChanged(nameof(MaxCurrentLimit));
        }
        public ICommand WriteController { get; }
        public bool IsEditable { get; set; } = true;
        public ICommand ReadController { get; } = new Command(() => MessageService.SendOnce(Request.CANBafangSettings6011Read));
        public CANBafangViewModel()
        {
            // Restores the last cached frames so that values appear before the controller has been
            // read.
            _roadModel.FromBinaryFrame(DBCache.Get(DBKey.CAN_BAFANG_6011_ROAD));
            _offroadModel.FromBinaryFrame(DBCache.Get(DBKey.CAN_BAFANG_6011_OFFROAD));
            
            WriteController = new Command(() => WriteControllerCommand());
        }
        public CANBafangViewModel(SettingProfileListModel profile)
        {
            // The 6011 value is cut to its first 64 bytes. The other two values drop a 2-byte
            // prefix first, as the Receive methods do. A missing entry passes null to
            // FromBinaryFrame, and the off-road model is not loaded here.
            _roadModel.FromBinaryFrame(profile.settings_bytes.FirstOrDefault(s => s.name == "CANBafang6011Road")?.value?.HexBytes().Take(64).ToArray());
            _basicSettingsModel.FromBinaryFrame(profile.settings_bytes.FirstOrDefault(s => s.name == "CANBafangBasicSettings")?.value?.HexBytes().Skip(2).Take(40).ToArray());
            _motorVersionModel = new CANBafangMotorVersionModel();
            _motorVersionModel.FromBinaryFrame(profile.settings_bytes.FirstOrDefault(s => s.name == "CANBafangMotorVersion")?.value?.HexBytes()?.Skip(2)?.Take(79)?.ToArray());
            IsEditable = false;
        }
        private void WriteControllerCommand()
        {
            // The payload is three header bytes, then five fixed bytes, then the current model's
            // frame. With a 64-byte frame, for example, it is 3 + 5 + 64 = 72 bytes.
            var payload = new byte[] { 0x35, 0x45, 0x00 };
            payload = payload.Concat( new byte[] { 0x11, 0x60, 0x10, 0x05, 0x40 } ).ToArray();
            payload = payload.Concat( CurrentModel.ToBinaryFrame() ).ToArray();
            // The copy is made by a round trip through the binary frame, so later edits to
            // CurrentModel do not change what the next read is compared with.
            _lastWritten6011 = new CANBafangSettings6011();
            _lastWritten6011.FromBinaryFrame(CurrentModel.ToBinaryFrame());
            DBCache.SaveSettings(DBKey.CAN_BAFANG_6011_WRITE, _lastWritten6011.ToBinaryFrame());
            // ReceiveLength 0 means no reply is awaited. The outcome is checked later by a
            // separate 6011 read.
            RequestModel requestWrite = new RequestModel
            {
                Command = payload,
                ReceiveLength = 0, // no feedback for 6011 request
                MessageType = "RawCANBafangWrite",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            };
            MessageService.SendOnce(requestWrite);
        }

        /// <summary>
        /// The whole buffer, prefix included, is cached. Only the bytes after the first two are
        /// parsed into a fresh model, whose notification refreshes the bindings.
        /// </summary>
        public void ReceiveBasicSettings(byte[] readBytes)
        {
            DBCache.SaveSettings(DBKey.CAN_BAFANG_BASIC_SETTINGS, readBytes);
            _basicSettingsModel = new CANBafangBasicSettingsModel();
            _basicSettingsModel.FromBinaryFrame(readBytes.Skip(2).ToArray());
            OnPropertyChanged(nameof(BasicSettingsModel));
        }

        /// <summary>
        /// Same pattern as basic settings, but parsing is limited to the 79 bytes after the 2-byte
        /// prefix.
        /// </summary>
        internal void ReceiveMotorVersion(byte[] readBytes)
        {
            DBCache.SaveSettings(DBKey.CAN_BAFANG_MOTOR_VERSION, readBytes);
            _motorVersionModel = new CANBafangMotorVersionModel();
            _motorVersionModel.FromBinaryFrame(readBytes.Skip(2).Take(79).ToArray());
            OnPropertyChanged(nameof(MotorVersionModel));
        }
        /// <summary>
        /// Cached and parsed like the others, but no property notification is raised.
        /// </summary>
        internal void ReceiveUnknownFrames(byte[] readBytes)
        {
            DBCache.SaveSettings(DBKey.CAN_BAFANG_UNKNOWN_IDS, readBytes);
            _unknownFramesModel = new CANBafangUnknownFramesModel();
            _unknownFramesModel.FromBinaryFrame(readBytes.Skip(2).ToArray());
        }

        /// <summary>
        /// Follows a finished raw write with a 6011 read. Its reply reaches Receive6011Data and is
        /// checked against _lastWritten6011.
        /// </summary>
        internal void Raw6011WriteComplete()
        {
            MessageService.SendOnce(Request.CANBafangSettings6011Read);
        }

        /// <summary>
        /// One assist-level row. Current and Speed read and write slot index of the shared settings
        /// arrays, and their setters raise no notifications.
        /// </summary>
        public class CANBafangAssistLevel : BaseViewModel
        {
            private readonly int index;
            private CANBafangSettings6011 _settings;

            public string Label
            {
                get
                {
                    // Index 0 gives the resource key "Assist1", and index 8 gives "Assist9".
                    return LocalizationResourceManager.Instance[$"Assist{index+1}"];
                }
            }
            public byte Current
            {
                get
                {
                    return _settings.CurrentLimits[index];
                }
                set
                {
                    _settings.CurrentLimits[index] = value;
                }
            }
            public byte Speed
            {
                get
                {
                    return _settings.SpeedLimits[index];
                }
                set
                {
                    _settings.SpeedLimits[index] = value;
                }
            }
            
            public CANBafangAssistLevel(CANBafangSettings6011 settings, int i)
            {
                _settings = settings;
                this.index = i;
            }

            public static ObservableCollection<CANBafangAssistLevel> GetCollection(CANBafangSettings6011 settings)
            {
                var collection = new ObservableCollection<CANBafangAssistLevel>();
                // Builds nine levels, indices 0 to 8, so CurrentLimits and SpeedLimits need at
                // least nine entries.
                for(int i=0; i<9; i++)
                {
                    collection.Add(new CANBafangAssistLevel(settings, i));
                }
                return collection;
            }
            public static int GetFullHeight()
            {
                // A fixed height that does not depend on the row count.
                return 450;
            }
        }

        /// <summary>
        /// Asks for consent first. Only on agreement is an enquiry sent through
        /// CustomerSupportViewModel, with a fixed subject and "-" as its description.
        /// </summary>
        public async void SendCustomerDataDump()
        {
            var tx = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                AppResources.CollectCANBafangText,
                           AppResources.Info, AppResources.IAgree, AppResources.No);
            if (tx)
            {
                Log.Debug("Can send the data");
                var viewModel = new CustomerSupportViewModel(null);
                viewModel.EnquiryModel.Subject = "CANBafang debug dump";
                viewModel.EnquiryModel.Description = "-";
                await viewModel.SendEnquiry();
            }
        }
        internal void ConnectionLost()
        {
            // A lost connection offers the same dump dialog, marshalled to the main thread.
            Device.BeginInvokeOnMainThread(SendCustomerDataDump);
        }
    }
}
