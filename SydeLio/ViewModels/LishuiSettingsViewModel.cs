/*
 * Holds the editable Road and OffRoad configuration of a Lishui controller as bindable properties,
 * and packs it back into byte frames for writing and storing. The constructors turn four decoded
 * models (settings and live data for each mode) into picker selections and text fields. Text
 * setters validate each edit and keep the last accepted value. The frame builders parse the text
 * fields again and throw on empty or partial entries, so ValidInputs should be true before any
 * frame is built. getWriteFrame and StoreSettings both rebuild the four frames from the current
 * properties, and the voltage deviation sign is tracked per mode in a dictionary, separate from
 * the magnitude parsed out of the text.
 */
using System;
using System.Collections.Generic;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.MessageExtractors;
using SydeLio.Utils.Extensions;
using SydeLio.ViewModels;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.Utils.Frames;
using SydeLio.Utils.DBCaches;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// Duty cycle, voltage cutoff base and speed sensor magnet count exist once and go into both
    /// the Road and OffRoad settings frames; every other setting has a Road copy and an OffRoad
    /// copy.
    /// </summary>
    public class LishuiSettingsViewModel : SimpleBaseViewModel
    {
        public bool IsEditable { get; set; } = true;
        /// <summary>
        /// Picker item sources come straight from LishuiDefinitions, and the constructor looks up
        /// each Selected value in these same lists by the decoded byte.
        /// </summary>
        public IList<PickerByte> DutyCycleList => LishuiDefinitions.DutyCycleEntries;
        public IList<PickerByte> NoYesList => LishuiDefinitions.NoYesEntries;
        public IList<PickerByte> PASStartupAccelerationList => LishuiDefinitions.PASStartupAccelerationEntries;
        public IList<PickerByte> VoltageCutoffBaseList => LishuiDefinitions.VoltageCutoffBaseEntries;
        public IList<PickerByte> SpeedLimitList => LishuiDefinitions.SpeedLimitEntries;
        public IList<PickerByte> WheelSizeList => LishuiDefinitions.WheelSizeEntries;
        public IList<PickerByte> RunningStrategyList => LishuiDefinitions.RunningStrategyEntries;
        /// <summary>
        /// Sign flag per mode, keyed by "Road" or "OffRoad": 1 when the deviation is negative, 0
        /// otherwise. It is seeded from the decoded settings in the constructor, updated by the
        /// deviation setters, and written into its own bit field of settings byte 3.
        /// </summary>
        internal Dictionary<string, byte> VoltageCutoffDeviationSign = new Dictionary<string, byte>();
        /// <summary>
        /// Prefix for every log line written by the frame builders and StoreSettings.
        /// </summary>
        private static string TAG = "LishuiViewModel";

        private PickerByte selectedDutyCycle;
        public PickerByte SelectedDutyCycle
        {
            get { return selectedDutyCycle; }
            // Change notification fires only when a different item is assigned; every
            // picker-backed property below follows the same pattern.
            set { if (selectedDutyCycle != value) { selectedDutyCycle = value; OnPropertyChanged("SelectedDutyCycle"); } }
        }
        public string speedSensorMagnetsNumber;
        public string SpeedSensorMagnetsNumber
        {
            get { return speedSensorMagnetsNumber; }
            // Accepts only text that parses as a byte of 15 or less. A rejected entry leaves the
            // old value in place, except that an empty string is stored so the field can be
            // cleared while typing. OnPropertyChanged is still raised so the bound control
            // re-reads the kept value and drops the rejected keystroke.
            set
            {
                try
                {
                    // byte.Parse throws for non-numbers, negatives and values above 255, and the
                    // explicit throw adds the 0 to 15 limit, so every failure lands in the same
                    // catch.
                    if (byte.Parse(value) > 15) throw new Exception("Value outside of boudaries");
                }
                catch
                {
                    // Empty text is stored but fails byte.Parse in ValidInputs, so the form stays
                    // invalid until a number is entered.
                    if (value == "") speedSensorMagnetsNumber = value;
                    OnPropertyChanged("SpeedSensorMagnetsNumber");
                    return;
                }
                // Valid text is stored and announced only when it differs from the current value.
                if (speedSensorMagnetsNumber != value) { speedSensorMagnetsNumber = value; OnPropertyChanged("SpeedSensorMagnetsNumber"); }
            }
        }
        private PickerByte selectedVoltageCutoffBase;
        public PickerByte SelectedVoltageCutoffBase
        {
            get { return selectedVoltageCutoffBase; }
            set { if (selectedVoltageCutoffBase != value) { selectedVoltageCutoffBase = value; OnPropertyChanged("SelectedVoltageCutoffBase"); } }
        }

        private PickerByte selectedWheelSizeRoad;
        public PickerByte SelectedWheelSizeRoad
        {
            get { return selectedWheelSizeRoad; }
            set { if (selectedWheelSizeRoad != value) { selectedWheelSizeRoad = value; OnPropertyChanged("SelectedWheelSizeRoad"); } }
        }

        private PickerByte selectedWheelSizeOffRoad;
        public PickerByte SelectedWheelSizeOffRoad
        {
            get { return selectedWheelSizeOffRoad; }
            set { if (selectedWheelSizeOffRoad != value) { selectedWheelSizeOffRoad = value; OnPropertyChanged("SelectedWheelSizeOffRoad"); } }
        }
        public string assistPulseDelayRoad;
        public string AssistPulseDelayRoad
        {
            get { return assistPulseDelayRoad; }
            // Same accept-or-revert pattern as SpeedSensorMagnetsNumber, with
            // ValidateAssistPulseDelay limiting the value to 0 to 63.
            set { try { ValidateAssistPulseDelay(value); } catch { if (value == "") assistPulseDelayRoad = value; OnPropertyChanged("AssistPulseDelayRoad"); return; } if (assistPulseDelayRoad != value) { assistPulseDelayRoad = value; OnPropertyChanged("AssistPulseDelayRoad"); } }
        }
        public string pasGainRoad;
        public string PASGainRoad
        {
            get { return pasGainRoad; }
            // Only checks that the text parses as a byte, so PAS gain accepts 0 to 255; the parsed
            // value is discarded and the text itself is stored.
            set { try { byte temp=byte.Parse(value); } catch { if (value == "") pasGainRoad = value; OnPropertyChanged("PASGainRoad"); return; } if (pasGainRoad != value) { pasGainRoad = value; OnPropertyChanged("PASGainRoad"); } }
        }

        public string voltageCutoffDeviationRoad;
        public string VoltageCutoffDeviationRoad
        {
            get { return voltageCutoffDeviationRoad; }
            // Besides "", a lone "-" is kept on failure so a negative number can be typed one
            // character at a time; it still fails decimal.Parse in ValidInputs. The sign
            // dictionary is updated only after the text passes validation and differs from the
            // stored value, so typing "-1.5" sets the Road sign to 1.
            set { try { ValidateVoltageCutoffDeviation(value); } catch { if (value == "" || value == "-") voltageCutoffDeviationRoad = value; OnPropertyChanged("VoltageCutoffDeviationRoad"); return; } if (voltageCutoffDeviationRoad != value) { SetVoltageCutoffDeviationSign(value, "Road"); voltageCutoffDeviationRoad = value; OnPropertyChanged("VoltageCutoffDeviationRoad"); } }
        }

        public string currentLimitRoad;
        public string CurrentLimitRoad
        {
            get { return currentLimitRoad; }
            // ValidateCurrentLimit allows 0 to 31.5 in steps of 0.5, matching how the constructor
            // halves the stored byte.
            set { try { ValidateCurrentLimit(value); } catch { if (value == "") currentLimitRoad = value; OnPropertyChanged("CurrentLimitRoad"); return; } if (currentLimitRoad != value) { currentLimitRoad = value; OnPropertyChanged("CurrentLimitRoad"); } }
        }

        public string maximumPWMRoad;
        public string MaximumPWMRoad
        {
            get { return maximumPWMRoad; }
            // Maximum PWM only needs to parse as a byte, 0 to 255, and goes into live frame byte 0
            // unchanged.
            set { try { byte temp=byte.Parse(value); } catch { if (value == "") maximumPWMRoad = value; OnPropertyChanged("MaximumPWMRoad"); return; } if (maximumPWMRoad != value) { maximumPWMRoad = value; OnPropertyChanged("MaximumPWMRoad"); } }
        }

        private PickerByte selectedRunningStrategyRoad;
        public PickerByte SelectedRunningStrategyRoad
        {
            get { return selectedRunningStrategyRoad; }
            set { if (selectedRunningStrategyRoad != value) { selectedRunningStrategyRoad = value; OnPropertyChanged("SelectedRunningStrategyRoad"); } }
        }

        private PickerByte selectedThrottleLimitedByPASLevelRoad;
        public PickerByte SelectedThrottleLimitedByPASLevelRoad
        {
            get { return selectedThrottleLimitedByPASLevelRoad; }
            set { if (selectedThrottleLimitedByPASLevelRoad != value) { selectedThrottleLimitedByPASLevelRoad = value; OnPropertyChanged("SelectedThrottleLimitedByPASLevelRoad"); } }
        }

        private PickerByte selectedThrottleLimitedTo6KphRoad;
        public PickerByte SelectedThrottleLimitedTo6KphRoad
        {
            get { return selectedThrottleLimitedTo6KphRoad; }
            set { if (selectedThrottleLimitedTo6KphRoad != value) { selectedThrottleLimitedTo6KphRoad = value; OnPropertyChanged("SelectedThrottleLimitedTo6KphRoad"); } }
        }

        private PickerByte selectedPASStartupAccelerationRoad;
        public PickerByte SelectedPASStartupAccelerationRoad
        {
            get { return selectedPASStartupAccelerationRoad; }
            set { if (selectedPASStartupAccelerationRoad != value) { selectedPASStartupAccelerationRoad = value; OnPropertyChanged("SelectedPASStartupAccelerationRoad"); } }
        }

        private PickerByte selectedSpeedLimitRoad;
        public PickerByte SelectedSpeedLimitRoad
        {
            get { return selectedSpeedLimitRoad; }
            set { if (selectedSpeedLimitRoad != value) { selectedSpeedLimitRoad = value; OnPropertyChanged("SelectedSpeedLimitRoad"); } }
        }

        private PickerByte selectedLowBatteryVoltageRoad;
        public PickerByte SelectedLowBatteryVoltageRoad
        {
            get { return selectedLowBatteryVoltageRoad; }
            set { if (selectedLowBatteryVoltageRoad != value) { selectedLowBatteryVoltageRoad = value; OnPropertyChanged("SelectedLowBatteryVoltageRoad"); } }
        }

        private PickerByte selectedOverSpeedRoad;
        public PickerByte SelectedOverSpeedRoad
        {
            get { return selectedOverSpeedRoad; }
            set { if (selectedOverSpeedRoad != value) { selectedOverSpeedRoad = value; OnPropertyChanged("SelectedOverSpeedRoad"); } }
        }

        private PickerByte selectedCruiseRoad;
        public PickerByte SelectedCruiseRoad
        {
            get { return selectedCruiseRoad; }
            set { if (selectedCruiseRoad != value) { selectedCruiseRoad = value; OnPropertyChanged("SelectedCruiseRoad"); } }
        }

        #region OffRoad

        /// <summary>
        /// OffRoad fields mirror the Road ones and use the same validators; only the backing
        /// fields, notification names and the "OffRoad" sign key differ.
        /// </summary>
        public string assistPulseDelayOffRoad;
        public string AssistPulseDelayOffRoad
        {
            get { return assistPulseDelayOffRoad; }
            set { try { ValidateAssistPulseDelay(value); } catch { if (value == "") assistPulseDelayOffRoad = value; OnPropertyChanged("AssistPulseDelayOffRoad"); return; } if (assistPulseDelayOffRoad != value) { assistPulseDelayOffRoad = value; OnPropertyChanged("AssistPulseDelayOffRoad"); } }
        }
        public string pasGainOffRoad;
        public string PASGainOffRoad
        {
            get { return pasGainOffRoad; }
            set { try { byte temp=byte.Parse(value); } catch { if (value == "") pasGainOffRoad = value; OnPropertyChanged("PASGainOffRoad"); return; } if (pasGainOffRoad != value) { pasGainOffRoad = value; OnPropertyChanged("PASGainOffRoad"); } }
        }

        public string voltageCutoffDeviationOffRoad;
        public string VoltageCutoffDeviationOffRoad
        {
            get { return voltageCutoffDeviationOffRoad; }
            // Writes the "OffRoad" sign entry, which getLishuiSettingsOffRoadDataFrame reads for
            // byte 3.
            set { try { ValidateVoltageCutoffDeviation(value); } catch { if (value == "" || value == "-") voltageCutoffDeviationOffRoad = value; OnPropertyChanged("VoltageCutoffDeviationOffRoad"); return; } if (voltageCutoffDeviationOffRoad != value) { SetVoltageCutoffDeviationSign(value, "OffRoad"); voltageCutoffDeviationOffRoad = value; OnPropertyChanged("VoltageCutoffDeviationOffRoad"); } }
        }

        public string currentLimitOffRoad;
        public string CurrentLimitOffRoad
        {
            get { return currentLimitOffRoad; }
            set { try { ValidateCurrentLimit(value); } catch { if (value == "") currentLimitOffRoad = value; OnPropertyChanged("CurrentLimitOffRoad"); return; } if (currentLimitOffRoad != value) { currentLimitOffRoad = value; OnPropertyChanged("CurrentLimitOffRoad"); } }
        }

        public string maximumPWMOffRoad;
        public string MaximumPWMOffRoad
        {
            get { return maximumPWMOffRoad; }
            set { try { byte temp=byte.Parse(value); } catch { if (value == "") maximumPWMOffRoad = value; OnPropertyChanged("MaximumPWMOffRoad"); return; } if (maximumPWMOffRoad != value) { maximumPWMOffRoad = value; OnPropertyChanged("MaximumPWMOffRoad"); } }
        }

        private PickerByte selectedRunningStrategyOffRoad;
        public PickerByte SelectedRunningStrategyOffRoad
        {
            get { return selectedRunningStrategyOffRoad; }
            set { if (selectedRunningStrategyOffRoad != value) { selectedRunningStrategyOffRoad = value; OnPropertyChanged("SelectedRunningStrategyOffRoad"); } }
        }

        private PickerByte selectedThrottleLimitedByPASLevelOffRoad;
        public PickerByte SelectedThrottleLimitedByPASLevelOffRoad
        {
            get { return selectedThrottleLimitedByPASLevelOffRoad; }
            set { if (selectedThrottleLimitedByPASLevelOffRoad != value) { selectedThrottleLimitedByPASLevelOffRoad = value; OnPropertyChanged("SelectedThrottleLimitedByPASLevelOffRoad"); } }
        }

        private PickerByte selectedThrottleLimitedTo6KphOffRoad;
        public PickerByte SelectedThrottleLimitedTo6KphOffRoad
        {
            get { return selectedThrottleLimitedTo6KphOffRoad; }
            set { if (selectedThrottleLimitedTo6KphOffRoad != value) { selectedThrottleLimitedTo6KphOffRoad = value; OnPropertyChanged("SelectedThrottleLimitedTo6KphOffRoad"); } }
        }

        private PickerByte selectedPASStartupAccelerationOffRoad;
        public PickerByte SelectedPASStartupAccelerationOffRoad
        {
            get { return selectedPASStartupAccelerationOffRoad; }
            set { if (selectedPASStartupAccelerationOffRoad != value) { selectedPASStartupAccelerationOffRoad = value; OnPropertyChanged("SelectedPASStartupAccelerationOffRoad"); } }
        }

        private PickerByte selectedSpeedLimitOffRoad;
        public PickerByte SelectedSpeedLimitOffRoad
        {
            get { return selectedSpeedLimitOffRoad; }
            set { if (selectedSpeedLimitOffRoad != value) { selectedSpeedLimitOffRoad = value; OnPropertyChanged("SelectedSpeedLimitOffRoad"); } }
        }

        private PickerByte selectedLowBatteryVoltageOffRoad;
        public PickerByte SelectedLowBatteryVoltageOffRoad
        {
            get { return selectedLowBatteryVoltageOffRoad; }
            set { if (selectedLowBatteryVoltageOffRoad != value) { selectedLowBatteryVoltageOffRoad = value; OnPropertyChanged("SelectedLowBatteryVoltageOffRoad"); } }
        }

        private PickerByte selectedOverSpeedOffRoad;
        public PickerByte SelectedOverSpeedOffRoad
        {
            get { return selectedOverSpeedOffRoad; }
            set { if (selectedOverSpeedOffRoad != value) { selectedOverSpeedOffRoad = value; OnPropertyChanged("SelectedOverSpeedOffRoad"); } }
        }

        private PickerByte selectedCruiseOffRoad;
        public PickerByte SelectedCruiseOffRoad
        {
            get { return selectedCruiseOffRoad; }
            set { if (selectedCruiseOffRoad != value) { selectedCruiseOffRoad = value; OnPropertyChanged("SelectedCruiseOffRoad"); } }
        }
        #endregion

        /// <summary>
        /// True when every text field parses: as bytes for the integer fields and as decimals for
        /// voltage deviation and current limit. Ranges are not rechecked here because the setters
        /// only store validated text, an empty string, or "-" for the deviation fields. Those
        /// placeholders, and fields still null because a decoded value was rejected, make a parse
        /// throw and the result false.
        /// </summary>
        public bool ValidInputs
        {
            get
            {
                bool isValid = true;
                try
                {
                    // The parsed values are discarded; each line exists only for the exception it
                    // throws on bad text.
                    var value=byte.Parse(SpeedSensorMagnetsNumber);
                    value = byte.Parse(AssistPulseDelayRoad);
                    value = byte.Parse(PASGainRoad);
                    decimal valueDec = decimal.Parse(VoltageCutoffDeviationRoad);
                    valueDec = decimal.Parse(CurrentLimitRoad);
                    value = byte.Parse(MaximumPWMRoad);


                    value = byte.Parse(AssistPulseDelayOffRoad);
                    value = byte.Parse(PASGainOffRoad);
                    valueDec = decimal.Parse(VoltageCutoffDeviationOffRoad);
                    valueDec = decimal.Parse(CurrentLimitOffRoad);
                    value = byte.Parse(MaximumPWMOffRoad);
                }
                catch
                {
                    isValid = false;
                }
                return isValid;

            }
        }

        /// <summary>
        /// Decodes four raw byte arrays with the settings and live extractors, Road before OffRoad,
        /// and hands the resulting models to the model-based constructor.
        /// </summary>
        public LishuiSettingsViewModel(byte[] dataSettingsRoad, byte[] dataLiveRoad, byte[] dataSettingsOffRoad, byte[] dataLiveOffRoad) : this(new LishuiSettingsExtractor(dataSettingsRoad).Extract,
                new LishuiLiveExtractor(dataLiveRoad).Extract, new LishuiSettingsExtractor(dataSettingsOffRoad).Extract, new LishuiLiveExtractor(dataLiveOffRoad).Extract)
        { }

        /// <summary>
        /// Takes the four models already split out by a display settings extractor.
        /// </summary>
        public LishuiSettingsViewModel(LishuiDisplaySettingsExtractor extractor) : this(extractor.SettingsRoad, extractor.LiveRoad, extractor.SettingsOffRoad, extractor.LiveOffRoad)
        { }

        /// <summary>
        /// Fills every property through its public setter, so decoded values pass the same
        /// validation as user edits. A value outside a setter's range leaves that field null and
        /// ValidInputs false until the user corrects it.
        /// </summary>
        public LishuiSettingsViewModel(LishuiSettingsModel dataSettingsRoad, LishuiLiveModel dataLiveRoad, LishuiSettingsModel dataSettingsOffRoad, LishuiLiveModel dataLiveOffRoad)
        {
            // Duty cycle, voltage cutoff base and speed sensor magnets are read from the Road
            // settings only; the OffRoad model's copies of these fields are ignored.
            SelectedDutyCycle = LishuiDefinitions.DutyCycleEntries.GetFirstOrDefault(dataSettingsRoad.DutyCycle);
            SelectedVoltageCutoffBase = LishuiDefinitions.VoltageCutoffBaseEntries.GetFirstOrDefault(dataSettingsRoad.VoltageCutoffBase);
            SpeedSensorMagnetsNumber = dataSettingsRoad.SpeedSensorMagnets.ToString();

            SelectedRunningStrategyRoad = LishuiDefinitions.RunningStrategyEntries.GetFirstOrDefault(dataSettingsRoad.RunningStrategy);
            SelectedWheelSizeRoad = LishuiDefinitions.WheelSizeEntries.GetFirstOrDefault(dataSettingsRoad.WheelSize);
            SelectedThrottleLimitedByPASLevelRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataSettingsRoad.ThrottleLimitedByPAS);
            SelectedThrottleLimitedTo6KphRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataSettingsRoad.ThrottleLimitedTo6kph);
            SelectedPASStartupAccelerationRoad = LishuiDefinitions.PASStartupAccelerationEntries.GetFirstOrDefault(dataSettingsRoad.PASStartupAcceleration);
            SelectedSpeedLimitRoad = LishuiDefinitions.SpeedLimitEntries.GetFirstOrDefault(dataSettingsRoad.SpeedLimit);

            // The low battery, overspeed and cruise flags come from the live model and are looked
            // up in NoYesEntries like the throttle flags.
            SelectedLowBatteryVoltageRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataLiveRoad.LowBatteryVoltage);
            SelectedOverSpeedRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataLiveRoad.Overspeed);
            SelectedCruiseRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataLiveRoad.Cruise);

            AssistPulseDelayRoad = dataSettingsRoad.DelayStartMagnetsNumber.ToString();
            PASGainRoad = dataSettingsRoad.PASRation.ToString();
            // Seeds the Road sign from the decoded byte. When the deviation text below passes
            // validation, the setter sets the sign again from the "-" prefix, which
            // getVoltageDeviationStr adds for any nonzero sign, so both agree. If the text is
            // rejected, this seeded value remains.
            VoltageCutoffDeviationSign["Road"] = dataSettingsRoad.VoltageCutoffDeviationSign;
            VoltageCutoffDeviationRoad = getVoltageDeviationStr(dataSettingsRoad);
            // The stored byte counts half steps: a byte of 25 becomes "12.5", and GetCurrentLimit
            // doubles it back to 25 when the frame is built.
            CurrentLimitRoad = ((double)dataSettingsRoad.CurrentLimit / 2.0).ToString();
            // Maximum PWM comes from the live model, not the settings model.
            MaximumPWMRoad = dataLiveRoad.MaximumPWM.ToString();

            // OffRoad copies are filled the same way from the OffRoad models, using the "OffRoad"
            // sign key.
            SelectedRunningStrategyOffRoad = LishuiDefinitions.RunningStrategyEntries.GetFirstOrDefault(dataSettingsOffRoad.RunningStrategy);
            SelectedWheelSizeOffRoad = LishuiDefinitions.WheelSizeEntries.GetFirstOrDefault(dataSettingsOffRoad.WheelSize);
            SelectedThrottleLimitedByPASLevelOffRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataSettingsOffRoad.ThrottleLimitedByPAS);
            SelectedThrottleLimitedTo6KphOffRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataSettingsOffRoad.ThrottleLimitedTo6kph);
            SelectedPASStartupAccelerationOffRoad = LishuiDefinitions.PASStartupAccelerationEntries.GetFirstOrDefault(dataSettingsOffRoad.PASStartupAcceleration);
            SelectedSpeedLimitOffRoad = LishuiDefinitions.SpeedLimitEntries.GetFirstOrDefault(dataSettingsOffRoad.SpeedLimit);

            SelectedLowBatteryVoltageOffRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataLiveOffRoad.LowBatteryVoltage);
            SelectedOverSpeedOffRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataLiveOffRoad.Overspeed);
            SelectedCruiseOffRoad = LishuiDefinitions.NoYesEntries.GetFirstOrDefault(dataLiveOffRoad.Cruise);

            AssistPulseDelayOffRoad = dataSettingsOffRoad.DelayStartMagnetsNumber.ToString();
            PASGainOffRoad = dataSettingsOffRoad.PASRation.ToString();
            VoltageCutoffDeviationSign["OffRoad"] = dataSettingsOffRoad.VoltageCutoffDeviationSign;
            VoltageCutoffDeviationOffRoad = getVoltageDeviationStr(dataSettingsOffRoad);
            CurrentLimitOffRoad = ((double)dataSettingsOffRoad.CurrentLimit / 2.0).ToString();
            MaximumPWMOffRoad = dataLiveOffRoad.MaximumPWM.ToString();
        }

        /// <summary>
        /// Turns the stored deviation byte into tenths, with a leading "-" when the sign flag is
        /// nonzero. A deviation of 25 with sign 1 gives "-2.5"; with sign 0 it gives "2.5".
        /// </summary>
        internal string getVoltageDeviationStr(LishuiSettingsModel settings)
        {
            string value = ((double)settings.VoltageCutoffDeviation / 10.0).ToString();
            if (settings.VoltageCutoffDeviationSign != 0)
            {
                value = "-" + value;
            }
            return value;
        }

        /// <summary>
        /// Any "-" anywhere in the text marks the mode's deviation as negative (1); otherwise the
        /// flag is 0. The key must be "Road" or "OffRoad" to match what the frame builders read.
        /// </summary>
        internal void SetVoltageCutoffDeviationSign(string value, string mode)
        {
            if (value.Contains("-"))
                VoltageCutoffDeviationSign[mode] = 1;
            else
                VoltageCutoffDeviationSign[mode] = 0;
        }

        /// <summary>
        /// Throws unless the text is a decimal with a .00 or .50 fraction that lies from 0 to 31.5.
        /// "12.5" gives 1250 % 100 = 50 and 25 &lt;= 63, so it passes. "12.3" gives 30 and is
        /// rejected. "32" passes the decimals check, but 64 &gt; 63 fails the range.
        /// </summary>
        internal void ValidateCurrentLimit(string value)
        {
            decimal decValue = decimal.Parse(value);
            int currentDecimals = (int)(decValue * 100) % 100;
            if (currentDecimals != 50 && currentDecimals != 0) throw new Exception("Invalid decimals");
            if (decValue < 0 || decValue * 2.0M > 63.0M) throw new Exception("Invalid value");
        }
        /// <summary>
        /// Allows at most one decimal place, with values above -12.7 up to 12.7. "1.5" gives 150 %
        /// 10 = 0 and passes, and "1.25" gives 125 % 10 = 5 and is rejected. "-12.7" fails the
        /// lower bound while "12.7" passes.
        /// </summary>
        internal void ValidateVoltageCutoffDeviation(string value)
        {
            decimal decValue = decimal.Parse(value);
            int currentDecimals = (int)(decValue * 100) % 10;
            if (currentDecimals != 0) throw new Exception("Invalid decimals");
            if (decValue > 12.7M || decValue <= -12.7M) throw new Exception("Value outside boudaries");
        }
        /// <summary>
        /// byte.Parse rejects non-numbers and anything outside 0 to 255; the extra check narrows
        /// the delay to 0 to 63.
        /// </summary>
        internal void ValidateAssistPulseDelay(string value)
        {
            if (byte.Parse(value) > 63) throw new Exception("Value outside of boudaries");
        }

        /// <summary>
        /// Doubles the decimal text into the controller's byte, so "12.5" becomes 25. It expects
        /// text already accepted by ValidateCurrentLimit, so the product is a whole number that
        /// fits the byte.
        /// </summary>
        internal byte GetCurrentLimit(string value)
        {
            return (byte)(decimal.Parse(value) * 2.0M);
        }

        /// <summary>
        /// Drops the "-" and scales tenths to a byte, so "-2.5" becomes 25. The sign is carried
        /// separately through VoltageCutoffDeviationSign.
        /// </summary>
        internal byte GetVoltageCutoffDeviaton(string value)
        {
            return (byte)(decimal.Parse(value.Replace("-", "")) * 10.0M);
        }

        /// <summary>
        /// Builds the Road settings frame by OR-ing masked fields into fixed bytes. Bytes not
        /// assigned here, including byte 5 when the NewLishuiSettings feature is absent, stay zero
        /// from the allocation. Every text field is parsed again, so ValidInputs must be true first
        /// or a parse throws.
        /// </summary>
        public byte[] getLishuiSettingsRoadDataFrame()
        {
            byte[] sendDataBytes = new byte[MySettings.LISHUI_SETTINGS_MSG_LENGTH];
            // With the NewLishuiSettings feature, the running strategy moves to its own field in
            // byte 5 and its old slot in byte 0 gets 0. Otherwise the Road strategy goes into byte
            // 0 and byte 5 stays zero.
            byte runningStrategiesMask = FirmwareVersionUtils.IsFeatureCompatible("NewLishuiSettings") ? MaskByte(0, Frame.LishuiSettings.RunningStrategy) : MaskByte(this.SelectedRunningStrategyRoad.Value, Frame.LishuiSettings.RunningStrategy);
            // Duty cycle comes from the shared property, not a Road copy, so both settings frames
            // carry the same value.
            sendDataBytes[0] = (byte)(runningStrategiesMask | MaskByte(this.SelectedDutyCycle.Value, Frame.LishuiSettings.DutyCycle) | MaskByte(byte.Parse(this.AssistPulseDelayRoad), Frame.LishuiSettings.DelayStartMagnetsNumber));
            // PAS gain fills the whole byte, with no masking.
            sendDataBytes[1] = byte.Parse(this.PASGainRoad);
            // Speed sensor magnets, also shared between modes, sit in this byte with the throttle
            // flags and startup acceleration.
            sendDataBytes[2] = (byte)(MaskByte(this.SelectedThrottleLimitedByPASLevelRoad.Value, Frame.LishuiSettings.ThrottleLimitedByPAS)
                | MaskByte(this.SelectedThrottleLimitedTo6KphRoad.Value, Frame.LishuiSettings.ThrottleLimitedTo6kph)
                | MaskByte(this.SelectedPASStartupAccelerationRoad.Value, Frame.LishuiSettings.PASStartupAcceleration)
                | MaskByte(byte.Parse(this.SpeedSensorMagnetsNumber), Frame.LishuiSettings.SpeedSensorMagnets));
            // Sign and magnitude sit in separate fields of one byte: the sign comes from the
            // dictionary, and the magnitude comes from the text with "-" removed.
            sendDataBytes[3] = (byte)(MaskByte(this.VoltageCutoffDeviationSign["Road"], Frame.LishuiSettings.VoltageCutoffDeviationSign) | MaskByte(this.GetVoltageCutoffDeviaton(this.VoltageCutoffDeviationRoad), Frame.LishuiSettings.VoltageCutoffDeviation));
            // Current limit is sent doubled, so "12.5" goes out as 25 within its field.
            sendDataBytes[4] = (byte)(MaskByte(this.SelectedVoltageCutoffBase.Value, Frame.LishuiSettings.VoltageCutoffBase) | MaskByte(this.GetCurrentLimit(this.CurrentLimitRoad), Frame.LishuiSettings.CurrentLimit));
            if (FirmwareVersionUtils.IsFeatureCompatible("NewLishuiSettings"))
            {
                sendDataBytes[5] = MaskByte(this.SelectedRunningStrategyRoad.Value, Frame.LishuiSettings.RunningStrategyNew);
            }
            // Speed limit and wheel size are per-mode selections, unlike duty cycle and voltage
            // cutoff base above.
            sendDataBytes[6] = (byte)(MaskByte(this.SelectedSpeedLimitRoad.Value, Frame.LishuiSettings.SpeedLimit)
                | MaskByte(this.SelectedWheelSizeRoad.Value, Frame.LishuiSettings.WheelSize));

            // Logs the finished frame as hex before returning it; each call logs again, including
            // the calls made by StoreSettings.
            Util.sendInfoLogMessage(TAG + " Settings Road:" + Util.BytesToHexString(sendDataBytes));
            return sendDataBytes;
        }

        /// <summary>
        /// Same layout as the Road frame, reading the OffRoad fields and the "OffRoad" sign. Duty
        /// cycle, voltage cutoff base and speed sensor magnets are shared with Road.
        /// </summary>
        public byte[] getLishuiSettingsOffRoadDataFrame()
        {
            byte[] sendDataBytes = new byte[MySettings.LISHUI_SETTINGS_MSG_LENGTH];
            byte runningStrategiesMask = FirmwareVersionUtils.IsFeatureCompatible("NewLishuiSettings") ? MaskByte(0, Frame.LishuiSettings.RunningStrategy) : MaskByte(this.SelectedRunningStrategyOffRoad.Value, Frame.LishuiSettings.RunningStrategy);
            sendDataBytes[0] = (byte)(runningStrategiesMask | MaskByte(this.SelectedDutyCycle.Value, Frame.LishuiSettings.DutyCycle) | MaskByte(byte.Parse(this.AssistPulseDelayOffRoad), Frame.LishuiSettings.DelayStartMagnetsNumber));
            sendDataBytes[1] = byte.Parse(this.PASGainOffRoad);
            sendDataBytes[2] = (byte)(MaskByte(this.SelectedThrottleLimitedByPASLevelOffRoad.Value, Frame.LishuiSettings.ThrottleLimitedByPAS)
                | MaskByte(this.SelectedThrottleLimitedTo6KphOffRoad.Value, Frame.LishuiSettings.ThrottleLimitedTo6kph)
                | MaskByte(this.SelectedPASStartupAccelerationOffRoad.Value, Frame.LishuiSettings.PASStartupAcceleration)
                | MaskByte(byte.Parse(this.SpeedSensorMagnetsNumber), Frame.LishuiSettings.SpeedSensorMagnets));
            sendDataBytes[3] = (byte)(MaskByte(this.VoltageCutoffDeviationSign["OffRoad"], Frame.LishuiSettings.VoltageCutoffDeviationSign) | MaskByte(this.GetVoltageCutoffDeviaton(this.VoltageCutoffDeviationOffRoad), Frame.LishuiSettings.VoltageCutoffDeviation));
            sendDataBytes[4] = (byte)(MaskByte(this.SelectedVoltageCutoffBase.Value, Frame.LishuiSettings.VoltageCutoffBase) | MaskByte(this.GetCurrentLimit(this.CurrentLimitOffRoad), Frame.LishuiSettings.CurrentLimit));
            if (FirmwareVersionUtils.IsFeatureCompatible("NewLishuiSettings"))
            {
                sendDataBytes[5] = MaskByte(this.SelectedRunningStrategyOffRoad.Value, Frame.LishuiSettings.RunningStrategyNew);
            }
            sendDataBytes[6] = (byte)(MaskByte(this.SelectedSpeedLimitOffRoad.Value, Frame.LishuiSettings.SpeedLimit)
                | MaskByte(this.SelectedWheelSizeOffRoad.Value, Frame.LishuiSettings.WheelSize));

            Util.sendInfoLogMessage(TAG + " Settings OffRoad:" + Util.BytesToHexString(sendDataBytes));
            return sendDataBytes;
        }

        /// <summary>
        /// Byte 0 of the live frame is the maximum PWM as entered, and byte 1 packs the low
        /// battery, overspeed and cruise flags; any other bytes stay zero.
        /// </summary>
        public byte[] getLishuiLiveRoadDataFrame()
        {
            byte[] sendDataBytes = new byte[MySettings.LISHUI_LIVE_MSG_LENGHT];
            sendDataBytes[0] = byte.Parse(this.MaximumPWMRoad);
            sendDataBytes[1] = (byte)(MaskByte(this.SelectedLowBatteryVoltageRoad.Value, Frame.LishuiLive.LowBatteryVoltage)
                | MaskByte(this.SelectedOverSpeedRoad.Value, Frame.LishuiLive.Overspeed)
                | MaskByte(this.selectedCruiseRoad.Value, Frame.LishuiLive.Cruise));
            Util.sendInfoLogMessage(TAG + " Live Road:" + Util.BytesToHexString(sendDataBytes));
            return sendDataBytes;
        }

        /// <summary>
        /// Same live layout, filled from the OffRoad values.
        /// </summary>
        public byte[] getLishuiLiveOffRoadDataFrame()
        {
            byte[] sendDataBytes = new byte[MySettings.LISHUI_LIVE_MSG_LENGHT];
            sendDataBytes[0] = byte.Parse(this.MaximumPWMOffRoad);
            sendDataBytes[1] = (byte)(MaskByte(this.SelectedLowBatteryVoltageOffRoad.Value, Frame.LishuiLive.LowBatteryVoltage)
                | MaskByte(this.SelectedOverSpeedOffRoad.Value, Frame.LishuiLive.Overspeed)
                | MaskByte(this.SelectedCruiseOffRoad.Value, Frame.LishuiLive.Cruise));
            Util.sendInfoLogMessage(TAG + " Live OffRoad:" + Util.BytesToHexString(sendDataBytes));
            return sendDataBytes;
        }

        /// <summary>
        /// Builds all four frames and passes them to ConcatArrays in the order Road settings,
        /// OffRoad settings, Road live, OffRoad live. The build order only changes the log order;
        /// the array order fixes where each frame sits in the payload.
        /// </summary>
        public byte[] getWriteFrame()
        {
            var dataFrameSettingsRoad = getLishuiSettingsRoadDataFrame();
            var dataFrameLiveRoad = getLishuiLiveRoadDataFrame();
            var dataFrameSettingsOffRoad = getLishuiSettingsOffRoadDataFrame();
            var dataFrameLiveOffRoad = getLishuiLiveOffRoadDataFrame();
            return new byte[][] { dataFrameSettingsRoad, dataFrameSettingsOffRoad, dataFrameLiveRoad, dataFrameLiveOffRoad }.ConcatArrays();
        }

        /// <summary>
        /// Keeps the bits of value allowed by the item's mask and moves them to the field's
        /// position; the byte cast drops anything shifted above bit 7. With mask 0x03 and shift 4,
        /// value 6 keeps 2 (binary 10) and yields 0x20, so callers can OR several fields into one
        /// byte.
        /// </summary>
        private byte MaskByte(byte value, FrameItem frameItem)
        {
            return (byte)((value & frameItem.Mask) << frameItem.Shift);
        }

        /// <summary>
        /// Saves each of the four frames under its own DBKey, rebuilding them from the current
        /// properties, so the same preconditions as the frame builders apply.
        /// </summary>
        public void StoreSettings()
        {
            Util.sendInfoLogMessage(TAG + " Saving settings");
            DBCache.SaveSettings(DBKey.LISHUI_SETTINGS_ROAD, this.getLishuiSettingsRoadDataFrame());
            DBCache.SaveSettings(DBKey.LISHUI_SETTINGS_OFFROAD, this.getLishuiSettingsOffRoadDataFrame());
            DBCache.SaveSettings(DBKey.LISHUI_LIVE_ROAD, this.getLishuiLiveRoadDataFrame());
            DBCache.SaveSettings(DBKey.LISHUI_LIVE_OFFROAD, this.getLishuiLiveOffRoadDataFrame());
        }

        /// <summary>
        /// Passes the concatenated payload from getWriteFrame to Clone on the LishuiWriteV08
        /// request and returns the result.
        /// </summary>
        public RequestModel GetWriteRequest()
        {
            return Request.LishuiWriteV08.Clone(getWriteFrame());
        }

    }
}
