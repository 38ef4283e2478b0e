/*
 * Static lookup tables and preset values for reading and writing motor-controller settings as raw
 * bytes. They include picker lists that pair a stored byte with a display label, text defaults for
 * input fields, road and off-road presets for the Basic, Pedal and Throttle pages, and default
 * torque byte blocks. They also hold voltage-protection ranges, field layouts for a live status
 * frame, acknowledgement bytes and error-text tables. Every field is built by the static
 * initializer in textual order, so fields that index earlier lists depend on staying below them.
 * Several tables agree by value: the same page bytes and indexes appear as keys or entries in more
 * than one of them.
 */
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Utils.Texts;
using System;
using System.Collections.Generic;

namespace SydeLio.Utils.Definitions
{
    /// <summary>
    /// Every member is static, and the fields are public and writable, so a change to a list, array
    /// or preset object is seen by every caller for as long as the process runs.
    /// </summary>
    public static class BafangDefinitions
    {
        /// <summary>
        /// For the numeric entries the stored byte is twice the inch label, e.g. 32 → "16" and 60 →
        /// "30". "700C" is the only extra entry, with byte 55, placed between 54 ("27") and 56
        /// ("28").
        /// </summary>
        public static IList<PickerByte> BafangWheelDiameterEntries = new List<PickerByte>
        {
            new PickerByte(32, "16"),
            new PickerByte(34, "17"),
            new PickerByte(36, "18"),
            new PickerByte(38, "19"),
            new PickerByte(40, "20"),
            new PickerByte(42, "21"),
            new PickerByte(44, "22"),
            new PickerByte(46, "23"),
            new PickerByte(48, "24"),
            new PickerByte(50, "25"),
            new PickerByte(52, "26"),
            new PickerByte(54, "27"),
            new PickerByte(55, "700C"),
            new PickerByte(56, "28"),
            new PickerByte(58, "29"),
            new PickerByte(60, "30")
        };

        /// <summary>
        /// The labels are passed as delegates rather than as strings read once. The three bytes
        /// differ only in their top two bits: 0x00, 0x40 and 0x80.
        /// </summary>
        public static IList<PickerByte> BafangSpeedMeterModelEntries = new List<PickerByte>
        {
            new PickerByte(0x00, () => AppResources.ExternalWheelMeter),
            new PickerByte(0x40, () => AppResources.InternalMotorMeter),
            new PickerByte(0x80, () => AppResources.ByMotorPhase)
        };

        /// <summary>
        /// The 0x00 entry takes its label from AppResources through a delegate, while the sensor
        /// entries keep fixed labels. BafangPedalTypeDefault takes index 0, which is this 0x00
        /// entry.
        /// </summary>
        public static IList<PickerByte> BafangPedalTypeEntries = new List<PickerByte>
        {
            new PickerByte(0x00, () => AppResources.None),
            new PickerByte(0x01, "DH-Sensor-12"),
            new PickerByte(0x02, "BB-Sensor-32"),
            new PickerByte(0x03, "DoubleSignal-24")
        };

        /// <summary>
        /// The 0xFF entry sits at index 0, so BafangDesignatedAssistDefault resolves to "Display
        /// Command" rather than to level 0. Levels 0–9 follow in ascending order.
        /// </summary>
        public static IList<PickerByte> BafangDesignatedAssistEntries = new List<PickerByte>
        {
            new PickerByte(0xFF, "Display Command"),
            new PickerByte(0x00, "0"),
            new PickerByte(0x01, "1"),
            new PickerByte(0x02, "2"),
            new PickerByte(0x03, "3"),
            new PickerByte(0x04, "4"),
            new PickerByte(0x05, "5"),
            new PickerByte(0x06, "6"),
            new PickerByte(0x07, "7"),
            new PickerByte(0x08, "8"),
            new PickerByte(0x09, "9")
        };

