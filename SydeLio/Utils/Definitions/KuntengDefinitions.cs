/*
 * Supplies the picker choices, defaults and error text for Kunteng controller settings. Each list
 * pairs the raw byte, or two bytes, sent for a setting with the label shown to the user. Labels
 * given as lambdas read AppResources each time they are invoked, while plain strings are fixed.
 * The single-entry defaults are taken from these lists by position, and the two KuntengModel
 * presets hold raw byte values instead. All fields are static and initialized in textual order, so
 * each list must stay declared above any default that indexes into it.
 */
using System.Collections.Generic;
using SydeLio.Models;
using SydeLio.Languages;

namespace SydeLio.Utils.Definitions
{
    public static class KuntengDefinitions
    {
        /// <summary>
        /// Binary literals are used here: 0b00000000 selects speed control and 0b00000001 selects
        /// max power.
        /// </summary>
        public static IList<PickerByte> P3Entries = new List<PickerByte>
        {
            new PickerByte( 0b00000000, () => AppResources.KTSpeedControl),
            new PickerByte(0b00000001, () => AppResources.KTMaxPower)
        };
        public static IList<PickerByte> C1Entries = new List<PickerByte>
        {
            new PickerByte(0x00, "0"),
            new PickerByte(0x01, "1"),
            new PickerByte(0x02, "2"),
            new PickerByte(0x03, "3"),
            new PickerByte(0x04, "4"),
            new PickerByte(0x05, "5"),
            new PickerByte(0x06, "6"),
            new PickerByte(0x07, "7")
        };
        public static IList<PickerByte> C2Entries = new List<PickerByte>
        {
            new PickerByte(0x00, "0"),
            new PickerByte(0x01, "1"),
            new PickerByte(0x02, "2"),
            new PickerByte(0x03, "3"),
            new PickerByte(0x04, "4"),
            new PickerByte(0x05, "5"),
            new PickerByte(0x06, "6"),
            new PickerByte(0x07, "7")
        };
        /// <summary>
        /// Nine codes step the offset from -2V to +2V by 0.5V, with 0x04 as the zero point. For
        /// example, 0x06 shows +1V (21V|31V|41V).
        /// </summary>
        public static IList<PickerByte> C12Entries = new List<PickerByte>
        {
            new PickerByte(0x00, "-2V (18V|28V|38V)"),
            new PickerByte(0x01, "-1.5V (18.5V|28.5V|38.5V)"),
            new PickerByte(0x02, "-1V (19V|29V|39V)"),
            new PickerByte(0x03, "-0.5V (19.5V|29.5V|39.5V)"),
            new PickerByte(0x04, "0 V (20V|30V|40V)"),
            new PickerByte(0x05, "+0.5V (20.5V|30.5V|40.5V)"),
            new PickerByte(0x06, "+1V (21V|31V|41V)"),
            new PickerByte(0x07, "+1.5V (21.5V|31.5V|41.5V)"),
            new PickerByte(0x08, "+2V (22V|32V|42V)")
        };

        /// <summary>
        /// Codes start at 1, not 0, so there is no entry for a zero byte.
        /// </summary>
        public static IList<PickerByte> C14Entries = new List<PickerByte>
        {
            new PickerByte(0x01, () => AppResources.Weaker),
            new PickerByte(0x02, () => AppResources.General),
            new PickerByte(0x03, () => AppResources.Stronger)
        };

        public static IList<PickerByte> C13Entries = new List<PickerByte>
        {
            new PickerByte(0, () => AppResources.None),
            new PickerByte(1, () => AppResources.KtBrakeRegenMinimum),
            new PickerByte(2, () => AppResources.KtBrakeRegenLow),
            new PickerByte(3, () => AppResources.KtBrakeRegenMedium),
            new PickerByte(4, () => AppResources.KtBrakeRegenHigh),
            new PickerByte(5, () => AppResources.KtBrakeRegenMaximum)
        };

        /// <summary>
        /// Each size needs both bytes together, because the second byte alone repeats: (0x80, 0x00)
        /// is 12 in while (0x00, 0x00) is 16 in. Entries are ordered by size, not by byte value.
        /// WheelSizeDefault picks index 9, so inserting or reordering entries changes the default.
        /// </summary>
        public static IList<PickerTwoBytes> WheelSizeEntries = new List<PickerTwoBytes>
        {
            new PickerTwoBytes(0x80, 0x03, "6 in"),
            new PickerTwoBytes(0x80, 0x02, "8 in"),
            new PickerTwoBytes(0x80, 0x00, "12 in"),
            new PickerTwoBytes(0x80, 0x01, "14 in"),
            new PickerTwoBytes(0x00, 0x00, "16 in"),
            new PickerTwoBytes(0x00, 0x01, "18 in"),
            new PickerTwoBytes(0x00, 0x02, "20 in"),
            new PickerTwoBytes(0x00, 0x03, "22 in"),
            new PickerTwoBytes(0x00, 0x04, "24 in"),
            new PickerTwoBytes(0x00, 0x05, "26 in"),
            new PickerTwoBytes(0x00, 0x06, "700c"),
            new PickerTwoBytes(0x00, 0x07, "28 in"),
            new PickerTwoBytes(0x80, 0x07, "29 in"),
        };

