/*
 * Plain container for the fields of a display-settings frame, with a field-by-field equality check
 * and a one-line text dump.
 */
namespace SydeLio.Models
{
    /// <summary>
    /// Each option is one byte; wheel circumference and the low level, high level and capacity of
    /// each of the three batteries are ushort.
    /// </summary>
    public class DisplaySettingsFrameModel
    {
        /// <summary>
        /// Identifies the frame; IsEqual ignores it and ToString prints it as two hex digits.
        /// </summary>
        public byte FrameDataId { get; set; }
        public byte Immobilizer { get; set; }
        public byte RoadRestrict { get; set; }
        public byte PreferredUnits { get; set; }
        public byte StartupKeepLightOn { get; set; }
        public byte BafangSwitchModeType { get; set; }
        public byte ResetTrip { get; set; }
        public byte StartupWithRoadMode { get; set; }
        public byte ModeBtnPressFunction { get; set; }
        public byte PowerOff { get; set; }

        public byte BatteryUsed { get; set; }
        public byte ModeLabels { get; set; }
        public byte AssistLevels { get; set; }
        public byte SecondaryUnit { get; set; }
        public byte DisplayMainScreenLayout { get; set; }

        public ushort WheelCircumference { get; set; }

        public byte MaxSpeedRoadMode { get; set; }
        public byte MaxSpeedOffRoadMode { get; set; }
        public byte ProtocolType { get; set; }
        /// <summary>
        /// Battery slots 1 to 3 here become keys 0 to 2 in DisplaySettingsModel.Batteries.
        /// </summary>
        public ushort LowLevelBattery1 { get; set; }
        public ushort HighLevelBattery1 { get; set; }
        public ushort CapacityBattery1 { get; set; }
        public ushort LowLevelBattery2 { get; set; }
        public ushort HighLevelBattery2 { get; set; }
        public ushort CapacityBattery2 { get; set; }

        public ushort LowLevelBattery3 { get; set; }
        public ushort HighLevelBattery3 { get; set; }
        public ushort CapacityBattery3 { get; set; }

        /// <summary>
        /// Returns false for null. Otherwise it returns true only if every settings field except
        /// FrameDataId matches, so two frames with different ids but equal settings compare equal.
        /// A new property must be added here to take part in the comparison.
        /// </summary>
        public bool IsEqual(DisplaySettingsFrameModel model)
        {
            return (model != null)
                && this.Immobilizer == model.Immobilizer
                && this.RoadRestrict == model.RoadRestrict
                && this.PreferredUnits == model.PreferredUnits
                && this.StartupKeepLightOn == model.StartupKeepLightOn
                && this.BafangSwitchModeType == model.BafangSwitchModeType
                && this.ResetTrip == model.ResetTrip
                && this.StartupWithRoadMode == model.StartupWithRoadMode
                && this.ModeBtnPressFunction == model.ModeBtnPressFunction
                && this.PowerOff == model.PowerOff
                && this.BatteryUsed == model.BatteryUsed
                && this.ModeLabels == model.ModeLabels
                && this.AssistLevels == model.AssistLevels
                && this.SecondaryUnit == model.SecondaryUnit
                && this.DisplayMainScreenLayout == model.DisplayMainScreenLayout
                && this.WheelCircumference == model.WheelCircumference
                && this.MaxSpeedRoadMode == model.MaxSpeedRoadMode
                && this.MaxSpeedOffRoadMode == model.MaxSpeedOffRoadMode
                && this.ProtocolType == model.ProtocolType
                && this.LowLevelBattery1 == model.LowLevelBattery1
                && this.HighLevelBattery1 == model.HighLevelBattery1
                && this.CapacityBattery1 == model.CapacityBattery1
                && this.LowLevelBattery2 == model.LowLevelBattery2
                && this.HighLevelBattery2 == model.HighLevelBattery2
                && this.CapacityBattery2 == model.CapacityBattery2
                && this.LowLevelBattery3 == model.LowLevelBattery3
                && this.HighLevelBattery3 == model.HighLevelBattery3
                && this.CapacityBattery3 == model.CapacityBattery3;
        }

        /// <summary>
        /// Placeholders 0 to 26 line up in order with the 27 arguments. Adding a field means adding
        /// both a placeholder and an argument, since a placeholder with no matching argument throws
        /// FormatException.
        /// </summary>
        public override string ToString()
        {
            return string.Format("DisplaySettings id{0:X2}: {1} - {2} - {3} - " +
                "{4} - {5} - {6} - {7} - {8} - {9} - " +
                "{10} - {11} - {12} - {13} - {14} - " +
                "{15} - {16} - {17} - {18} - {19} - " +
                "{20} - {21} - {22} - {23} - {24} - " +
                "{25} - {26}",           
            FrameDataId,
            Immobilizer, RoadRestrict, PreferredUnits, StartupKeepLightOn, BafangSwitchModeType,
            ResetTrip, StartupWithRoadMode, ModeBtnPressFunction, PowerOff, BatteryUsed,
            ModeLabels, AssistLevels, SecondaryUnit, WheelCircumference,
            MaxSpeedRoadMode, MaxSpeedOffRoadMode, ProtocolType,
            LowLevelBattery1, HighLevelBattery1, CapacityBattery1,
            LowLevelBattery2, HighLevelBattery2, CapacityBattery2,
            LowLevelBattery3, HighLevelBattery3, CapacityBattery3);
        }
    }
}