        /// <summary>
        /// Holds 0xFF first, then one entry per whole value from 15 to 40, 27 entries in all. The
        /// default taken from index 0 is therefore the 0xFF "Display Command" entry, not 15.
        /// </summary>
        public static IList<PickerByte> BafangSpeedLimitEntries = new List<PickerByte>
        {
            new PickerByte(0xFF, "Display Command"),
            new PickerByte(15, "15"),
            new PickerByte(16, "16"),
            new PickerByte(17, "17"),
            new PickerByte(18, "18"),
            new PickerByte(19, "19"),
            new PickerByte(20, "20"),
            new PickerByte(21, "21"),
            new PickerByte(22, "22"),
            new PickerByte(23, "23"),
            new PickerByte(24, "24"),
            new PickerByte(25, "25"),
            new PickerByte(26, "26"),
            new PickerByte(27, "27"),
            new PickerByte(28, "28"),
            new PickerByte(29, "29"),
            new PickerByte(30, "30"),
            new PickerByte(31, "31"),
            new PickerByte(32, "32"),
            new PickerByte(33, "33"),
            new PickerByte(34, "34"),
            new PickerByte(35, "35"),
            new PickerByte(36, "36"),
            new PickerByte(37, "37"),
            new PickerByte(38, "38"),
            new PickerByte(39, "39"),
            new PickerByte(40, "40")
        };

        /// <summary>
        /// Unlike the assist and speed lists, this one has no 0xFF entry, so its index-0 default is
        /// mode 1.
        /// </summary>
        public static IList<PickerByte> BafangSlowStartModeEntries = new List<PickerByte>
        {
            new PickerByte(0x01, "1"),
            new PickerByte(0x02, "2"),
            new PickerByte(0x03, "3"),
            new PickerByte(0x04, "4"),
            new PickerByte(0x05, "5"),
            new PickerByte(0x06, "6"),
            new PickerByte(0x07, "7"),
            new PickerByte(0x08, "8"),
        };



        /// <summary>
        /// Values 10 through 80 follow a leading 0xFF "Undetermined" entry. The picker default is
        /// that 0xFF entry, while both pedal presets below set WorkMode to 10.
        /// </summary>
        public static IList<PickerByte> BafangWorkModeEntries = new List<PickerByte>
        {
            new PickerByte(0xFF, "Undetermined"),
            new PickerByte(10, "10"),
            new PickerByte(11, "11"),
            new PickerByte(12, "12"),
            new PickerByte(13, "13"),
            new PickerByte(14, "14"),
            new PickerByte(15, "15"),
            new PickerByte(16, "16"),
            new PickerByte(17, "17"),
            new PickerByte(18, "18"),
            new PickerByte(19, "19"),
            new PickerByte(20, "20"),
            new PickerByte(21, "21"),
            new PickerByte(22, "22"),
            new PickerByte(23, "23"),
            new PickerByte(24, "24"),
            new PickerByte(25, "25"),
            new PickerByte(26, "26"),
            new PickerByte(27, "27"),
            new PickerByte(28, "28"),
            new PickerByte(29, "29"),
            new PickerByte(30, "30"),
            new PickerByte(31, "31"),
            new PickerByte(32, "32"),
            new PickerByte(33, "33"),
            new PickerByte(34, "34"),
            new PickerByte(35, "35"),
            new PickerByte(36, "36"),
            new PickerByte(37, "37"),
            new PickerByte(38, "38"),
            new PickerByte(39, "39"),
            new PickerByte(40, "40"),
            new PickerByte(41, "41"),
            new PickerByte(42, "42"),
            new PickerByte(43, "43"),
            new PickerByte(44, "44"),
            new PickerByte(45, "45"),
            new PickerByte(46, "46"),
            new PickerByte(47, "47"),
            new PickerByte(48, "48"),
            new PickerByte(49, "49"),
            new PickerByte(50, "50"),
            new PickerByte(51, "51"),
            new PickerByte(52, "52"),
            new PickerByte(53, "53"),
            new PickerByte(54, "54"),
            new PickerByte(55, "55"),
            new PickerByte(56, "56"),
            new PickerByte(57, "57"),
            new PickerByte(58, "58"),
            new PickerByte(59, "59"),
            new PickerByte(60, "60"),
            new PickerByte(61, "61"),
            new PickerByte(62, "62"),
            new PickerByte(63, "63"),
            new PickerByte(64, "64"),
            new PickerByte(65, "65"),
            new PickerByte(66, "66"),
            new PickerByte(67, "67"),
            new PickerByte(68, "68"),
            new PickerByte(69, "69"),
            new PickerByte(70, "70"),
            new PickerByte(71, "71"),
            new PickerByte(72, "72"),
            new PickerByte(73, "73"),
            new PickerByte(74, "74"),
            new PickerByte(75, "75"),
            new PickerByte(76, "76"),
            new PickerByte(77, "77"),
            new PickerByte(78, "78"),
            new PickerByte(79, "79"),
            new PickerByte(80, "80"),
        };

