/*
 * Supplies picker choices, defaults and error text for Lishui controller settings. Each PickerByte
 * pairs the raw byte sent for a setting with its label, and the settings and live presets hold raw
 * byte values chosen from the same ranges. Labels given as lambdas read AppResources each time
 * they are invoked. Plain strings, and strings read here from LocalizationResourceManager, are
 * fixed once the class initializes. Fields initialize in textual order, so a list must stay
 * declared above any default that indexes into it.
 */
using System.Collections.Generic;
using SydeLio.Models;
using SydeLio.Languages;

namespace SydeLio.Utils.Definitions
{
    public static class LishuiDefinitions
    {

        /// <summary>
        /// There are only two choices, 0x00 for left and 0x01 for right, and DutyCycleDefault takes
        /// index 0, left.
        /// </summary>
        public static IList<PickerByte> DutyCycleEntries = new List<PickerByte>
        {
            new PickerByte(0x00, () => AppResources.Left),
            new PickerByte(0x01, () => AppResources.Right)
        };

        public static IList<PickerByte> NoYesEntries = new List<PickerByte>
        {
            new PickerByte(0x00, () => AppResources.No),
            new PickerByte(0x01, () => AppResources.Yes)
        };

        public static IList<PickerByte> PASStartupAccelerationEntries = new List<PickerByte>
        {
            new PickerByte(0x00, "0"),
            new PickerByte(0x01, "1"),
            new PickerByte(0x02, "2"),
            new PickerByte(0x03, "3")
        };

        /// <summary>
        /// Codes start at 0x01, so there is no entry for zero.
        /// </summary>
        public static IList<PickerByte> VoltageCutoffBaseEntries = new List<PickerByte>
        {
            new PickerByte(0x01, "21V - 24V battery"),
            new PickerByte(0x02, "31.5V - 36V battery "),
            new PickerByte(0x03, "42V - 48V battery")
        };

        /// <summary>
        /// Thirty-two codes run from 0x00 to 0x1F, and each label is the byte plus 10. For example,
        /// 0x0F = 15 shows 25 km/h and 0x1F = 31 shows 41 km/h.
        /// </summary>
        public static IList<PickerByte> SpeedLimitEntries = new List<PickerByte>
        {
            new PickerByte(0x00, "10 km/h"),
            new PickerByte(0x01, "11 km/h"),
            new PickerByte(0x02, "12 km/h"),
            new PickerByte(0x03, "13 km/h"),
            new PickerByte(0x04, "14 km/h"),
            new PickerByte(0x05, "15 km/h"),
            new PickerByte(0x06, "16 km/h"),
            new PickerByte(0x07, "17 km/h"),
            new PickerByte(0x08, "18 km/h"),
            new PickerByte(0x09, "19 km/h"),
            new PickerByte(0x0A, "20 km/h"),
            new PickerByte(0x0B, "21 km/h"),
            new PickerByte(0x0C, "22 km/h"),
            new PickerByte(0x0D, "23 km/h"),
            new PickerByte(0x0E, "24 km/h"),
            new PickerByte(0x0F, "25 km/h"),
            new PickerByte(0x10, "26 km/h"),
            new PickerByte(0x11, "27 km/h"),
            new PickerByte(0x12, "28 km/h"),
            new PickerByte(0x13, "29 km/h"),
            new PickerByte(0x14, "30 km/h"),
            new PickerByte(0x15, "31 km/h"),
            new PickerByte(0x16, "32 km/h"),
            new PickerByte(0x17, "33 km/h"),
            new PickerByte(0x18, "34 km/h"),
            new PickerByte(0x19, "35 km/h"),
            new PickerByte(0x1A, "36 km/h"),
            new PickerByte(0x1B, "37 km/h"),
            new PickerByte(0x1C, "38 km/h"),
            new PickerByte(0x1D, "39 km/h"),
            new PickerByte(0x1E, "40 km/h"),
            new PickerByte(0x1F, "41 km/h")
        };

        /// <summary>
        /// Codes 0x00 to 0x07 follow size order, with 0x06 for 700C between 26" and 28".
        /// </summary>
        public static IList<PickerByte> WheelSizeEntries = new List<PickerByte>
        {
            new PickerByte(0x00, "16\""),
            new PickerByte(0x01, "18\""),
            new PickerByte(0x02, "20\""),
            new PickerByte(0x03, "22\""),
            new PickerByte(0x04, "24\""),
            new PickerByte(0x05, "26\""),
            new PickerByte(0x06, "700C"),
            new PickerByte(0x07, "28\"")
        };

