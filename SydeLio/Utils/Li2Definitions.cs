/*
 * Supplies fixed byte-to-label tables for the Li2 settings pickers and the Li2 error-code texts.
 * Each PickerByte pairs a byte value with the text shown for it. All fields are public and not
 * readonly, so reassigning or editing one changes it for every user.
 */
using System.Collections.Generic;
using SydeLio.Models;
using SydeLio.Services;
using Plugin.BLE.Abstractions.Contracts;

namespace SydeLio.Utils
{
    public static class Li2Definitions
    {
        /// <summary>
        /// The labels are read from the localized resources only once, when the class is first
        /// initialized, so a later language change does not update them.
        /// </summary>
        public static List<PickerByte> Li2DriveModePickerList = new List<PickerByte> {
            new PickerByte(0x00, Languages.AppResources.PAS),
            new PickerByte(0x01, Languages.AppResources.Throttle),
            new PickerByte(0x02, Languages.AppResources.PASAndThrottle)
        };

        public static List<PickerByte> Li2StartupAccelerationList = new List<PickerByte> {
            new PickerByte(0x00, "0"),
            new PickerByte(0x01, "1"),
            new PickerByte(0x02, "2"),
            new PickerByte(0x03, "3"),
            new PickerByte(0x04, "4"),
            new PickerByte(0x05, "5")
        };

        /// <summary>
        /// Values run from 0x03 to 0x18 and each label is the decimal form of its byte, so 0x0A
        /// shows as "10"; 0 to 2 are not offered.
        /// </summary>
        public static List<PickerByte> Li2PowerSensitivityList = new List<PickerByte> {
            new PickerByte(0x03, "3"),
            new PickerByte(0x04, "4"),
            new PickerByte(0x05, "5"),
            new PickerByte(0x06, "6"),
            new PickerByte(0x07, "7"),
            new PickerByte(0x08, "8"),
            new PickerByte(0x09, "9"),
            new PickerByte(0x0A, "10"),
            new PickerByte(0x0B, "11"),
            new PickerByte(0x0C, "12"),
            new PickerByte(0x0D, "13"),
            new PickerByte(0x0E, "14"),
            new PickerByte(0x0F, "15"),
            new PickerByte(0x10, "16"),
            new PickerByte(0x11, "17"),
            new PickerByte(0x12, "18"),
            new PickerByte(0x13, "19"),
            new PickerByte(0x14, "20"),
            new PickerByte(0x15, "21"),
            new PickerByte(0x16, "22"),
            new PickerByte(0x17, "23"),
            new PickerByte(0x18, "24")
        };

        /// <summary>
        /// Only codes 0x10 to 0x17 are present, so looking up any other code with the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<byte, string> Li2ErrorCodes = new Dictionary<byte, string>{
            {0x10, "Comm fault"},
            {0x11, "PAS sensor fault"},
            {0x12, "Hall sensor fault"},
            {0x13, "Throttle fault"},
            {0x14, "Controller fault"},
            {0x15, "Under voltage protection"},
            {0x16, "Brake fault"},
            {0x17, "Motor phase loss fault"}
        };
    }
}