        /// <summary>
        /// The localization indexer runs once, when the static initializer runs, so these labels
        /// keep the language active at that moment. The delegate-based lists above do not fix their
        /// text this way.
        /// </summary>
        public static IList<PickerByte> BafangThrottleModeEntries = new List<PickerByte>
        {
            new PickerByte(0x00, LocalizationResourceManager.Instance["Speed"]),
            new PickerByte(0x01, LocalizationResourceManager.Instance["Current"])
        };

        /// <summary>
        /// Number of bytes per torque voltage entry; TorqueVoltagesSize multiplies the voltage-name
        /// count by it.
        /// </summary>
        public static int TorqueVoltageSize = 2;

        /// <summary>
        /// Eleven names, so TorqueVoltagesSize is 11 × 2 = 22.
        /// </summary>
        public static IList<string> BafangTorqueVoltagesNames = new List<string>
        {
            "BaseVoltage", "ErrorVoltageMin", "ErrorVoltageMax", "DeltaVoltage0-5kg", "DeltaVoltage5-10kg",
            "DeltaVoltage10-15kg", "DeltaVoltage15-20kg", "DeltaVoltage20-30kg", "DeltaVoltage30-40kg",
            "DeltaVoltage40-50kg", "DeltaVoltage50-60kg"
        };

        /// <summary>
        /// Six speed names, each multiplied by TorqueSpeedValuesSize in TorqueSpeedsSize.
        /// </summary>
        public static IList<string> BafangTorqueSpeedsNames = new List<string>
        {
            "Speed0", "Speed20", "Speed40", "Speed60", "Speed80", "Speed100"
        };

        /// <summary>
        /// Eight value names per speed, which makes TorqueSpeedValuesSize 8.
        /// </summary>
        public static IList<string> BafangTorqueSpeedValuesNames = new List<string>
        {
            "Start", "Full", "Return", "MinCurrent", "MaxCurrent", "KeepCurrent", "CurDecay", "StartDegree"
        };

        /// <summary>
        /// These sizes are computed on every read from the current list counts, so adding a name to
        /// a list changes them at once. With the lists as shown they are 22, 8 and 6 × 8 = 48.
        /// </summary>
        public static int TorqueVoltagesSize => BafangTorqueVoltagesNames.Count * TorqueVoltageSize;
        public static int TorqueSpeedValuesSize => BafangTorqueSpeedValuesNames.Count;
        public static int TorqueSpeedsSize => BafangTorqueSpeedsNames.Count * TorqueSpeedValuesSize;

        /// <summary>
        /// Default torque-settings block of 71 bytes, handed to BafangMotorTorqueSettingsModel by
        /// BafangMotorTorqueSettingsModelDefault. 71 is 0x47, the key that maps to Text.OK under
        /// "TorqueSettings" in BafangPagesErrorCodes.
        /// </summary>
        public static byte[] BanfagTorqueBytes =
        {
            0x00, 0x00, 0x01, 0x2C, 0x11, 0xF8, 0x00, 0x96, 0x00, 0x96, 0x00, 0x96, 0x00, 0x96, 0x01, 0x2C, 0x01, 0x2C,
            0x01, 0x2C, 0x01, 0x2C, 0xFA, 0x0F, 0x32, 0x0C, 0x14, 0x64, 0x0A, 0x03, 0x01, 0x0C, 0x2D, 0x0A, 0x0F, 0x64,
            0x08, 0x03, 0x01, 0x09, 0x28, 0x07, 0x0A, 0x64, 0x06, 0x03, 0x01, 0x06, 0x23, 0x05, 0x0A, 0x64, 0x05, 0x03,
            0x01, 0x05, 0x1E, 0x04, 0x0A, 0x64, 0x04, 0x03, 0x01, 0x04, 0x19, 0x03, 0x0A, 0x64, 0x03, 0x03, 0x01
        };

