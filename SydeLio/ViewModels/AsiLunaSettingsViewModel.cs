/*
 * Lets the user view and edit ASI controller settings and send them to the device.
 * AsiLunaSettingsViewModel holds road and off-road settings for one screen: it validates both,
 * encodes each into a byte frame and sends one write request per mode. It also decodes read
 * replies and caches frames under a database key. AsiParameterSingleViewModel wraps one controller
 * parameter and keeps its raw, scaled, enum and bit views in step with the model value.
 * AsiParamBitFieldViewModel exposes up to sixteen bit flags of that value and writes changes back
 * through the parent's UpdateModelValue. Saving to flash is refused until a write from the same
 * parameter instance has completed.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using SydeLio.Models;
using SydeLio.Utils.DBCaches;
using SydeLio.MessageExtractors;
using Xamarin.Forms;
using SydeLio.Utils.Requests;
using System.Text.RegularExpressions;
using SydeLio.Messages;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Services;
using SydeLio.Languages;
using Frame = SydeLio.Utils.Frames.Frame;

namespace SydeLio.ViewModels
{
    class AsiLunaSettingsViewModel : SimpleBaseViewModel
    {
        private static string TAG = nameof(AsiLunaSettingsViewModel);
        public Command DisplayReadSettings { get; set; }
		public Command DisplayWriteSettings { get; set; }

		public bool IsEditable { get; set; } = true;

		/// <summary>
		/// Each byte array is decoded by its own extractor, which starts reading at offset, and the
		/// resulting models go to the model overload.
		/// </summary>
		public AsiLunaSettingsViewModel(byte[] dataRoad, byte[] dataOffRoad, int offset = 2)
			: this((new AsiLunaSettingsExtractor(dataRoad, offset)).Extract, (new AsiLunaSettingsExtractor(dataOffRoad, offset)).Extract)
		{
		}

		/// <summary>
		/// The chained constructor sets Road and OffRoad and wires the commands. This body then
		/// replaces Road and OffRoad with new instances built from the same models.
		/// </summary>
		public AsiLunaSettingsViewModel(AsiLunaSettingsModel dataRoad, AsiLunaSettingsModel dataOffRoad)
			: this(new AsiLunaSettingsModeViewModel(dataRoad), new AsiLunaSettingsModeViewModel(dataOffRoad))
        {
			Road = new AsiLunaSettingsModeViewModel(dataRoad);
			OffRoad = new AsiLunaSettingsModeViewModel(dataOffRoad);
		}

		public AsiLunaSettingsViewModel(AsiLunaSettingsModeViewModel dataRoad, AsiLunaSettingsModeViewModel dataOffRoad)
		{
			Road = dataRoad;
			OffRoad = dataOffRoad;
			DisplayReadSettings = new Command(() => ExecuteDisplayReadSettings());
			DisplayWriteSettings = new Command(() => ExecuteDisplayWriteSettings());
		}

		/// <summary>
		/// The write command works on both modes or on neither: one invalid field in either mode
		/// shows an alert and sends nothing.
		/// </summary>
		private void ExecuteDisplayWriteSettings()
		{
			Log.Debug();
			Util.sendInfoLogMessage(TAG + "WriteOnce");
			if (!ValidInputs)
            {
				UserDialogs.Instance.Alert(LocalizationResourceManager.Instance["PopupInvalidInputs"], LocalizationResourceManager.Instance["PopupErrorTitle"], LocalizationResourceManager.Instance["PopupOkAction"]);
				return;
            }
            // Road and off-road are sent as two separate one-shot requests, road first.
            Util.SendRequestOnce(Request.AsiLunaSettingsRoadWrite, getDataFrame(Road));
            Util.SendRequestOnce(Request.AsiLunaSettingsOffRoadWrite, getDataFrame(OffRoad));
        }

		private void ExecuteDisplayReadSettings()
		{
			Log.Debug();
			Util.sendInfoLogMessage(TAG + "ReadOnce");
			// Both read requests go out in a single call.
			Util.SendMessageOnce(Request.AsiLunaSettingsRoadRead, Request.AsiLunaSettingsOffRoadRead);
		}

		/// <summary>
		/// The field starts from the defaults in AsiDefinitions, so a binding has values before any
		/// constructor assigns Road.
		/// </summary>
		private AsiLunaSettingsModeViewModel _road = AsiDefinitions.LunaRoadDefault;
		public AsiLunaSettingsModeViewModel Road
        {
            get => _road;
            set => SetProperty(ref _road, value);
        }
		private AsiLunaSettingsModeViewModel _offRoad = AsiDefinitions.LunaOffRoadDefault;
		public AsiLunaSettingsModeViewModel OffRoad
		{
			get => _offRoad;
			set => SetProperty(ref _offRoad, value);
		}

		/// <summary>
		/// Each field must parse as its wire type and lie within a range: regen 0–50, field
		/// weakening 0–25, deadband 0.2–1.0, motoring 50–500, engine braking 0–75. Empty text,
		/// non-numeric text or out-of-type text throws inside the try, and the catch returns false.
		/// For example, "300" for regen fails byte.Parse and gives false. A deadband of "0.15"
		/// parses but is below 0.2, so it also gives false.
		/// </summary>
		public bool ValitdateMode(AsiLunaSettingsModeViewModel data)
        {
			bool ret = true;
			try
			{
				byte dummy8 = byte.Parse(data.MaxRegenBrakingTorque);
				dummy8 = byte.Parse(data.MaximumFieldWeakening);
				dummy8 = byte.Parse(data.EngineBrakingTorque);
				ushort dummy16 = ushort.Parse(data.PositiveMotoringTorque);
				double dummyDouble = double.Parse(data.TrottleDeadbandThreshold);
				if (byte.Parse(data.MaxRegenBrakingTorque) > 50 ||
				byte.Parse(data.MaximumFieldWeakening) > 25 ||
				double.Parse(data.TrottleDeadbandThreshold) > 1d ||
				double.Parse(data.TrottleDeadbandThreshold) < 0.2 ||
				ushort.Parse(data.PositiveMotoringTorque) > 500 ||
				ushort.Parse(data.PositiveMotoringTorque) < 50 ||
				byte.Parse(data.EngineBrakingTorque) < 0 ||
				byte.Parse(data.EngineBrakingTorque) > 75)
					ret = false;
			}
			catch
			{
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// True only when both Road and OffRoad pass ValitdateMode.
		/// </summary>
		public bool ValidInputs
		{ 
			get
			{
				if (ValitdateMode(Road) && ValitdateMode(OffRoad))
					return true;
				return false;
			}
		}

		/// <summary>
		/// Frame layout is one byte giving the parameter count, then the five parameters encoded by
		/// AddAsiParameterBytes, then zero bytes for the Reserved field's length. The append order
		/// sets the byte positions, so reordering these calls changes what the controller receives.
		/// </summary>
		public byte[] getDataFrame(AsiLunaSettingsModeViewModel data)
        {
			byte[] frame = new byte[] { Frame.AsiLunaSettingsGeneric.ParametersNumber.ValueByte};

			frame = frame.AddAsiParameterBytes(data.MaxRegenBrakingTorque, Frame.AsiLunaSettingsGeneric.MaxRegenBrakingTorque);
			frame = frame.AddAsiParameterBytes(data.MaximumFieldWeakening, Frame.AsiLunaSettingsGeneric.MaximumFieldWeakening);
			frame = frame.AddAsiParameterBytes(data.TrottleDeadbandThreshold, Frame.AsiLunaSettingsGeneric.TrottleDeadbandThreshold);
			frame = frame.AddAsiParameterBytes(data.PositiveMotoringTorque, Frame.AsiLunaSettingsGeneric.PositiveMotoringTorque);
			frame = frame.AddAsiParameterBytes(data.EngineBrakingTorque, Frame.AsiLunaSettingsGeneric.EngineBrakingTorque);

			byte[] reserved = new byte[Frame.AsiLunaSettingsGeneric.Reserved.LengthBytes];
			frame = Extension.ConcatArrays(new byte[][] { frame, reserved });

			return frame;
		}

		/// <summary>
		/// A reply whose CRC fails shows a failure toast and returns null, so callers must handle
		/// null. A valid reply is decoded from offset 2 into display strings. The cache then stores
		/// a frame re-encoded from those strings through getDataFrame, not the received bytes.
		/// </summary>
		public AsiLunaSettingsModeViewModel ExtractFromRead(ByteArrayEventMessage message, string dbKey)
        {
			bool isCrcValid = FrameHelper.CheckCRC16(message.ReadBytes, 2);

			Util.ToastResult(message.Event, isCrcValid);

			if (!isCrcValid)
				return null;

			var extractor = new AsiLunaSettingsExtractor(message.ReadBytes, 2);

			AsiLunaSettingsModeViewModel settingsViewModel = new AsiLunaSettingsModeViewModel(extractor.Extract);
			DBCache.SaveSettings(dbKey, getDataFrame(settingsViewModel));
			return settingsViewModel;
		}

		public void WriteConfirmationReceived(ByteArrayEventMessage message, AsiLunaSettingsModeViewModel model, string dbKey)
        {
			// A first reply byte of zero counts as acknowledgement. The toast and the hex log line
			// appear whether or not the write was acknowledged.
			bool writeResult = message.ReadBytes[0] == 0;

			Util.ToastResult(message.Event, writeResult);
			Util.sendInfoLogMessage($"{message.Event} response: {Util.BytesToHexString(message.ReadBytes)}");

			if (writeResult) //If write was acknowledged
				DBCache.SaveSettings(dbKey, getDataFrame(model));
		}
	}

	/// <summary>
	/// Maps the parent parameter's value to up to sixteen bool properties, Bit0 to Bit15, for
	/// checkbox binding.
	/// </summary>
	public class AsiParamBitFieldViewModel : BaseViewModel
	{
		AsiParameterSingleViewModel _parentVM;
		/// <summary>
		/// Set while RefreshFlags rebuilds the bits. Without it, each bit change during a refresh
		/// would call UpdateParam and write back a partly rebuilt value.
		/// </summary>
		bool _suppressPropertySet;
		bool[] _bits;

		public bool Bit0 { get { return _bits[0]; } set { SetProperty(ref _bits[0], value); UpdateParam(); } }

		public bool Bit1 { get { return _bits[1]; } set { SetProperty(ref _bits[1], value); UpdateParam(); } }

		public bool Bit2 { get { return _bits[2]; } set { SetProperty(ref _bits[2], value); UpdateParam(); } }

		public bool Bit3 { get { return _bits[3]; } set { SetProperty(ref _bits[3], value); UpdateParam(); } }

		public bool Bit4 { get { return _bits[4]; } set { SetProperty(ref _bits[4], value); UpdateParam(); } }

		public bool Bit5 { get { return _bits[5]; } set { SetProperty(ref _bits[5], value); UpdateParam(); } }

		public bool Bit6 { get { return _bits[6]; } set { SetProperty(ref _bits[6], value); UpdateParam(); } }

		public bool Bit7 { get { return _bits[7]; } set { SetProperty(ref _bits[7], value); UpdateParam(); } }

		public bool Bit8 { get { return _bits[8]; } set { SetProperty(ref _bits[8], value); UpdateParam(); } }

		public bool Bit9 { get { return _bits[9]; } set { SetProperty(ref _bits[9], value); UpdateParam(); } }

		public bool Bit10 { get { return _bits[10]; } set { SetProperty(ref _bits[10], value); UpdateParam(); } }

		public bool Bit11 { get { return _bits[11]; } set { SetProperty(ref _bits[11], value); UpdateParam(); } }

		public bool Bit12 { get { return _bits[12]; } set { SetProperty(ref _bits[12], value); UpdateParam(); } }

		public bool Bit13 { get { return _bits[13]; } set { SetProperty(ref _bits[13], value); UpdateParam(); } }

		public bool Bit14 { get { return _bits[14]; } set { SetProperty(ref _bits[14], value); UpdateParam(); } }

		public bool Bit15 { get { return _bits[15]; } set { SetProperty(ref _bits[15], value); UpdateParam(); } }

		/// <summary>
		/// An entry whose trimmed label matches "Bit &lt;n&gt; Reserved", such as "Bit 3 Reserved",
		/// is reported as disabled; every other label is enabled.
		/// </summary>
		public bool[] IsBitEnabled { get => _parentVM.Model.BitField
			.Select(b => !Regex.IsMatch(b.Trim(), @"^Bit\s\d{1,2}\sReserved$")).ToArray(); }

		/// <summary>
		/// Packs bit i into position i for each BitField entry. With Bit0 and Bit2 set, the value
		/// is 1 | 4 = 5. Setting Bit15 sets the sign bit of the short, so the value becomes
		/// negative.
		/// </summary>
		void UpdateParam()
		{
			if (_suppressPropertySet)
				return;

			short value = 0;

			for (int i = 0; i < _parentVM.Model.BitField.Length; ++i)
			{
				value |= (short)((_bits[i] ? 1 : 0) << i);
			}

			_parentVM.UpdateModelValue(value);
		}

		/// <summary>
		/// Allocates a fresh 16-element array, so bits at or past BitField.Length stay false. It
		/// raises a change notification for each bit it reads from the model value.
		/// </summary>
		internal void RefreshFlags()
		{
			_suppressPropertySet = true;
			_bits = new bool[16];

			for (int i = 0; i < _parentVM.Model.BitField.Length; ++i)
			{
				_bits[i] = (_parentVM.Model.Value & (1 << i)) != 0;
				OnPropertyChanged($"Bit{i}");
			}

			_suppressPropertySet = false;
		}

		/// <summary>
		/// RefreshFlags reads _parentVM.Model, so the parent must have its model assigned before it
		/// creates this object.
		/// </summary>
		public AsiParamBitFieldViewModel(AsiParameterSingleViewModel parentVM)
		{
			_parentVM = parentVM;
			RefreshFlags();
		}
	}

	public class AsiParameterSingleViewModel : BaseViewModel
	{
		public string Name { get => _model.Name; }

		public ushort Address { get => _model.Address;  }

		public string UnitString { get => _model.UnitString; }

		public string ValueBitField { get => _model.ValueBitField; }

		public string ValueBitFieldBinary { get => _model.ValueBitFieldBinary; }

		public string Description { get => _model.Description; }

		public bool HasBitField { get => _model.HasBitField; }

		public bool HasNoBitField { get => !_model.HasBitField; }

		public bool IsEnum { get => _model.IsEnum; }

		public bool IsScaled { get => _model.IsScaled; }

		string _rawValue;
		/// <summary>
		/// Accepts only empty text or text that parses as a short, so "40000" leaves the previous
		/// value. The change is raised in either case, so a bound entry redisplays the kept text.
		/// </summary>
		public string RawValue {
			get => _rawValue; 
			set
			{
				if (value == "" || short.TryParse(value, out short _))
					_rawValue = value;
				OnPropertyChanged();
			}
		}

		string _scaledValue;
		/// <summary>
		/// Same rule as RawValue, except the text must parse as a float.
		/// </summary>
		public string ScaledValue
		{
			get => _scaledValue;
			set
			{
				if (value == "" || float.TryParse(value, out float _))
					_scaledValue = value;
				OnPropertyChanged();
			}
		}

		public string[] Enums { get => _model.Enums; }

		/// <summary>
		/// After storing the chosen enum, the raw text is rebuilt from _model.Value so it shows the
		/// number that goes with the selection.
		/// </summary>
		public string SelectedEnum 
		{
			get => _model.SelectedEnum; 
			set 
			{
				_model.SelectedEnum = value;
				RawValue = $"{_model.Value}";
				OnPropertyChanged();
				OnPropertyChanged("RawValue");
			}
		}

		public ICommand ReadParameterCommand { get; set; }
		public ICommand WriteParameterCommand { get; set; }

		public AsiParameterModel Model { get => _model; }
		public AsiParamBitFieldViewModel BitFieldVM { get; }

		AsiParameterModel _model;
		AsiParametersListViewModel _mainVM;
		bool _successfulWrite;

		public AsiParameterSingleViewModel(AsiParameterModel model, AsiParametersListViewModel parentVM)
		{
			// _model must be assigned before BitFieldVM is created, because the bit field
			// constructor reads Model immediately.
			_model = new AsiParameterModel(model);
			_mainVM = parentVM;
			RawValue = $"{_model.Value}";
			ScaledValue = $"{_model.ScaledValue}";
			BitFieldVM = new AsiParamBitFieldViewModel(this);
			ReadParameterCommand = new Command(() => OnReadParameter());
			WriteParameterCommand = new Command(() => OnWriteParameter());
		}

		/// <summary>
		/// Reads one register at Address, retrying up to three times. On completion the value is
		/// taken from reply bytes 3 and 4 as a big-endian pair and pushed to the parameter list.
		/// </summary>
		private void OnReadParameter()
		{
			byte[] readFrame = MessageBuilders.AsiFrameBuilder.BuildMessageRead(Address, 1);
			var requestBuffer = new RequestsBuffer(RequestHelper.CloneRequest(Request.ForwardAsiRead, readFrame, true))
			{
				LoadingMessage = $"Asi Parameter {Address} Read",
				RetriesNumber = 3,
				PostAction = (_, reqBuffer) =>
				{
					Log.Debug($"ExecuteReadParamsFromController: {_?.liveReqest} {reqBuffer.HowManyCompleted}");
					Util.ToastResult($"Asi Parameter {Address} Read", reqBuffer.IsCompleted);
					if (reqBuffer.IsCompleted)
					{
						byte[] res = reqBuffer.Models[0].Result.ReceiveBytes;
						// Example: res[3] = 0x01 and res[4] = 0x2C give 256 + 44 = 300.
						UpdateModelValue((short)(res[3] * 256 + res[4]));
						_mainVM.UpdateParamValue(Address, _model.Value);
					}
				}
			};
			// For the AsiLuna protocol a password write is queued before the buffered request.
			if (MySettings.Default.MotorProtocol == (byte)Utils.Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendBulkOnce(requestBuffer);
		}

		void OnWriteParameter()
		{
			// The frame uses _model.Value, so text typed into RawValue or ScaledValue is sent only
			// after UpdateRawValue or UpdateScaledValue has applied it.
			byte[] frame = MessageBuilders.AsiFrameBuilder.BuildMessageWrite(Address, _model.Value);
			var requestBuffer = new RequestsBuffer(RequestHelper.CloneRequest(Request.ForwardAsiWrite, frame, true))
			{
				LoadingMessage = $"Asi Parameter {Address} Write",
				RetriesNumber = 3,
				PostAction = (_, reqBuffer) =>
				{
					// This runs whether or not the request completed; the list value and the
					// save-to-flash gate are updated only after a completed write.
					if (reqBuffer.IsCompleted)
					{
						_mainVM.UpdateParamValue(Address, _model.Value);
						_successfulWrite = true;
					}
					Util.ToastResult($"Asi Parameter {Address} Write", reqBuffer.IsCompleted);
				}
			};
			if (MySettings.Default.MotorProtocol == (byte)Utils.Enums.BikeProtocol.AsiLuna)
			{
				MessageService.SendOnce(Request.ForwardAsiPasswordLunaWrite);
			}
			MessageService.SendBulkOnce(requestBuffer);
		}

		/// <summary>
		/// This is the single path for pushing a value in from outside, used by a read reply and by
		/// bit changes. It refreshes both texts and the bit flags and notifies every derived
		/// property.
		/// </summary>
		public void UpdateModelValue(short paramVal)
		{
			_model.Value = paramVal;
			RawValue = $"{_model.Value}";
			ScaledValue = $"{_model.ScaledValue}";
			BitFieldVM.RefreshFlags();
			OnPropertyChanged("RawValue");
			OnPropertyChanged("ScaledValue");
			OnPropertyChanged("SelectedEnum");
			OnPropertyChanged("ValueBitField");
			OnPropertyChanged("ValueBitFieldBinary");
		}

		ICommand updateInListCommand;

		public ICommand UpdateInListCommand =>
			updateInListCommand ??= new Command(UpdateParameter);

		/// <summary>
		/// Copies the current value into the list view model and shows a saved toast; it sends
		/// nothing to the controller.
		/// </summary>
		void UpdateParameter()
		{
			_mainVM.UpdateParamValue(Address, _model.Value);
			Util.ToastResult(AppResources.Save, true);
		}

        /// <summary>
        /// Requires a completed write from this instance; the flag is only ever set to true, so it
        /// stays set for the object's lifetime. The user must then confirm the warning before the
        /// save-to-flash request is sent.
        /// </summary>
        async void ExecuteSaveToFlash()
        {
			if (!_successfulWrite)
            {
				Util.Toast(LocalizationResourceManager.Instance["ToastWriteSettingsFirst"]);
				return;
			}
			if (!await UserDialogs.Instance.ConfirmAsync(AppResources.AsiXmlWarningText, AppResources.Warning, AppResources.PopupOkAction, AppResources.PopupCancelAction))
            {
				Log.Debug("User rejected the warning for writing to controller");
				return;
			}
		
			MessageService.SendOnce(Request.ForwardAsiSaveToFlashWrite);
        }

		ICommand savePermanentlyCommand;

		public ICommand SavePermanentlyCommand =>
				savePermanentlyCommand ??= new Command(ExecuteSaveToFlash);

		/// <summary>
		/// Empty or unparsable text leaves the model unchanged. On success both texts are rewritten
		/// from the model, so the scaled text follows the new raw value.
		/// </summary>
		public void UpdateRawValue()
		{
			if (short.TryParse(RawValue, out short val))
			{
				_model.Value = val;
				RawValue = $"{_model.Value}";
				ScaledValue = $"{_model.ScaledValue}";
			}
		}

		/// <summary>
		/// After storing the scaled value, both texts are re-read from the model, so ScaledValue
		/// shows the value as the model holds it rather than exactly as typed.
		/// </summary>
		public void UpdateScaledValue()
		{
			if (float.TryParse(ScaledValue, out float val))
			{
				_model.ScaledValue = val;
				RawValue = $"{_model.Value}";
				ScaledValue = $"{_model.ScaledValue}";
			}
		}
	}

}
