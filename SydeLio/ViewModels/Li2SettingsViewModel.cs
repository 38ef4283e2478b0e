/*
 * Binds drive mode, startup acceleration and power sensitivity pickers, plus an under-voltage text
 * field, to one shared live settings model, and builds the write request from that model.
 * SetLiveModelFromBinary loads a received frame, refreshes every bound value and caches the raw
 * bytes. The under-voltage is held as text with one decimal. It is copied into the model's tenths
 * value only by GetLi2SettingsModel, which also clamps two other fields before encoding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;

namespace SydeLio.ViewModels
{
    public class Li2SettingsViewModel : BaseViewModel, IDisplayWriteModelGenerator
    {
        // Picker for DriveMode
        public List<PickerByte> DriveModePicker => Li2Definitions.Li2DriveModePickerList;

        /// <summary>
        /// Each picker getter looks up the entry whose Value equals the model's current value, and
        /// returns null when no entry matches.
        /// </summary>
        public PickerByte SelectedDriveMode
        {
            get => Li2Definitions.Li2DriveModePickerList
                .FirstOrDefault(p => p.Value == (byte)LiveModel.DriveMode);
            set => LiveModel.DriveMode = (Li2LiveModel.Li2DriveMode)value.Value;
        }


        public List<PickerByte> StartupAccelerationList => Li2Definitions.Li2StartupAccelerationList;
        public PickerByte SelectedStartupAcceleration
        {
            get => Li2Definitions.Li2StartupAccelerationList
                .FirstOrDefault(p => p.Value == LiveModel.AssistedStartStrength);
            set
            {
                LiveModel.AssistedStartStrength = value.Value;
                OnPropertyChanged(nameof(SelectedStartupAcceleration));
            }
        }
        public List<PickerByte> PowerSensitivityList => Li2Definitions.Li2PowerSensitivityList;
        public PickerByte SelectedPowerSensitivity
        {
            get => Li2Definitions.Li2PowerSensitivityList
                .FirstOrDefault(p => p.Value == LiveModel.PowerSensitivity);
            set
            {
                LiveModel.PowerSensitivity = value.Value;
                OnPropertyChanged(nameof(SelectedPowerSensitivity));
            }
        }


        
        public Li2LiveModel LiveModel { get; } = new Li2LiveModel();
        public bool IsEditable { get; set; } = true;

        public Li2SettingsViewModel()
        {
            // Assigns the entry that matches the model's current drive mode, so the model keeps
            // its value; UpdateScaledVoltage then fills the text from the model's starting
            // under-voltage.
            SelectedDriveMode = Li2Definitions.Li2DriveModePickerList
                .FirstOrDefault(p => p.Value == (byte)LiveModel.DriveMode);

            UpdateScaledVoltage();
        }
        public void SetLiveModelFromBinary(byte[] bytes)
        {
            LiveModel.FromBinaryFrame(bytes);
            // Model fields are changed in place, so the pickers and the text must be re-announced
            // for the view to reread them.
            OnPropertyChanged(nameof(LiveModel));
            OnPropertyChanged(nameof(SelectedDriveMode));
            OnPropertyChanged(nameof(SelectedStartupAcceleration));
            OnPropertyChanged(nameof(SelectedPowerSensitivity));
            UpdateScaledVoltage();

            // The raw input bytes are stored under the live-read key, not a re-encoded frame.
            DBCache.SaveSettings(DBKey.LI2_LIVE_READ, bytes);
        }

        /// <summary>
        /// Encodes the model as it stands; the clamps and the under-voltage text are applied only
        /// in GetLi2SettingsModel.
        /// </summary>
        public RequestModel[] GetDisplayWriteModels()
        {
            return new[] {RequestHelper.CloneRequest(Request.Li2LiveWrite, LiveModel.ToBinaryFrame(), false)};
        }

        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            return new Dictionary<RequestModel, byte[]>
            {
                { Request.Li2LiveWrite, LiveModel.ToBinaryFrame() }
            };
        }

        public byte[] GetLi2SettingsModel()
        {
            // Out-of-range entries are pulled to the nearest limit; for example, a duty cycle of
            // 1200 is sent as 1000.
            if (LiveModel.PWMDutyCycle < 0)
                LiveModel.PWMDutyCycle = 0;
            if (LiveModel.PWMDutyCycle > 1000)
                LiveModel.PWMDutyCycle = 1000;

            if (LiveModel.SpeedMeasuringMagnets < 1)
                LiveModel.SpeedMeasuringMagnets = 1;
            if (LiveModel.SpeedMeasuringMagnets > 46)
                LiveModel.SpeedMeasuringMagnets = 46;
            // Text that fails validation, including "" or "-", throws and is ignored here, so the
            // model keeps its previous under-voltage; "42.5" stores 425.
            try
            {
                LiveModel.UnderVoltagedV = ValidateVoltageCutoffDeviation(ScaledUnderVoltage);
            }
            catch (Exception)
            { }
            OnPropertyChanged(nameof(LiveModel));
            return LiveModel.ToBinaryFrame();
        }

        private string _scaledUnderVoltage;

        private short ValidateVoltageCutoffDeviation(string value)
        {
            // Parsing with invariant culture needs a point as the separator and throws on empty or
            // non-numeric text; callers use these exceptions as the rejection signal.
            var d = double.Parse(value, CultureInfo.InvariantCulture);
            if (d > 10000 || d < 0)
            {
                throw new Exception("Value outside boudaries");
            }
            var temp = d * 10;
            short val = (short)temp;
            // Allows one decimal only: 12.34 gives 123.4, which differs from its truncation 123,
            // so the method throws.
            if (temp - val != 0)
            {
                throw new Exception("Invalid decimals");
            }
            return val;
        }

        public string ScaledUnderVoltage
        {
            get => _scaledUnderVoltage;
            set
            {
                if (_scaledUnderVoltage == value)
                {
                    return;
                }

                try
                {
                    // The parsed result is discarded because only acceptance matters here; the
                    // model is updated later by GetLi2SettingsModel.
                    var val = ValidateVoltageCutoffDeviation(value);
                    _scaledUnderVoltage = value;
                    OnPropertyChanged(nameof(ScaledUnderVoltage));
                }
                catch
                {
                    // "" and "-" are kept as partial input. Any other rejected text leaves the old
                    // string in place, and the change event makes the view show it again.
                    if (value == "" || value == "-")
                    {
                        _scaledUnderVoltage = value;
                    }
                    OnPropertyChanged(nameof(ScaledUnderVoltage));
                }
            }
        }

        private void UpdateScaledVoltage()
        {
            // Sets the backing field directly to skip validation; 425 tenths becomes "42.5".
            _scaledUnderVoltage = string.Format(CultureInfo.InvariantCulture, "{0:F1}", LiveModel.UnderVoltagedV / 10.0f);
            OnPropertyChanged(nameof(ScaledUnderVoltage));
        }
    }
}