        /// <summary>
        /// Nine-byte default block handed to BafangMotorTorqueLiveModel by
        /// BafangMotorTorqueLiveModelDefault.
        /// </summary>
        public static byte[] BanfagTorqueLiveBytes =
        {
            0x1B, 0x6D, 0x01, 0x00, 0x16, 0x00, 0x09, 0x04, 0xC1
        };

        /// <summary>
        /// Text defaults for numeric inputs, kept as strings. Several match the presets below: "41"
        /// and "25" equal the off-road LowBatteryProtect and LimitedCurrent, and "11" and "35"
        /// equal both throttle presets' start and end voltages.
        /// </summary>
        public static string BafangSpeedMeterSignalDefault = "1";
        public static string BafangLowBatteryProtectDefault = "41";
        public static string BafangLimitedCurrentDefault = "25";
        public static string BafangStartCurrentDefault = "5";
        public static string BafangStartupDegreeDefault = "5";
        public static string BafangTimeOfStopDefault = "5";
        public static string BafangCurrentDecayDefault = "5";
        public static string BafangStopDecayDefault = "5";
        public static string BafangKeepCurrentDefault = "5";
        public static string BafangThrottleStartVoltageDefault = "11";
        public static string BafangThrottleEndVoltageDefault = "35";
        /// <summary>
        /// Each picker default is the object at index 0 of its list, e.g. (32, "16") here. These
        /// lines must stay below the lists they read. Otherwise the list field is still null when
        /// the initializer reaches this line, and the type fails to initialize.
        /// </summary>
        public static PickerByte BafangWheelDiameterDefault = BafangWheelDiameterEntries[0];
        public static PickerByte BafangSpeedMeterModelDefault = BafangSpeedMeterModelEntries[0];
        public static PickerByte BafangPedalTypeDefault = BafangPedalTypeEntries[0];
        public static PickerByte BafangDesignatedAssistDefault = BafangDesignatedAssistEntries[0];
        public static PickerByte BafangSpeedLimitDefault = BafangSpeedLimitEntries[0];
        public static PickerByte BafangSlowStartModeDefault = BafangSlowStartModeEntries[0];
        public static PickerByte BafangWorkModeDefault = BafangWorkModeEntries[0];
        public static PickerByte BafangThrottleModeDefault = BafangThrottleModeEntries[0];

        /// <summary>
        /// An expression-bodied property, so each read builds a new model from BanfagTorqueBytes
        /// rather than returning one shared object as the preset fields do.
        /// </summary>
        public static BafangMotorTorqueSettingsModel BafangMotorTorqueSettingsModelDefault
            => new BafangMotorTorqueSettingsModel(BanfagTorqueBytes);

        /// <summary>
        /// Builds a new live model from BanfagTorqueLiveBytes on each read.
        /// </summary>
        public static BafangMotorTorqueLiveModel BafangMotorTorqueLiveModelDefault
            => new BafangMotorTorqueLiveModel(BanfagTorqueLiveBytes);

        /// <summary>
        /// Describes a battery voltage class and its protection window. A single nominal voltage is
        /// used when ReferenceVoltage is set; otherwise the two range properties give a span of
        /// nominal voltages.
        /// </summary>
        public struct BafangVoltageProtectionInterval
        {
            public int ReferenceVoltage { get; set; }
            public int ReferenceVoltageRangeLow { get; set; }
            public int ReferenceVoltageRangeHigh { get; set; }

            public int ProtectionIntervalLowV { get; set; }
            public int ProtectionIntervalHighV { get; set; }

            public override string ToString()
            {
                // ReferenceVoltage is 0 whenever the initializer leaves it unset, since a struct's
                // int defaults to 0. The range form is chosen in that case.
                if (ReferenceVoltage != 0)
                {
                    // Example: 24 with 18 and 22 gives "24V (18V - 22V)".
                    return $"{ReferenceVoltage}V ({ProtectionIntervalLowV}V - {ProtectionIntervalHighV}V)";
                }

                // Example: a range of 24–48 with 18 and 43 gives "24V-48V (18V - 43V)".
                return
                    $"{ReferenceVoltageRangeLow}V-{ReferenceVoltageRangeHigh}V ({ProtectionIntervalLowV}V - {ProtectionIntervalHighV}V)";
            }
        }