        /// <summary>
        /// Every label is the byte value plus 10, e.g. 0x0F = 15 shows 25 and 0x3E = 62 shows 72.
        /// </summary>
        public static IList<PickerByte> SpeedLimitEntries = new List<PickerByte>
        {
            new PickerByte(0x0F, "25"),
            new PickerByte(0x11, "27"),
            new PickerByte(0x16, "32"),
            new PickerByte(0x19, "35"),
            new PickerByte(0x1b, "37"),
            new PickerByte(0x23, "45"),
            new PickerByte(0x3E, "72"),
        };
        public static IList<PickerByte> AssistLevelEntries = new List<PickerByte>
        {
            new PickerByte(0x00, "0"),
            new PickerByte(0x01, "1"),
            new PickerByte(0x02, "2"),
            new PickerByte(0x03, "3"),
            new PickerByte(0x04, "4"),
            new PickerByte(0x05, "5"),
        };
        public static IList<PickerByte> P2Entries = new List<PickerByte>
        {
            new PickerByte(0x00, "0"),
            new PickerByte(0x01, "1"),
            new PickerByte(0x02, "2"),
            new PickerByte(0x03, "3"),
            new PickerByte(0x04, "4"),
            new PickerByte(0x05, "5"),
            new PickerByte(0x06, "6"),
        };

        public static IList<PickerByte> P4Entries = new List<PickerByte>
        {
            new PickerByte(0x00, () => AppResources.AlwaysActive),
            new PickerByte(0x01, () => AppResources.ActiveAfterPedaling),
        };
        public static IList<PickerByte> C4P40Entries = new List<PickerByte>
        {
            new PickerByte(0, () => AppResources.Full),
            new PickerByte(1, "6 km/h"),
            new PickerByte(2, () => AppResources.SpeedLimit),
            new PickerByte(3, () => AppResources.SpeedLimitAssist0),
            new PickerByte(4, () => AppResources.AssistLevel),
        };
        public static IList<PickerByte> C4P41Entries = new List<PickerByte>
        {
            new PickerByte(0, () => AppResources.WhenPedalling),
            new PickerByte(1, () => AppResources._6kmhNoPedaling),
            new PickerByte(2, "2"),
            new PickerByte(3, "3"),
            new PickerByte(4, "4"),
            new PickerByte(5, "5"),
            new PickerByte(6, "6")
        };

        /// <summary>
        /// The Yes and No labels are read from LocalizationResourceManager once, when the class
        /// initializes, so they keep that language. The other entries use fixed text. The first
        /// byte is 0 for every entry except No, which is (1, 0).
        /// </summary>
        public static IList<PickerTwoBytes> P4C4Entries = new List<PickerTwoBytes>
        {
            new PickerTwoBytes(0,0,LocalizationResourceManager.Instance["Yes"]),
            new PickerTwoBytes(0,1,"6 km/h"),
            new PickerTwoBytes(0,2,"12 km/h"),
            new PickerTwoBytes(0,3,"Assist 1"),
            new PickerTwoBytes(1,0,LocalizationResourceManager.Instance["No"]),
        };

        /// <summary>
        /// Codes start at 0x03, with labels running from 50% at 0x03 up to 100% at 0x0A.
        /// </summary>
        public static IList<PickerByte> C5Entries = new List<PickerByte>
        {
            new PickerByte(0x03, "50%"),
            new PickerByte(0x04, "67%"),
            new PickerByte(0x05, "75%"),
            new PickerByte(0x06, "80%"),
            new PickerByte(0x07, "83%"),
            new PickerByte(0x08, "87%"),
            new PickerByte(0x09, "91%"),
            new PickerByte(0x0A, "100%"),
        };

        /// <summary>
        /// P1Default is a string, unlike the byte defaults below and the numeric P1 value 227 set
        /// in the presets.
        /// </summary>
        public static string P1Default = "227";
        public static byte P5Default = 0x0A;
        public static byte C14_Default = 0x02; // General strength PAS assist
        public static byte Byte09_Default = 0x14;
        public static byte Byte10_Default = 0x00;
        public static byte Byte11_Default = 0x32;
        public static byte Byte12_Default = 0x0e;