        /// <summary>
        /// These labels are read from LocalizationResourceManager once, when the class initializes.
        /// Unlike the lambda labels, they keep the language active at that moment.
        /// </summary>
        public static IList<PickerByte> RunningStrategyEntries = new List<PickerByte>
        {
            new PickerByte(0x00, LocalizationResourceManager.Instance["Normal"]),
            new PickerByte(0x01, LocalizationResourceManager.Instance["CurrentSimulation"]),
            new PickerByte(0x02, LocalizationResourceManager.Instance["LishuiStrategyRadPower"])
        };


        public static PickerByte DutyCycleDefault = DutyCycleEntries[0];
        public static byte PASRatioDefault = 0x02;


        /// <summary>
        /// SpeedLimit 0x0F is 25 km/h, WheelSize 0x05 is 26" and VoltageCutoffBase 0x03 is the 42V
        /// - 48V choice. RunningStrategy and DutyCycle 0x00 are Normal and Left.
        /// </summary>
        public static LishuiSettingsModel RoadSettingsDefault = new LishuiSettingsModel
        {
            RunningStrategy = 0x00,
            DutyCycle = 0x00,
            DelayStartMagnetsNumber = 0x04,
            PASRation = 0x64,
            ThrottleLimitedByPAS = 0x01,
            PASStartupAcceleration = 0x00,
            SpeedSensorMagnets = 0x01,
            VoltageCutoffDeviationSign = 0x01,
            VoltageCutoffDeviation = 0x0F,
            VoltageCutoffBase = 0x03,
            CurrentLimit = 0x1E,
            SpeedLimit = 0x0F,
            WheelSize = 0x05
        };
        /// <summary>
        /// Differs from the road preset in ThrottleLimitedByPAS, PASStartupAcceleration (0x03, the
        /// highest choice), the voltage cutoff deviation fields, CurrentLimit and SpeedLimit 0x1F,
        /// the highest 41 km/h entry. Both presets are single shared objects, so a change to one is
        /// seen by every reader.
        /// </summary>
        public static LishuiSettingsModel OffRoadSettingsDefault = new LishuiSettingsModel
        {
            RunningStrategy = 0x00,
            DutyCycle = 0x00,
            DelayStartMagnetsNumber = 0x04,
            PASRation = 0x64,
            ThrottleLimitedByPAS = 0x00,
            PASStartupAcceleration = 0x03,
            SpeedSensorMagnets = 0x01,
            VoltageCutoffDeviationSign = 0x00,
            VoltageCutoffDeviation = 0x00,
            VoltageCutoffBase = 0x03,
            CurrentLimit = 0x27,
            SpeedLimit = 0x1F,
            WheelSize = 0x05
        };

        /// <summary>
        /// The road and off-road live presets differ in MaximumPWM (0xC8 against 0xFF) and
        /// LowBatteryVoltage (0x00 against 0x01), while Overspeed is 0x00 in both.
        /// </summary>
        public static LishuiLiveModel RoadLiveDefault = new LishuiLiveModel
        {
            MaximumPWM = 0xC8,
            LowBatteryVoltage = 0x00,
            Overspeed = 0x00
        };
        public static LishuiLiveModel OffRoadLiveDefault = new LishuiLiveModel
        {
            MaximumPWM = 0xFF,
            LowBatteryVoltage = 0x01,
            Overspeed = 0x00
        };


        /// <summary>
        /// No code lies below 0x10, and 0x27 to 0x30 are not listed. A code not listed makes the
        /// indexer throw KeyNotFoundException, so a lookup of a device byte needs TryGetValue or a
        /// fallback.
        /// </summary>
        public static Dictionary<byte, string> LishuiErrorCodes
            = new Dictionary<byte, string>
        {
            { 0x10, "Over Voltage" },
            { 0x11, "Under Voltage" },
            { 0x12, "Speed feedback fault" },
            { 0x13, "Over temperature" },
            { 0x14, "Voltage fault" },
            { 0x15, "Abnormal output" },
            { 0x16, "CPU fault" },
            { 0x17, "Runaway protection" },
            { 0x18, "Assistance sensor fault" },
            { 0x19, "Speed sensor fault" },
            { 0x20, "Communication fault" },
            { 0x21, "Over current or MOSFET fault" },
            { 0x22, "Throttle fault" },
            { 0x23, "Motor phase fault" },
            { 0x24, "Motor hall fault" },
            { 0x25, "Brake fault" },
            { 0x26, "Low voltage protection" },
            { 0x31, "BMS fault" },
            { 0x32, "Controller/BMS COM fault" }
        };
    }
}