        /// <summary>
        /// The first four entries use a single nominal voltage; the last two leave ReferenceVoltage
        /// at 0 and set a range instead. The protection bounds of each range entry equal the lowest
        /// and highest bounds of the single-voltage entries it spans.
        /// </summary>
        public static List<BafangVoltageProtectionInterval> BafangVoltageProtectionDefinitions = new List<BafangVoltageProtectionInterval>
        {
            new BafangVoltageProtectionInterval{ReferenceVoltage = 24,ProtectionIntervalLowV = 18, ProtectionIntervalHighV = 22},
            new BafangVoltageProtectionInterval{ReferenceVoltage = 36,ProtectionIntervalLowV = 28, ProtectionIntervalHighV = 32},
            new BafangVoltageProtectionInterval{ReferenceVoltage = 48, ProtectionIntervalLowV = 38, ProtectionIntervalHighV = 43},
            new BafangVoltageProtectionInterval{ReferenceVoltage = 60,ProtectionIntervalLowV = 48, ProtectionIntervalHighV = 55},
            new BafangVoltageProtectionInterval{ReferenceVoltageRangeLow = 24, ReferenceVoltageRangeHigh = 48, ProtectionIntervalLowV = 18, ProtectionIntervalHighV = 43},
            new BafangVoltageProtectionInterval{ReferenceVoltageRangeLow = 24, ReferenceVoltageRangeHigh = 60, ProtectionIntervalLowV = 18, ProtectionIntervalHighV = 55},
        };

        /// <summary>
        /// Byte i labels entry i of BafangVoltageProtectionDefinitions. The label text is produced
        /// once at initialization, so later edits to the definitions list do not change it. This
        /// field must also stay below that list.
        /// </summary>
        public static IList<PickerByte> BafangVersionVoltage = new List<PickerByte>
        {
            new PickerByte((byte)0, BafangVoltageProtectionDefinitions[0].ToString()),
            new PickerByte((byte)1, BafangVoltageProtectionDefinitions[1].ToString()),
            new PickerByte((byte)2, BafangVoltageProtectionDefinitions[2].ToString()),
            new PickerByte((byte)3, BafangVoltageProtectionDefinitions[3].ToString()),
            new PickerByte((byte)4, BafangVoltageProtectionDefinitions[4].ToString()),
            new PickerByte((byte)5, BafangVoltageProtectionDefinitions[5].ToString()),
        };


        /// <summary>
        /// AssistLimitedCurrent and AssistLimitedSpeed hold ten entries each, one per level 0–9,
        /// matching the Assist0–Assist9 labels on the "Basic" error page. WheelDiameter 0x34 is 52,
        /// the byte listed as "26" in BafangWheelDiameterEntries.
        /// </summary>
        public static BafangMotorBasicModel MotorBasicRoadDefault = new BafangMotorBasicModel()
        {
            LowBatteryProtect = 42,
            LimitedCurrent = 23,
            AssistLimitedCurrent = new List<byte> { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90 },
            AssistLimitedSpeed = new List<byte> { 0, 100, 100, 100, 100, 100, 100, 100, 100, 100 },
            WheelDiameter = 0x34,
            SpeedMeterModel = 0x00,
            SpeedMeterSignal = 0x01,
        };

        /// <summary>
        /// Differs from the road preset only in LowBatteryProtect (41 vs 42), LimitedCurrent (25 vs
        /// 23) and the last assist current (100 vs 90).
        /// </summary>
        public static BafangMotorBasicModel MotorBasicOffRoadDefault = new BafangMotorBasicModel()
        {
            LowBatteryProtect = 41,
            LimitedCurrent = 25,
            AssistLimitedCurrent = new List<byte> { 0, 10, 20, 30, 40, 50, 60, 70, 80, 100 },
            AssistLimitedSpeed = new List<byte> { 0, 100, 100, 100, 100, 100, 100, 100, 100, 100 },
            WheelDiameter = 0x34,
            SpeedMeterModel = 0x00,
            SpeedMeterSignal = 0x01,
        };