        /// <summary>
        /// Default settings
        /// </summary>
        public static PickerByte P2Default = P2Entries[0];
        /// <summary>
        /// These defaults index into the lists above and depend on those lists being initialized
        /// first. Moving a list below its default leaves it null at that point and makes type
        /// initialization fail.
        /// </summary>
        public static PickerByte P3Default = P3Entries[0];
        public static PickerByte C1Default = C1Entries[0];
        public static PickerByte C2Default = C2Entries[0];
        public static PickerByte C12Default = C12Entries[0];
        /// <summary>
        /// Index 9 is the (0x00, 0x05) "26 in" entry.
        /// </summary>
        public static PickerTwoBytes WheelSizeDefault = WheelSizeEntries[9];
        /// <summary>
        /// Road takes index 0, 0x0F shown as 25, and off-road takes index 6, 0x3E shown as 72.
        /// </summary>
        public static PickerByte SpeedLimitRoadDefault = SpeedLimitEntries[0];
        public static PickerByte SpeedLimitOffRoadDefault = SpeedLimitEntries[6];
        public static PickerByte AssistLevelRoadDefault = AssistLevelEntries[1];
        public static PickerByte AssistLevelOffRoadDefault = AssistLevelEntries[5];
        /// <summary>
        /// Road takes index 4, the (1, 0) No entry, and off-road takes index 0, the (0, 0) Yes
        /// entry.
        /// </summary>
        public static PickerTwoBytes P4C4RoadDefault = P4C4Entries[4];
        public static PickerTwoBytes P4C4OffRoadDefault = P4C4Entries[0];
        /// <summary>
        /// Index 0 is 0x03 (50%) and index 7 is 0x0A (100%).
        /// </summary>
        public static PickerByte C5RoadDefault = C5Entries[0];
        public static PickerByte C5OffRoadDefault = C5Entries[7];

        /// <summary>
        /// Stores raw bytes rather than picker entries, except WheelSize, which shares the
        /// WheelSizeDefault instance. SpeedLimit 0x0f and AssistLevel 0x01 match the road picker
        /// defaults, C12 0x04 is the 0 V offset and C14 0x01 is the weaker strength.
        /// </summary>
        public static KuntengModel RoadDefault = new KuntengModel
        {
            WheelSize = WheelSizeDefault,
            SpeedLimit = 0x0f,
            AssistLevel = 0x01,
            P1 = 227,
            P2 = 0x00,
            P3 = 0x00,
            P4 = 0x00,
            P5 = 0x0A,
            C1 = 0x00,
            C2 = 0x00,
            C4 = 0x01,
            C5 = 0x03,
            C12 = 0x04,
            C13 = 0x00,
            C14 = 0x01
        };

        /// <summary>
        /// SpeedLimit 0x1b is the entry labeled 37, AssistLevel 0x05 the highest level, C5 0x0A the
        /// 100% entry and C14 0x03 the stronger strength. Both presets are single shared objects,
        /// so changing a property on one changes it for every reader.
        /// </summary>
        public static KuntengModel OffRoadDefault = new KuntengModel
        {
            WheelSize = WheelSizeDefault,
            SpeedLimit = 0x1b,
            AssistLevel = 0x05,
            P1 = 227,
            P2 = 0x00,
            P3 = 0x00,
            P4 = 0x01,
            P5 = 0x0A,
            C1 = 0x00,
            C2 = 0x00,
            C4 = 0x00,
            C5 = 0x0A,
            C12 = 0x04,
            C13 = 0x00,
            C14 = 0x03
        };

        /// <summary>
        /// Several codes share the same text, e.g. 0x01 and 0x22 both read Throttle Abnormality,
        /// but the keys are distinct since a repeated key would make the static initializer throw.
        /// A code not listed makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<byte, string> KuntengErrorCodes
            = new Dictionary<byte, string>
        {
            { 0x01, "Throttle Abnormality" },
            { 0x03, "Motor Hall Signal Abnormality" },
            { 0x04, "Torque sensor Signal Abnormality" },
            { 0x05, "Axis speed sensor Abnormality(only applied to torque sensor)" },
            { 0x06, "Motor or controller has short circuit Abnormality" },



            { 0x20, "Unknown 0" },
            { 0x28, "Unknown 0" },
            { 0x25, "Unknown 0" },
            { 0x22, "Throttle Abnormality" },
            { 0x23, "Unknown 2" },
            { 0x24, "Motor Hall Signal Abnormality" },
            { 0x26, "Torque sensor Signal Abnormality" },
            { 0x21, "Motor or controller has short circuit Abnormality" },

        };
    }
}
