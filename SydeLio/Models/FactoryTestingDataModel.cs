/*
 * Holds the readings and results of one device under factory test so a view can show them through
 * data binding, using SimpleBaseViewModel's SetProperty and OnPropertyChanged. Raw values such as
 * codes, voltage, temperature and connection state sit in backing fields. Each of their setters
 * also raises a change for the formatted string property computed from it, so bound labels refresh
 * without being assigned themselves. Plain auto-properties such as DeviceName or SerialNumber
 * raise no notification, so a view sees a new value in them only when it rebinds.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using SydeLio.ViewModels;
using System.Text.Json.Serialization;
using SydeLio.Utils.Definitions;
using System.Collections.Generic;

namespace SydeLio.Models
{
    public class FactoryTestingDataModel : SimpleBaseViewModel
    {
        public enum DeviceModuleStatus
        {
            Unknown=0,
            OK,
            Fail
        }
        public string DeviceName { get; set; }
        public string MACAddress { get; set; }
        /// <summary>
        /// Built on every read from ProtocolCode and the name Defs gives for it, so it holds no
        /// state of its own.
        /// </summary>
        public string ProtocolStr
        {
            get
            {
                return $"{ProtocolCode} - {Defs.GetProtocolName(ProtocolCode)}";
            }
        }
        /// <summary>
        /// Formats the code as uppercase hex and looks up its text in the table Defs returns for
        /// the current ProtocolCode, falling back to "Unknown"; e.g. code 26 with no entry gives
        /// "0x1A - Unknown".
        /// </summary>
        public string ErrorStr { 
            get { 
                return $"0x{ErrorCode:X} - {Defs.GetErrorCodes(ProtocolCode).GetValueOrDefault(ErrorCode, "Unknown")}"; 
            }
        }

        public int HardwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public int BuildType { get; set; }
        public string AppVersion { get; set; }

        private DeviceModuleStatus flashStatus;
        public DeviceModuleStatus FlashStatus
        {
            get { return flashStatus; }
            set { SetProperty(ref flashStatus, value); }
        }

        private DeviceModuleStatus exFlashStatus;
        public DeviceModuleStatus ExFlashStatus
        {
            get { return exFlashStatus; }
            set { SetProperty(ref exFlashStatus, value); }
        }

        private double _displayVoltage;
        public double DisplayVoltage
        {
            get
            {
                return _displayVoltage;
            }
            set
            {
                SetProperty(ref _displayVoltage, value);
                // DisplayVoltageStr has no setter, so it is announced here whenever the voltage is
                // assigned; without this a bound label keeps the old text.
                OnPropertyChanged(nameof(DisplayVoltageStr));
            }
        }
        private byte _errorCode;
        public byte ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                SetProperty(ref _errorCode, value);
                // ErrorStr is derived from this code, so listeners are told to read it again.
                OnPropertyChanged(nameof(ErrorStr));
            }
        }
        public string DisplayModel { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string DisplayTempStr
        {
            get
            {
                // e.g. DisplayTemp 25 gives "25°C".
                return $"{DisplayTemp}°C";
            }
        }
        private int _displayTemp;
        public int DisplayTemp
        {
            get
            {
                return _displayTemp;
            }
            set
            {
                SetProperty(ref _displayTemp , value);
                OnPropertyChanged(nameof(DisplayTempStr));
            }
        }
        public string DisplayVoltageStr
        {
            get
            {
                // Two decimals in the current culture, e.g. 12.3 becomes "12.30".
                return $"{DisplayVoltage:F2}";
            }
        }
        public string ConnectorType { get; set; }
        private byte _protocolCode;
        public byte ProtocolCode
        {
            get
            {
                return _protocolCode;
            }
            set
            {
                SetProperty(ref _protocolCode, value);
                OnPropertyChanged(nameof(ProtocolStr));
            }
        }
        private bool _connectionStatus;
        public bool ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                SetProperty(ref _connectionStatus, value);
                OnPropertyChanged(nameof(ConnectionStatusStr));
            }
        }
        public string ConnectionStatusStr
        {
            get
            {
                // Maps the flag to fixed English text, not a localized string.
                if (!ConnectionStatus)
                {
                    return "Not Connected";
                }
                else
                {
                    return "Connected";
                }
            }
        }
        public double VoltageFactor { get; set; }
        public double VoltageSource { get; set; }
        public string Remarks { get; set; }
        private int assistLevel;
        public int AssistLevel
        {
            get { return assistLevel; }
            set
            {
                // These setters assign the field directly and raise the notification on every
                // assignment, even when the value is unchanged.
                assistLevel = value;
                OnPropertyChanged(nameof(AssistLevel));
            }
        }
        private string runningMode;
        public string RunningMode
        {
            get { return runningMode; }
            set
            {
                runningMode = value;
                OnPropertyChanged(nameof(RunningMode));
            }
        }
        /// <summary>
        /// -1 is the value before any reading is assigned; LowestLight and HighestLight start the
        /// same way.
        /// </summary>
        private int lightSensorMv = -1;
        public int LightSensorMv
        {
            get
            {
                return lightSensorMv;
            }
            set
            {
                lightSensorMv = value;
                OnPropertyChanged(nameof(LightSensorMv));
            }
        }
        private int lowestLight = -1;
        public int LowestLight
        {
            get
            {
                return lowestLight;
            }
            set
            {
                lowestLight = value;
                OnPropertyChanged(nameof(LowestLight));
            }
        }
        private int highestLight = -1;
        public int HighestLight
        {
            get
            {
                return highestLight;
            }
            set
            {
                highestLight = value;
                OnPropertyChanged(nameof(HighestLight));
            }
        }
        public FactoryTestingDataModel():base()
        {
        }


    }
}