        /// <summary>
        /// DesignatedAssist 0xFF is the "Display Command" entry of BafangDesignatedAssistEntries,
        /// and PedalType 3 is the "DoubleSignal-24" entry of BafangPedalTypeEntries.
        /// </summary>
        public static BafangMotorPedalModel MotorPedalRoadDefault = new BafangMotorPedalModel()
        {
            PedalType = 3,
            DesignatedAssist = 0xFF,
            SpeedLimit = 25,
            StartCurrent = 10,
            SlowStartMode = 6,
            StartupDegree = 20,
            WorkMode = 10,
            TimeOfStop = 25,
            CurrentDecay = 8,
            StopDecay = 20,
            KeepCurrent = 10,
        };

        /// <summary>
        /// Identical to the road pedal preset except DesignatedAssist, which is 0 rather than 0xFF.
        /// </summary>
        public static BafangMotorPedalModel MotorPedalOffRoadDefault = new BafangMotorPedalModel()
        {
            PedalType = 3,
            DesignatedAssist = 0,
            SpeedLimit = 25,
            StartCurrent = 10,
            SlowStartMode = 6,
            StartupDegree = 20,
            WorkMode = 10,
            TimeOfStop = 25,
            CurrentDecay = 8,
            StopDecay = 20,
            KeepCurrent = 10,
        };

        /// <summary>
        /// ThrottleMode 0 is the "Speed" entry of BafangThrottleModeEntries. DesignatedAssist 9 and
        /// SpeedLimit 25 are fixed values, not the 0xFF "Display Command" choice.
        /// </summary>
        public static BafangMotorThrottleModel MotorThrottleRoadDefault = new BafangMotorThrottleModel()
        {
            ThrottleEndVoltage = 35,
            ThrottleStartVoltage = 11,
            ThrottleMode = 0,
            DesignatedAssist = 9,
            SpeedLimit = 25,
            StartCurrent = 5
        };

        /// <summary>
        /// Compared with the road throttle preset, DesignatedAssist and SpeedLimit are set to 0xFF,
        /// the "Display Command" entries of their pickers, and StartCurrent rises from 5 to 10.
        /// </summary>
        public static BafangMotorThrottleModel MotorThrottleOffRoadDefault = new BafangMotorThrottleModel()
        {
            ThrottleEndVoltage = 35,
            ThrottleStartVoltage = 11,
            ThrottleMode = 0x00,
            DesignatedAssist = 0xFF,
            SpeedLimit = 0xFF,
            StartCurrent = 10,
        };

        /// <summary>
        /// Voltage 0x00 is the byte of the first BafangVersionVoltage entry. MaxCurrent 0x1E is 30.
        /// </summary>
        public static BafangMotorVersionModel MotorVersionDefault = new BafangMotorVersionModel()
        {
            Manufacturer = "HZXT",
            Model = "SZZ6",
            HwVersion = "1.1",
            FwVersion = "1.0.0.0",
            Voltage = 0x00,
            MaxCurrent = 0x1E
        };

        /// <summary>
        /// Field descriptors for a live status frame. The first argument runs 0, 2, 4, 6, 7, 8, 8,
        /// 9, 10, 11: it advances by 2 after the entries whose second argument is 16 and by 1 after
        /// those whose second argument is 8.
        /// </summary>
        public static class BafangMotorBasic
        {
            public static FrameItem Voltage = new FrameItem(0, 16, 0, 255, 1d, 0d);

            public static FrameItem Speed = new FrameItem(2, 16, 0, 255, 1d, 0d);

            public static FrameItem Current = new FrameItem(4, 16, 0, 255, 1d, 0d);

            public static FrameItem SpeedAge = new FrameItem(6, 8, 0, 255, 1d, 0d);

            public static FrameItem CurrentAge = new FrameItem(7, 8, 0, 255, 1d, 0d);

            /// <summary>
            /// AssistLevel and RoadMode share first argument 8 and second argument 4. They differ
            /// in the third argument (4 vs 0) and the fourth (255 vs 15).
            /// </summary>
            public static FrameItem AssistLevel = new FrameItem(8, 4, 4, 255, 1d, 0d);

            public static FrameItem RoadMode = new FrameItem(8, 4, 0, 15, 1d, 0d);

            public static FrameItem ErrorCode = new FrameItem(9, 8, 0, 255, 1d, 0d);

            public static FrameItem BatteryPercentage = new FrameItem(10, 8, 0, 255, 1d, 0d);

            /// <summary>
            /// The only descriptor with second argument 1; its third argument is 7.
            /// </summary>
            public static FrameItem Torch = new FrameItem(11, 1, 7, 255, 1d, 0d);
        }

        /// <summary>
        /// The keys 0x52, 0x53 and 0x54 are also the first bytes of the "Basic", "Pedal" and
        /// "Throttle" entries in SettingsValidAcks.
        /// </summary>
        public static Dictionary<byte, int> BafangDiffCrc = new Dictionary<byte, int>
        { { 0x51, 14 }, { 0x52, 22 }, { 0x53, 9 }, { 0x54, 4 }, { 0x55, 0 }, };

        /// <summary>
        /// In each entry the second byte equals the key that maps to Text.OK on the same page in
        /// BafangPagesErrorCodes: 0x18 for Basic, 0x0B for Pedal and 0x06 for Throttle.
        /// </summary>
        public static Dictionary<string, byte[]> SettingsValidAcks = new Dictionary<string, byte[]>
        {
            { "Basic", new byte[] { 0x52, 0x18, 0x6A } },
            { "Pedal", new byte[] { 0x53, 0x0B, 0x5E } },
            { "Throttle", new byte[] { 0x54, 0x06, 0x5A } }
        };

        /// <summary>
        /// Reading through the indexer with an unlisted byte, such as 0x02, throws
        /// KeyNotFoundException; TryGetValue avoids that.
        /// </summary>
        public static Dictionary<byte, string> BafangErrorCodes = new Dictionary<byte, string>()
        {
            { 0x01, "Normal" },
            { 0x03, "Brake ON" },
            { 0x04, "Throttle doesn’t go back( in the furthest position)" },
            { 0x05, "Throttle fault" },
            { 0x06, "Low voltage protection" },
            { 0x07, "Over voltage protection" },
            { 0x08, "Hall signal wires fault on the motor" },
            { 0x09, "Phase wire fault on the motor" },
            { 0x10, "Controller temperature is too high, and reaches the protection point" },
            { 0x11, "Temperature sensor inside controller fault" },
            { 0x12, "Current sensor fault" },
            { 0x13, "Temperature sensor inside battery fault" },
            { 0x14, "Temperature sensor inside the motor fault" },
            { 0x21, "Speed sensor fault" },
            { 0x22, "BMS communication fault" },
            { 0x23, "Light fault" },
            { 0x24, "Light sensor fault" },
            { 0x25, "Torque sensor torque signal fault" },
            { 0x26, "Torque sensor speed signal fault" },
            { 0x30, "Communication fault" }
        };

        /// <summary>
        /// Maps a page name and a byte to the label of the setting at that position. On each page
        /// the highest key maps to Text.OK instead of a setting name. "TorqueSettings" reuses the
        /// six "Throttle" labels, and its Text.OK key is 0x47, the byte length of
        /// BanfagTorqueBytes.
        /// </summary>
        public static Dictionary<string, Dictionary<byte, string>> BafangPagesErrorCodes =
            new Dictionary<string, Dictionary<byte, string>>
            {
                {
                    "Basic", new Dictionary<byte, string>
                    {
                        { 0x00, "Low Battery Protect (V)" },
                        { 0x01, "Limited Current (A)" },
                        { 0x02, "Limit Current Assist0" },
                        { 0x03, "Limit Speed Assist0" },
                        { 0x04, "Limit Current Assist1" },
                        { 0x05, "Limit Speed Assist1" },
                        { 0x06, "Limit Current Assist2" },
                        { 0x07, "Limit Speed Assist2" },
                        { 0x08, "Limit Current Assist3" },
                        { 0x09, "Limit Speed Assist3" },
                        { 0x0A, "Limit Current Assist4" },
                        { 0x0B, "Limit Speed Assist4" },
                        { 0x0C, "Limit Current Assist5" },
                        { 0x0D, "Limit Speed Assist5" },
                        { 0x0E, "Limit Current Assist6" },
                        { 0x0F, "Limit Speed Assist6" },
                        { 0x10, "Limit Current Assist7" },
                        { 0x11, "Limit Speed Assist7" },
                        { 0x12, "Limit Current Assist8" },
                        { 0x13, "Limit Speed Assist8" },
                        { 0x14, "Limit Current Assist9" },
                        { 0x15, "Limit Speed Assist9" },
                        { 0x16, "Speedmeter Model" },
                        { 0x17, "Speedmeter Signal" },
                        { 0x18, Text.OK },
                    }
                },
                {
                    "Pedal", new Dictionary<byte, string>
                    {
                        { 0x00, "Pedal Type" },
                        { 0x01, "Designated Assist" },
                        { 0x02, "Speed Limit" },
                        { 0x03, "Start current (%)" },
                        { 0x04, "Slow-Start Mode" },
                        { 0x05, "Startup Degree (Signal No.)" },
                        { 0x06, "Work Mode" },
                        { 0x07, "Time of Stop" },
                        { 0x08, "Current Decay" },
                        { 0x09, "Stop Decay" },
                        { 0x0A, "Keep Current (%)" },
                        { 0x0B, Text.OK },
                    }
                },
                {
                    "Throttle", new Dictionary<byte, string>
                    {
                        { 0x00, "Start Voltage (*100mv)" },
                        { 0x01, "End Voltage (*100mv)" },
                        { 0x02, "Throttle mode" },
                        { 0x03, "Designated Assist" },
                        { 0x04, "Speed Limit" },
                        { 0x05, "Start Current (%)" },
                        { 0x06, Text.OK },
                    }
                },
                {
                    "TorqueSettings", new Dictionary<byte, string>
                    {
                        { 0x00, "Start Voltage (*100mv)" },
                        { 0x01, "End Voltage (*100mv)" },
                        { 0x02, "Throttle mode" },
                        { 0x03, "Designated Assist" },
                        { 0x04, "Speed Limit" },
                        { 0x05, "Start Current (%)" },
                        { 0x47, Text.OK },
                    }
                },
            };

        /// <summary>
        /// Each page array starts with 0x16, followed by the same two bytes that open that page's
        /// SettingsValidAcks entry.
        /// </summary>
        public static Dictionary<string, byte[]> UnrestrictedMWRoadDefaults = new Dictionary<string, byte[]>()
        {
            {
                "Basic", new byte[]
                {
                    0x16,
                    0x52, 0x18, 0x29, 0x1E, 0x00, 0x0A, 0x14, 0x19, 0x1E, 0x23, 0x32, 0x37, 0x3C, 0x41, 0x00,
                    0x64, 0x64, 0x64, 0x64, 0x64, 0x64, 0x64, 0x64, 0x64, 0x34, 0x01, 0xC8,
                }
            },
            {
                "Pedal", new byte[]
                {
                    0x16,
                    0x53, 0x0B, 0x02, 0xFF, 0xFF, 0x03, 0x05, 0x04, 0x0A, 0x14, 0x04, 0x00, 0x1E, 0xAA
                }
            },
            {
                "Throttle", new byte[]
                {
                    0x16,
                    0x54, 0x06, 0x0B, 0x23, 0x00, 0x09, 0xFF, 0x03, 0x93
                }
            }
        };

        /// <summary>
        /// The "Pedal" and "Throttle" arrays match the road set byte for byte, but they are
        /// separate array objects. Only the "Basic" array differs.
        /// </summary>
        public static Dictionary<string, byte[]> UnrestrictedMWOffRoadDefaults = new Dictionary<string, byte[]>()
        {
            {
                "Basic", new byte[]
                {
                    0x16,
                    0x52, 0x18, 0x29, 0x1E, 0x00, 0x19, 0x23, 0x28, 0x32, 0x37, 0x41, 0x4E, 0x5A, 0x64, 0x00,
                    0x64, 0x64, 0x64, 0x64, 0x64, 0x64, 0x64, 0x64, 0x64, 0x34, 0x01, 0x84,
                }
            },
            {
                "Pedal", new byte[]
                {
                    0x16,
                    0x53, 0x0B, 0x02, 0xFF, 0xFF, 0x03, 0x05, 0x04, 0x0A, 0x14, 0x04, 0x00, 0x1E, 0xAA
                }
            },
            {
                "Throttle", new byte[]
                {
                    0x16,
                    0x54, 0x06, 0x0B, 0x23, 0x00, 0x09, 0xFF, 0x03, 0x93
                }
            }
        };
    }
}
