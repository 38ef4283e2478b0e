/*
 * Holds static layout tables that place each named value of a device or app message at a byte
 * offset in a raw frame, with one nested static class per message type or protocol version. Every
 * entry is a FrameItem, except in AsiLunaSettingsGeneric and AssistLevelsMap, which use
 * FrameItemAsi, and EggProtocolSettings, which uses FrameItemEggProtocol. Each entry is created by
 * static field initialization and then shared as a readonly field. Across the tables, startBit
 * holds the field width in bits: a 16-bit item at byte 0 is followed by the next item at byte 2.
 * Where narrow items share one byte, mask gives the position of each item's lowest bit, so widths
 * and positions tile the byte from bit 7 down to bit 0.
 */
using SydeLio.Models;

namespace SydeLio.Utils.Frames
{
    /// <summary>
    /// Contains items for each known frame/protocol
    /// </summary>
    public static class Frame
    {
        /// <summary>
        /// Contains items with the old V0.1 protocol
        /// </summary>
        public static class V01
        {
            /// <summary>
            /// Old status frame layout: 16-bit values at bytes 0, 2 and 4, then single bytes at 6
            /// and 7, byte 8 split into two 4-bit halves, whole bytes at 9 and 10, and two flags at
            /// the top of byte 11. The items span bytes 0 to 11, twelve bytes in all. A width
            /// change here shifts nothing by itself, so every later startByte must be moved by
            /// hand.
            /// </summary>
            public static readonly FrameItem Voltage = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Speed = new FrameItem(startByte: 2, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            /// <summary>
            /// VehStatusV04 puts Current at the same bytes 4 and 5 but with scaling .1 instead of
            /// .01, so the two version tables cannot be swapped for this field.
            /// </summary>
            public static readonly FrameItem Current = new FrameItem(startByte: 4, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            /// <summary>
            /// Unlike the matching VehStatusV04 temperatures, these two pass no offset argument, so
            /// they take whatever offset the constructor defaults to.
            /// </summary>
            public static readonly FrameItem DisplayTemp = new FrameItem(startByte: 6, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem MotorTemp = new FrameItem(startByte: 7, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// AssistLevel and RoadMode share byte 8. Width 4 at mask 4 is the upper nibble and
            /// width 4 at mask 0 is the lower one. For example, a byte of 0x35 splits into 3 for
            /// AssistLevel and 5 for RoadMode.
            /// </summary>
            public static readonly FrameItem AssistLevel = new FrameItem(startByte: 8, startBit: 4, mask: 4, forcedValue: 255);
            public static readonly FrameItem RoadMode = new FrameItem(startByte: 8, startBit: 4, mask: 0, forcedValue: 255);
            public static readonly FrameItem ErrorCode = new FrameItem(startByte: 9, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem BatteryPercentage = new FrameItem(startByte: 10, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Torch and Lock are single bits 7 and 6 of byte 11. Bits 5 to 0 of that byte belong
            /// to no item in this table.
            /// </summary>
            public static readonly FrameItem Torch = new FrameItem(startByte: 11, startBit: 1, mask: 7, forcedValue: 255);
            public static readonly FrameItem Lock = new FrameItem(startByte: 11, startBit: 1, mask: 6, forcedValue: 255);
        }

        /// <summary>
        /// Contains items with the v0.4 protocol
        /// </summary>
        public static class VehStatusV04
        {
            /// <summary>
            /// Version 0.4 vehicle status keeps the V01 positions for the first three 16-bit
            /// values. It then runs single-byte values from byte 6 to byte 14, a flag byte at 15, a
            /// split byte at 16, a whole byte at 17 and a 16-bit Spare at bytes 18 and 19, twenty
            /// bytes in all.
            /// </summary>
            public static readonly FrameItem Voltage = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Speed = new FrameItem(startByte: 2, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            /// <summary>
            /// Current is scaled by .1 here, ten times the .01 used by Voltage and Speed and by
            /// Current in V01.
            /// </summary>
            public static readonly FrameItem Current = new FrameItem(startByte: 4, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem BatteryPercentage = new FrameItem(startByte: 6, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem PedalCadence = new FrameItem(startByte: 7, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem HumanTorque = new FrameItem(startByte: 8, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem HeartRate = new FrameItem(startByte: 9, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// These four temperatures, at bytes 10 to 13, are the only items in the file given an
            /// offset, and each passes -50 together with the default 255 forcedValue.
            /// </summary>
            public static readonly FrameItem DisplayTemp = new FrameItem(startByte: 10, startBit: 8, mask: 0, forcedValue: 255, offset: -50);
            public static readonly FrameItem MotorTemp = new FrameItem(startByte: 11, startBit: 8, mask: 0, forcedValue: 255, offset: -50);
            public static readonly FrameItem ControllerTemp = new FrameItem(startByte: 12, startBit: 8, mask: 0, forcedValue: 255, offset: -50);
            public static readonly FrameItem BatteryTemp = new FrameItem(startByte: 13, startBit: 8, mask: 0, forcedValue: 255, offset: -50);
            public static readonly FrameItem ErrorCode = new FrameItem(startByte: 14, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 15 is split from the top down: four single-bit flags at positions 7, 6, 5 and
            /// 4, then the 4-bit Reserved1 at mask 0. That gives 1+1+1+1+4 = 8 bits, so no bit is
            /// left over or shared.
            /// </summary>
            public static readonly FrameItem HeadLight = new FrameItem(startByte: 15, startBit: 1, mask: 7, forcedValue: 255);
            public static readonly FrameItem TailLight = new FrameItem(startByte: 15, startBit: 1, mask: 6, forcedValue: 255);
            public static readonly FrameItem Cruise = new FrameItem(startByte: 15, startBit: 1, mask: 5, forcedValue: 255);
            public static readonly FrameItem Lock = new FrameItem(startByte: 15, startBit: 1, mask: 4, forcedValue: 255);
            public static readonly FrameItem Reserved1 = new FrameItem(startByte: 15, startBit: 4, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 16 splits like byte 8 of V01: AssistLevel in the upper nibble and ModeType in
            /// the lower nibble.
            /// </summary>
            public static readonly FrameItem AssistLevel = new FrameItem(startByte: 16, startBit: 4, mask: 4, forcedValue: 255);
            public static readonly FrameItem ModeType = new FrameItem(startByte: 16, startBit: 4, mask: 0, forcedValue: 255);
            /// <summary>
            /// LightSensor is the only item in this table whose scaling is above 1, and it reads
            /// one whole byte at 17.
            /// </summary>
            public static readonly FrameItem LightSensor = new FrameItem(startByte: 17, startBit: 8, mask: 0, forcedValue: 255, scaling: 10);
            /// <summary>
            /// Spare covers bytes 18 and 19 and closes the frame. An item added after it would
            /// start at byte 20.
            /// </summary>
            public static readonly FrameItem Spare = new FrameItem(startByte: 18, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items with the display settings id0x29 v2 protocol
        /// </summary>
        public static class DisplaySettingsId29
        {
            /// <summary>
            /// Byte 0 of the display settings holds eight single-bit items at mask 7 down to 0 and
            /// fills the byte exactly. A new flag cannot go in this byte without moving another
            /// item.
            /// </summary>
            public static readonly FrameItem Immobilizer = new FrameItem(startByte: 0, startBit: 1, mask: 7, forcedValue: 255);
            public static readonly FrameItem RoadRestrictV4 = new FrameItem(startByte: 0, startBit: 1, mask: 6, forcedValue: 255);
            public static readonly FrameItem PreferredUnits = new FrameItem(startByte: 0, startBit: 1, mask: 5, forcedValue: 255);
            public static readonly FrameItem StartupKeepLightOn = new FrameItem(startByte: 0, startBit: 1, mask: 4, forcedValue: 255);
            public static readonly FrameItem BafangSwitchModeType = new FrameItem(startByte: 0, startBit: 1, mask: 3, forcedValue: 255);
            public static readonly FrameItem ResetTrip = new FrameItem(startByte: 0, startBit: 1, mask: 2, forcedValue: 255);
            public static readonly FrameItem StartupWithRoadMode = new FrameItem(startByte: 0, startBit: 1, mask: 1, forcedValue: 255);
            public static readonly FrameItem ModeBtnPressFunction = new FrameItem(startByte: 0, startBit: 1, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 1 holds four 2-bit fields at positions 6, 4, 2 and 0. For example, a byte of
            /// 0xE4 (binary 11 10 01 00) gives ShutdownTime 3, BatteryUsed 2, ModeLabels 1 and
            /// RoadRestrictV5 0.
            /// </summary>
            public static readonly FrameItem ShutdownTime = new FrameItem(startByte: 1, startBit: 2, mask: 6, forcedValue: 255);
            public static readonly FrameItem BatteryUsed = new FrameItem(startByte: 1, startBit: 2, mask: 4, forcedValue: 255);
            public static readonly FrameItem ModeLabels = new FrameItem(startByte: 1, startBit: 2, mask: 2, forcedValue: 255);
            public static readonly FrameItem RoadRestrictV5 = new FrameItem(startByte: 1, startBit: 2, mask: 0, forcedValue: 255);
            /// <summary>
            /// Bytes 2 and 3 are each split into an upper nibble (mask 4) and a lower nibble (mask
            /// 0), four 4-bit items in total.
            /// </summary>
            public static readonly FrameItem AssistLevelType = new FrameItem(startByte: 2, startBit: 4, mask: 4, forcedValue: 255);
            public static readonly FrameItem SecondaryUnit = new FrameItem(startByte: 2, startBit: 4, mask: 0, forcedValue: 255);
            public static readonly FrameItem Reserved4 = new FrameItem(startByte: 3, startBit: 4, mask: 4, forcedValue: 255);
            public static readonly FrameItem DisplayMainScreenLayout = new FrameItem(startByte: 3, startBit: 4, mask: 0, forcedValue: 255);
            /// <summary>
            /// WheelCircumference is a 16-bit value at bytes 4 and 5 with no scaling. The two speed
            /// limits that follow take one byte each.
            /// </summary>
            public static readonly FrameItem WheelCircumference = new FrameItem(startByte: 4, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem MaxSpeedRoadMode = new FrameItem(startByte: 6, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem MaxSpeedOffroadMode = new FrameItem(startByte: 7, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem ProtocolType = new FrameItem(startByte: 8, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Three batteries each hold a low voltage, a high voltage and a capacity as 16-bit
            /// values scaled by .01, six bytes per battery. Battery 1 spans bytes 9 to 14, battery
            /// 2 bytes 15 to 20 and battery 3 bytes 21 to 26. A field of battery n therefore starts
            /// at 9 + 6(n−1), plus 0, 2 or 4; Battery3NominalCapacity, for example, is 9 + 12 + 4 =
            /// 25.
            /// </summary>
            public static readonly FrameItem Battery1VoltageLevelLow = new FrameItem(startByte: 9, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Battery1VoltageLevelHigh = new FrameItem(startByte: 11, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Battery1NominalCapacity = new FrameItem(startByte: 13, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Battery2VoltageLevelLow = new FrameItem(startByte: 15, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Battery2VoltageLevelHigh = new FrameItem(startByte: 17, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Battery2NominalCapacity = new FrameItem(startByte: 19, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Battery3VoltageLevelLow = new FrameItem(startByte: 21, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Battery3VoltageLevelHigh = new FrameItem(startByte: 23, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Battery3NominalCapacity = new FrameItem(startByte: 25, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            /// <summary>
            /// Reserved3 is 24 bits wide, bytes 27 to 29, so the items of this frame cover 30
            /// bytes.
            /// </summary>
            public static readonly FrameItem Reserved3 = new FrameItem(startByte: 27, startBit: 24, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items with the display identity id12 v0.2 protocol
        /// </summary>
        public static class DisplayIdentityId12V02
        {
            /// <summary>
            /// The MAC address is read as one 48-bit item over bytes 0 to 5, not as six separate
            /// bytes.
            /// </summary>
            public static readonly FrameItem MACAddress = new FrameItem(startByte: 0, startBit: 48, mask: 0, forcedValue: 255);
            /// <summary>
            /// VersionMid comes before VersionMaj in byte order here (bytes 6 and 7), and
            /// AppIdentityId18V01 keeps the same order at bytes 0 and 1.
            /// </summary>
            public static readonly FrameItem VersionMid = new FrameItem(startByte: 6, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem VersionMaj = new FrameItem(startByte: 7, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem Release = new FrameItem(startByte: 8, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Reserved is the last byte, 9, giving a ten-byte identity frame.
            /// </summary>
            public static readonly FrameItem Reserved = new FrameItem(startByte: 9, startBit: 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items with the app identity id18 v0.1 protocol
        /// </summary>
        public static class AppIdentityId18V01
        {
            /// <summary>
            /// VersionMid at byte 0 and VersionMaj at byte 1 are followed by a 32-bit AppCode over
            /// bytes 2 to 5.
            /// </summary>
            public static readonly FrameItem VersionMid = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem VersionMaj = new FrameItem(startByte: 1, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem AppCode = new FrameItem(startByte: 2, startBit: 32, mask: 0, forcedValue: 255);
            public static readonly FrameItem Reserved = new FrameItem(startByte: 6, startBit: 6, mask: 0, forcedValue: 255);
            public static readonly FrameItem AppMode = new FrameItem(startByte: 6, startBit: 2, mask: 0, forcedValue: 255);
            /// <summary>
            /// Reserved2 spans bytes 7 and 8, the last bytes any item in this table reaches.
            /// </summary>
            public static readonly FrameItem Reserved2 = new FrameItem(startByte: 7, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items with the display stats id0x0B v2 protocol
        /// </summary>
        public static class DisplayStatsId0BV02
        {
            /// <summary>
            /// Odometer and trip values are 16 bits each over bytes 0 to 15. TripMaxSpeed at byte
            /// 16 is the only single byte among them, and it pushes the battery blocks that follow
            /// to odd offsets starting at 17.
            /// </summary>
            public static readonly FrameItem ODOEnergy = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255, scaling: 100);
            public static readonly FrameItem ODOCapacity = new FrameItem(startByte: 2, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem ODOTime = new FrameItem(startByte: 4, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem ODODistance = new FrameItem(startByte: 6, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem TripEnergy = new FrameItem(startByte: 8, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem TripCapacity = new FrameItem(startByte: 10, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            /// <summary>
            /// The scaling is written as 1d / 60d so the division is done in double precision.
            /// Integer 1 / 60 would evaluate to 0, while this gives about 0.016667.
            /// </summary>
            public static readonly FrameItem TripTime = new FrameItem(startByte: 12, startBit: 16, mask: 0, forcedValue: 255, scaling: 1d / 60d);
            public static readonly FrameItem TripDistance = new FrameItem(startByte: 14, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem TripMaxSpeed = new FrameItem(startByte: 16, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Each battery block holds five 16-bit fields, ten bytes: Battery0 spans 17 to 26,
            /// Battery1 spans 27 to 36 and Battery2 spans 37 to 46. A field of battery n sits 10n
            /// bytes after its Battery0 counterpart; Battery2Cycles, for example, is 23 + 20 = 43.
            /// </summary>
            public static readonly FrameItem Battery0Energy = new FrameItem(startByte: 17, startBit: 16, mask: 0, forcedValue: 255, scaling: 100);
            public static readonly FrameItem Battery0Capacity = new FrameItem(startByte: 19, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem Battery0Distance = new FrameItem(startByte: 21, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem Battery0Cycles = new FrameItem(startByte: 23, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem Battery0LowFilterRseries = new FrameItem(startByte: 25, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem Battery1Energy = new FrameItem(startByte: 27, startBit: 16, mask: 0, forcedValue: 255, scaling: 100);
            public static readonly FrameItem Battery1Capacity = new FrameItem(startByte: 29, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem Battery1Distance = new FrameItem(startByte: 31, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem Battery1Cycles = new FrameItem(startByte: 33, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem Battery1LowFilterRseries = new FrameItem(startByte: 35, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem Battery2Energy = new FrameItem(startByte: 37, startBit: 16, mask: 0, forcedValue: 255, scaling: 100);
            public static readonly FrameItem Battery2Capacity = new FrameItem(startByte: 39, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem Battery2Distance = new FrameItem(startByte: 41, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem Battery2Cycles = new FrameItem(startByte: 43, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem Battery2LowFilterRseries = new FrameItem(startByte: 45, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            /// <summary>
            /// OdoDistanceOffset occupies bytes 47 and 48, and the single Reserved byte 49 makes
            /// the frame 50 bytes long.
            /// </summary>
            public static readonly FrameItem OdoDistanceOffset = new FrameItem(startByte: 47, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem Reserved = new FrameItem(startByte: 49, startBit: 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items with the app status id0x04 v01 protocol
        /// </summary>
        public static class AppStatusId04V01
        {
            /// <summary>
            /// Byte 0 splits as RoadMode in bits 7 and 6, Torch in bits 5 and 4, and AssistLevel in
            /// the low nibble, 2+2+4 = 8 bits.
            /// </summary>
            public static readonly FrameItem RoadMode = new FrameItem(startByte: 0, startBit: 2, mask: 6, forcedValue: 255);
            public static readonly FrameItem Torch = new FrameItem(startByte: 0, startBit: 2, mask: 4, forcedValue: 255);
            public static readonly FrameItem AssistLevel = new FrameItem(startByte: 0, startBit: 4, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 1 puts AsistLevelType in the upper nibble. Below it are four single-bit items
            /// ending in UB at bits 3, 2, 1 and 0, one for each of RoadMode, Torch, AssistLevel and
            /// SpeedLimit.
            /// </summary>
            public static readonly FrameItem AsistLevelType = new FrameItem(startByte: 1, startBit: 4, mask: 4, forcedValue: 255);
            public static readonly FrameItem RoadModeUB = new FrameItem(startByte: 1, startBit: 1, mask: 3, forcedValue: 255);
            public static readonly FrameItem TorchUB = new FrameItem(startByte: 1, startBit: 1, mask: 2, forcedValue: 255);
            public static readonly FrameItem AssistLevelUB = new FrameItem(startByte: 1, startBit: 1, mask: 1, forcedValue: 255);
            public static readonly FrameItem SpeedLimitUB = new FrameItem(startByte: 1, startBit: 1, mask: 0, forcedValue: 255);
            /// <summary>
            /// SpeedLimit is the whole of byte 2, so this app status frame spans three bytes.
            /// </summary>
            public static readonly FrameItem SpeedLimit = new FrameItem(startByte: 2, startBit: 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for kunteng basic settings protocol
        /// </summary>
        public static class Kunteng
        {
            /// <summary>
            /// In this table forcedValue equals the all-ones value for each item's width rather
            /// than 255: 31 for 5 bits, 15 for 4 bits, 7 for 3 bits, 3 for 2 bits and 1 for 1 bit.
            /// Only the whole-byte items P5, P1 and Checksum keep 255, so a resized item needs its
            /// forcedValue changed to match.
            /// </summary>
            public static readonly FrameItem P5 = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 1 holds Reserved1 in bits 7 to 3 (width 5 at mask 3) and AssistLevel in bits 2
            /// to 0.
            /// </summary>
            public static readonly FrameItem Reserved1 = new FrameItem(startByte: 1, startBit: 5, mask: 3, forcedValue: 31);
            public static readonly FrameItem AssistLevel = new FrameItem(startByte: 1, startBit: 3, mask: 0, forcedValue: 7);
            /// <summary>
            /// Speed limit and wheel size are each spread over two items. SpeedLimitLSB takes bits
            /// 7 to 3 of byte 2, and SpeedLimitMSB takes bit 5 of byte 4. WheelSizeLSB takes bits 2
            /// to 0 of byte 2, and WheelSizeMSB takes bits 7 and 6 of byte 4. Reading or writing
            /// either value fully needs both of its items.
            /// </summary>
            public static readonly FrameItem SpeedLimitLSB = new FrameItem(startByte: 2, startBit: 5, mask: 3, forcedValue: 31);
            public static readonly FrameItem WheelSizeLSB = new FrameItem(startByte: 2, startBit: 3, mask: 0, forcedValue: 7);
            public static readonly FrameItem P1 = new FrameItem(startByte: 3, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 4 is split into WheelSizeMSB in bits 7 and 6, SpeedLimitMSB in bit 5, P4 in bit
            /// 4, P3 in bit 3 and P2 in bits 2 to 0, 2+1+1+1+3 = 8 bits.
            /// </summary>
            public static readonly FrameItem WheelSizeMSB = new FrameItem(startByte: 4, startBit: 2, mask: 6, forcedValue: 3);
            public static readonly FrameItem SpeedLimitMSB = new FrameItem(startByte: 4, startBit: 1, mask: 5, forcedValue: 1);
            public static readonly FrameItem P4 = new FrameItem(startByte: 4, startBit: 1, mask: 4, forcedValue: 1);
            public static readonly FrameItem P3 = new FrameItem(startByte: 4, startBit: 1, mask: 3, forcedValue: 1);
            public static readonly FrameItem P2 = new FrameItem(startByte: 4, startBit: 3, mask: 0, forcedValue: 7);
            /// <summary>
            /// Checksum is the whole of byte 5 and sits between the P items and the C items.
            /// </summary>
            public static readonly FrameItem Checksum = new FrameItem(startByte: 5, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 6 holds C1 in bits 6 to 3 and C2 in bits 2 to 0, leaving bit 7 unused. Byte 7
            /// holds C14 in bits 6 and 5 and C5 in bits 3 to 0.
            /// </summary>
            public static readonly FrameItem C1 = new FrameItem(startByte: 6, startBit: 4, mask: 3, forcedValue: 15);
            public static readonly FrameItem C2 = new FrameItem(startByte: 6, startBit: 3, mask: 0, forcedValue: 7);
            public static readonly FrameItem C14 = new FrameItem(startByte: 7, startBit: 2, mask: 5, forcedValue: 3);
            public static readonly FrameItem C5 = new FrameItem(startByte: 7, startBit: 4, mask: 0, forcedValue: 15);
            /// <summary>
            /// The last three items take one 3-bit field each: C4 in bits 7 to 5 of byte 8, C12 in
            /// bits 2 to 0 of byte 9 and C13 in bits 4 to 2 of byte 10. No item here goes past byte
            /// 10.
            /// </summary>
            public static readonly FrameItem C4 = new FrameItem(startByte: 8, startBit: 3, mask: 5, forcedValue: 7);
            public static readonly FrameItem C12 = new FrameItem(startByte: 9, startBit: 3, mask: 0, forcedValue: 7);
            public static readonly FrameItem C13 = new FrameItem(startByte: 10, startBit: 3, mask: 2, forcedValue: 7);
        }

        /// <summary>
        /// Contains items for Kunteng display settings protocols
        /// </summary>
        public static class KuntengDisplaySettings
        {
            /// <summary>
            /// Road covers KUNTENG_MSG_LENGTH bytes from byte 0, with the width multiplied by 8
            /// because startBit counts bits. OffRoad starts at byte KUNTENG_MSG_LENGTH, right where
            /// Road ends, so the two copies sit back to back and take twice that length. Changing
            /// the constant moves both items together.
            /// </summary>
            public static readonly FrameItem Road = new FrameItem(startByte: 0, startBit: MySettings.KUNTENG_MSG_LENGTH * 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoad = new FrameItem(startByte: MySettings.KUNTENG_MSG_LENGTH, startBit: MySettings.KUNTENG_MSG_LENGTH * 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for Lishui settings protocol
        /// </summary>
        public static class LishuiSettings
        {
            /// <summary>
            /// Lishui settings follow the Kunteng pattern of all-ones forcedValues per width. Byte
            /// 0 holds two single-bit items at bits 7 and 6 and a 6-bit field at bits 5 to 0 with
            /// forcedValue 63.
            /// </summary>
            public static readonly FrameItem RunningStrategy = new FrameItem(startByte: 0, startBit: 1, mask: 7, forcedValue: 1);
            public static readonly FrameItem DutyCycle = new FrameItem(startByte: 0, startBit: 1, mask: 6, forcedValue: 1);
            public static readonly FrameItem DelayStartMagnetsNumber = new FrameItem(startByte: 0, startBit: 6, mask: 0, forcedValue: 63);
            /// <summary>
            /// PASRation takes the whole of byte 1.
            /// </summary>
            public static readonly FrameItem PASRation = new FrameItem(startByte: 1, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 2 splits into bit 7, bit 6, a 2-bit field at bits 5 and 4 (width 2 at mask 4)
            /// and a 4-bit field at bits 3 to 0.
            /// </summary>
            public static readonly FrameItem ThrottleLimitedByPAS = new FrameItem(startByte: 2, startBit: 1, mask: 7, forcedValue: 1);
            public static readonly FrameItem ThrottleLimitedTo6kph = new FrameItem(startByte: 2, startBit: 1, mask: 6, forcedValue: 1);
            public static readonly FrameItem PASStartupAcceleration = new FrameItem(startByte: 2, startBit: 2, mask: 4, forcedValue: 3);
            public static readonly FrameItem SpeedSensorMagnets = new FrameItem(startByte: 2, startBit: 4, mask: 0, forcedValue: 15);
            /// <summary>
            /// Byte 3 holds a one-bit item named as the sign at bit 7 above a 7-bit
            /// VoltageCutoffDeviation at bits 6 to 0, whose forcedValue is 127. The deviation's
            /// magnitude and its sign are therefore read as separate items.
            /// </summary>
            public static readonly FrameItem VoltageCutoffDeviationSign = new FrameItem(startByte: 3, startBit: 1, mask: 7, forcedValue: 1);
            public static readonly FrameItem VoltageCutoffDeviation = new FrameItem(startByte: 3, startBit: 7, mask: 0, forcedValue: 127);
            /// <summary>
            /// Byte 4 splits into a 2-bit VoltageCutoffBase at bits 7 and 6 and a 6-bit
            /// CurrentLimit at bits 5 to 0.
            /// </summary>
            public static readonly FrameItem VoltageCutoffBase = new FrameItem(startByte: 4, startBit: 2, mask: 6, forcedValue: 3);
            public static readonly FrameItem CurrentLimit = new FrameItem(startByte: 4, startBit: 6, mask: 0, forcedValue: 63);
            public static readonly FrameItem Reserve1 = new FrameItem(startByte: 5, startBit: 2, mask: 0, forcedValue: 255);
            public static readonly FrameItem RunningStrategyNew = new FrameItem(startByte: 5, startBit: 2, mask: 0, forcedValue: 3);
            public static readonly FrameItem ShakeHands = new FrameItem(startByte: 5, startBit: 6, mask: 0, forcedValue: 63);
            /// <summary>
            /// Byte 6 holds SpeedLimit in bits 7 to 3 and WheelSize in bits 2 to 0, the highest
            /// byte any item in this table reaches.
            /// </summary>
            public static readonly FrameItem SpeedLimit = new FrameItem(startByte: 6, startBit: 5, mask: 3, forcedValue: 31);
            public static readonly FrameItem WheelSize = new FrameItem(startByte: 6, startBit: 3, mask: 0, forcedValue: 7);
        }

        /// <summary>
        /// Contains items for Lishui live output protocol
        /// </summary>
        public static class LishuiLive
        {
            /// <summary>
            /// MaximumPWM is the whole of byte 0. Every other item in this table is a single bit in
            /// byte 1.
            /// </summary>
            public static readonly FrameItem MaximumPWM = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem Lights = new FrameItem(startByte: 1, startBit: 1, mask: 0, forcedValue: 255);
            public static readonly FrameItem Reserve1 = new FrameItem(startByte: 1, startBit: 1, mask: 0, forcedValue: 255);
            /// <summary>
            /// LowBatteryVoltage at bit 5 and Cruise at bit 2 use forcedValue 1, the all-ones value
            /// for a one-bit field.
            /// </summary>
            public static readonly FrameItem LowBatteryVoltage = new FrameItem(startByte: 1, startBit: 1, mask: 5, forcedValue: 1);
            public static readonly FrameItem WalkSpeed = new FrameItem(startByte: 1, startBit: 1, mask: 0, forcedValue: 255);
            public static readonly FrameItem Reserve3 = new FrameItem(startByte: 1, startBit: 1, mask: 0, forcedValue: 255);
            public static readonly FrameItem Cruise = new FrameItem(startByte: 1, startBit: 1, mask: 2, forcedValue: 1);
            public static readonly FrameItem Reserve = new FrameItem(startByte: 1, startBit: 1, mask: 0, forcedValue: 255);
            public static readonly FrameItem Overspeed = new FrameItem(startByte: 1, startBit: 1, mask: 0, forcedValue: 1);
        }

        /// <summary>
        /// Contains items for Lishui display settings protocols
        /// </summary>
        public static class LishuiDisplaySettings
        {
            /// <summary>
            /// Four blocks sit back to back. With S = LISHUI_SETTINGS_MSG_LENGTH and L =
            /// LISHUI_LIVE_MSG_LENGHT, SettingsRoad starts at 0, SettingsOffRoad at S, LiveRoad at
            /// 2S and LiveOffRoad at 2S + L, for 2S + 2L bytes in total. For example, S = 7 and L =
            /// 2 give starts 0, 7, 14 and 16 and a total of 18 bytes.
            /// </summary>
            public static readonly FrameItem SettingsRoad = new FrameItem(startByte: 0, startBit: MySettings.LISHUI_SETTINGS_MSG_LENGTH * 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem SettingsOffRoad = new FrameItem(startByte: MySettings.LISHUI_SETTINGS_MSG_LENGTH, startBit: MySettings.LISHUI_SETTINGS_MSG_LENGTH * 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// The LiveRoad start depends only on the settings length, and its width depends only
            /// on the live length, so changing either constant keeps the blocks contiguous.
            /// </summary>
            public static readonly FrameItem LiveRoad = new FrameItem(startByte: MySettings.LISHUI_SETTINGS_MSG_LENGTH * 2, startBit: MySettings.LISHUI_LIVE_MSG_LENGHT * 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem LiveOffRoad = new FrameItem(startByte: MySettings.LISHUI_SETTINGS_MSG_LENGTH * 2 + MySettings.LISHUI_LIVE_MSG_LENGHT, startBit: MySettings.LISHUI_LIVE_MSG_LENGHT * 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for Bafang motor version protocol
        /// </summary>
        public static class BafangMotorVersion
        {
            /// <summary>
            /// Manufacturer and Model are 32 bits each over bytes 0 to 7. HwVersion takes bytes 8
            /// and 9, FwVersion bytes 10 to 13, and Voltage and MaxCurrent bytes 14 and 15, sixteen
            /// bytes in all.
            /// </summary>
            public static readonly FrameItem Manufacturer = new FrameItem(startByte: 0, startBit: 32, mask: 0, forcedValue: 255);
            public static readonly FrameItem Model = new FrameItem(startByte: 4, startBit: 32, mask: 0, forcedValue: 255);
            public static readonly FrameItem HwVersion = new FrameItem(startByte: 8, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem FwVersion = new FrameItem(startByte: 10, startBit: 32, mask: 0, forcedValue: 255);
            public static readonly FrameItem Voltage = new FrameItem(startByte: 14, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem MaxCurrent = new FrameItem(startByte: 15, startBit: 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for Bafang torque live protocol
        /// </summary>
        public static class BafangTorqueLive
        {
            /// <summary>
            /// The live torque frame spans bytes 0 to 8. Because SpeedSignalLevel is a single byte
            /// at 2, the 16-bit LevelHighTime, LevelLowTime and TorqueVoltage begin at the odd
            /// offsets 3, 5 and 7.
            /// </summary>
            public static readonly FrameItem SpeedSinalACC = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem SpeedSignalLevel = new FrameItem(startByte: 2, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem LevelHighTime = new FrameItem(startByte: 3, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem LevelLowTime = new FrameItem(startByte: 5, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem TorqueVoltage = new FrameItem(startByte: 7, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for Bafang torque settings compact protocol
        /// </summary>
        public static class BafangTorqueSettingsCompact
        {
            /// <summary>
            /// Voltages spans TorqueVoltagesSize bytes from 0, but ZeroSpeedBoostTime is fixed at
            /// the literal byte 22. The items sit back to back only while TorqueVoltagesSize is 22,
            /// so a size change also needs the two literal startBytes updated.
            /// </summary>
            public static readonly FrameItem Voltages = new FrameItem(startByte: 0, startBit: Utils.Definitions.BafangDefinitions.TorqueVoltagesSize * 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem ZeroSpeedBoostTime = new FrameItem(startByte: 22, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Speeds starts at the literal byte 23, right after the one-byte ZeroSpeedBoostTime,
            /// and spans TorqueSpeedsSize bytes.
            /// </summary>
            public static readonly FrameItem Speeds = new FrameItem(startByte: 23, startBit: Utils.Definitions.BafangDefinitions.TorqueSpeedsSize * 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains itemd for Asi Basic settings protocol
        /// </summary>
        public static class AsiSettings
        {
            /// <summary>
            /// The three 16-bit values at bytes 0 to 5 are followed by five single bytes at 6 to
            /// 10, an eleven-byte layout with no scaling on any item.
            /// </summary>
            public static readonly FrameItem ThrottleMaxPower = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem PasMaxPower = new FrameItem(startByte: 2, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem MotorCurrent = new FrameItem(startByte: 4, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RegenRatio = new FrameItem(startByte: 6, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem ThrottleMaxSpeed = new FrameItem(startByte: 7, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem PasMaxSpeed = new FrameItem(startByte: 8, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem BatteryCurrentLimit = new FrameItem(startByte: 9, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem FieldWeakening = new FrameItem(startByte: 10, startBit: 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains itemd for Asi Luna basic settings protocol
        /// </summary>
        public static class AsiLunaSettingsGeneric
        {
            /// <summary>
            /// ParametersNumber has forcedValue 5, and exactly five value items follow it. Those
            /// values are 16 bits wide at bytes 2, 5, 8, 11 and 14, a stride of three bytes, so
            /// bytes 1, 4, 7, 10 and 13 belong to no item. The last two constructor arguments are
            /// passed by position, not by name.
            /// </summary>
            public static readonly FrameItemAsi ParametersNumber = new FrameItemAsi(startByte: 0, startBit: 8, mask: 0, scaling: 1, forcedValue: 5);
            public static readonly FrameItemAsi MaxRegenBrakingTorque = new FrameItemAsi(startByte: 2, startBit: 16, mask: 0, scaling: 40.96, 0, 154);
            public static readonly FrameItemAsi MaximumFieldWeakening = new FrameItemAsi(startByte: 5, startBit: 16, mask: 0, scaling: 40.96, 0, 129);
            public static readonly FrameItemAsi TrottleDeadbandThreshold = new FrameItemAsi(startByte: 8, startBit: 16, mask: 0, scaling: 4096, 0, 151);
            public static readonly FrameItemAsi PositiveMotoringTorque = new FrameItemAsi(startByte: 11, startBit: 16, mask: 0, scaling: 1, 0, 220);
            public static readonly FrameItemAsi EngineBrakingTorque = new FrameItemAsi(startByte: 14, startBit: 16, mask: 0, scaling: 40.96, 0, 177);
            /// <summary>
            /// Reserved is 384 bits, 48 bytes, covering bytes 16 to 63, so the frame is 64 bytes
            /// long. Its forcedValue is 0, not the 5 used by ParametersNumber.
            /// </summary>
            public static readonly FrameItemAsi Reserved = new FrameItemAsi(startByte: 16, startBit: 384, mask: 0, scaling: 1, forcedValue: 0);
        }

        /// <summary>
        /// Uses the same three-byte stride as AsiLunaSettingsGeneric: ParametersNumber at byte 0
        /// with forcedValue 8, then eight 16-bit values at bytes 2, 5, 8, 11, 14, 17, 20 and 23.
        /// The last one ends at byte 24. The final positional argument differs for each item: 1,
        /// then 3 through 9.
        /// </summary>
        public static class EggProtocolSettings
        {
            public static readonly FrameItemEggProtocol ParametersNumber = new FrameItemEggProtocol(startByte: 0, startBit: 8, mask: 0, scaling: 1, forcedValue: 8);
            /// <summary>
            /// MotorCurrentLimit is the only value in this table with a scaling other than 1.
            /// </summary>
            public static readonly FrameItemEggProtocol MotorCurrentLimit = new FrameItemEggProtocol(startByte: 2, startBit: 16, mask: 0, scaling: 0.1, 0, 1);
            public static readonly FrameItemEggProtocol BatteryCurrentLimit = new FrameItemEggProtocol(startByte: 5, startBit: 16, mask: 0, scaling: 1, 0, 3);
            public static readonly FrameItemEggProtocol ThrottleMaxPower = new FrameItemEggProtocol(startByte: 8, startBit: 16, mask: 0, scaling: 1, 0, 4);
            public static readonly FrameItemEggProtocol PasMaxPower = new FrameItemEggProtocol(startByte: 11, startBit: 16, mask: 0, scaling: 1, 0, 5);
            public static readonly FrameItemEggProtocol ThrottleMaxSpeed = new FrameItemEggProtocol(startByte: 14, startBit: 16, mask: 0, scaling: 1, 0, 6);
            public static readonly FrameItemEggProtocol PasMaxSpeed = new FrameItemEggProtocol(startByte: 17, startBit: 16, mask: 0, scaling: 1, 0, 7);
            public static readonly FrameItemEggProtocol RegenRatio = new FrameItemEggProtocol(startByte: 20, startBit: 16, mask: 0, scaling: 1, 0, 8);
            public static readonly FrameItemEggProtocol FieldWeakening = new FrameItemEggProtocol(startByte: 23, startBit: 16, mask: 0, scaling: 1, 0, 9);
        }

        /// <summary>
        /// Contains item for Asi password protocol
        /// </summary>
        public static class AsiPassword
        {
            /// <summary>
            /// The password is a single 16-bit item at bytes 0 and 1.
            /// </summary>
            public static readonly FrameItem Password = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains item for Odo offset protocol
        /// </summary>
        public static class OdoOffset
        {
            /// <summary>
            /// The odometer offset is a single 16-bit item at bytes 0 and 1. DisplayStatsId0BV02
            /// carries an OdoDistanceOffset of the same width at byte 47.
            /// </summary>
            public static readonly FrameItem Distance = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for MW bms status protocol
        /// </summary>
        public static class BmsStatusMw
        {
            /// <summary>
            /// Nine 16-bit fields fill bytes 0 to 17, five single bytes follow at 18 to 22, and
            /// Temperature closes the frame as a 16-bit value at bytes 23 and 24, 25 bytes in all.
            /// Only the first four items carry a scaling, each .01.
            /// </summary>
            public static readonly FrameItem TotalVoltage = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem Current = new FrameItem(startByte: 2, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem RemainingCapacity = new FrameItem(startByte: 4, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem TypicalCapacity = new FrameItem(startByte: 6, startBit: 16, mask: 0, forcedValue: 255, scaling: .01);
            public static readonly FrameItem CycleTimes = new FrameItem(startByte: 8, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem ProductionDate = new FrameItem(startByte: 10, startBit: 16, mask: 0, forcedValue: 255);
            /// <summary>
            /// BalanceStatus and BlalanceStatusHigh are two adjacent 16-bit items at bytes 12 to 13
            /// and 14 to 15.
            /// </summary>
            public static readonly FrameItem BalanceStatus = new FrameItem(startByte: 12, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem BlalanceStatusHigh = new FrameItem(startByte: 14, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem ProtectionStatus = new FrameItem(startByte: 16, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem SoftwareVersion = new FrameItem(startByte: 18, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem RSOC = new FrameItem(startByte: 19, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem FETControllingStatus = new FrameItem(startByte: 20, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem BatterySeriesNumber = new FrameItem(startByte: 21, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem NTCNumbers = new FrameItem(startByte: 22, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem Temperature = new FrameItem(startByte: 23, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for Bafang mode settings protocol
        /// </summary>
        public static class BafangMode
        {
            /// <summary>
            /// Basic is 224 bits, 28 bytes, over bytes 0 to 27. Pedal is 120 bits, 15 bytes, over
            /// 28 to 42. Throttle is 80 bits, 10 bytes, over 43 to 52. Each start equals the
            /// previous start plus its width divided by 8, and the whole mode block is 53 bytes.
            /// </summary>
            public static readonly FrameItem Basic = new FrameItem(startByte: 0, startBit: 224, mask: 0, forcedValue: 255);
            public static readonly FrameItem Pedal = new FrameItem(startByte: 28, startBit: 120, mask: 0, forcedValue: 255);
            public static readonly FrameItem Throttle = new FrameItem(startByte: 43, startBit: 80, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for Bafang Display settings protocol
        /// </summary>
        public static class BafangDisplaySettings
        {
            /// <summary>
            /// Road and OffRoad are each 424 bits, 53 bytes, the same size as the BafangMode block.
            /// OffRoad starts at byte 53, right after Road, so both copies together take 106 bytes.
            /// </summary>
            public static readonly FrameItem Road = new FrameItem(startByte: 0, startBit: 424, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoad = new FrameItem(startByte: 53, startBit: 424, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for ASI version read log protocol
        /// </summary>
        public static class AsiVersionRead
        {
            /// <summary>
            /// The four Asi read tables share one layout: three one-byte header items at bytes 0 to
            /// 2 and a 16-bit Register at bytes 3 and 4. Only this table scales Register, by .001.
            /// </summary>
            public static readonly FrameItem SlaveID = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem FunctionCode = new FrameItem(startByte: 1, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem NumberOfRegisters = new FrameItem(startByte: 2, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem Register = new FrameItem(startByte: 3, startBit: 16, mask: 0, forcedValue: 255, scaling: .001);
        }

        /// <summary>
        /// Contains items for ASI max current read log protocol
        /// </summary>
        public static class AsiMaxCurrentRead
        {
            /// <summary>
            /// Same positions as AsiVersionRead, but Register has no scaling argument.
            /// </summary>
            public static readonly FrameItem SlaveID = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem FunctionCode = new FrameItem(startByte: 1, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem NumberOfRegisters = new FrameItem(startByte: 2, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem Register = new FrameItem(startByte: 3, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for ASI max voltage read log protocol
        /// </summary>
        public static class AsiMaxVoltageRead
        {
            public static readonly FrameItem SlaveID = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem FunctionCode = new FrameItem(startByte: 1, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem NumberOfRegisters = new FrameItem(startByte: 2, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem Register = new FrameItem(startByte: 3, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for ASI rated system voltage read log protocol
        /// </summary>
        public static class AsiRatedSystemVoltageRead
        {
            public static readonly FrameItem SlaveID = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem FunctionCode = new FrameItem(startByte: 1, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem NumberOfRegisters = new FrameItem(startByte: 2, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem Register = new FrameItem(startByte: 3, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for ASI rated rpm read log protocol
        /// </summary>
        public static class AsiRatedRpmRead
        {
            /// <summary>
            /// Same five-byte layout as the other Asi read tables, with an unscaled 16-bit Register
            /// at bytes 3 and 4.
            /// </summary>
            public static readonly FrameItem SlaveID = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem FunctionCode = new FrameItem(startByte: 1, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem NumberOfRegisters = new FrameItem(startByte: 2, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem Register = new FrameItem(startByte: 3, startBit: 16, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Contains items for ASI Assist levels Map protocol
        /// </summary>
        public static class AssistLevelsMap
        {
            /// <summary>
            /// Uses the same byte offsets, widths, forced values and trailing positional ids as
            /// AsiLunaSettingsGeneric: a count byte, five 16-bit values on a three-byte stride and
            /// a 48-byte Reserved tail, 64 bytes in total.
            /// </summary>
            public static readonly FrameItemAsi ParametersNumber = new FrameItemAsi(startByte: 0, startBit: 8, mask: 0, scaling: 1, forcedValue: 5);
            public static readonly FrameItemAsi MaxRegenBrakingTorque = new FrameItemAsi(startByte: 2, startBit: 16, mask: 0, scaling: 40.96, 0, 154);
            public static readonly FrameItemAsi MaximumFieldWeakening = new FrameItemAsi(startByte: 5, startBit: 16, mask: 0, scaling: 40.96, 0, 129);
            public static readonly FrameItemAsi TrottleDeadbandThreshold = new FrameItemAsi(startByte: 8, startBit: 16, mask: 0, scaling: 4096, 0, 151);
            public static readonly FrameItemAsi PositiveMotoringTorque = new FrameItemAsi(startByte: 11, startBit: 16, mask: 0, scaling: 1, 0, 220);
            public static readonly FrameItemAsi EngineBrakingTorque = new FrameItemAsi(startByte: 14, startBit: 16, mask: 0, scaling: 1, 0, 177);
            public static readonly FrameItemAsi Reserved = new FrameItemAsi(startByte: 16, startBit: 384, mask: 0, scaling: 1, forcedValue: 0);
        }

        /// <summary>
        /// TurnType is byte 0, DistanceToTurn and EstimatedTimeOfArrival are 32 bits each over
        /// bytes 1 to 4 and 5 to 8, and StringToDisplay spans 21 bytes from 9 to 29. The frame is
        /// 30 bytes long.
        /// </summary>
        public static class DirectionsInfoV1
        {
            public static readonly FrameItem TurnType = new FrameItem(startByte: 0, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem DistanceToTurn = new FrameItem(startByte: 1, startBit: 32, mask: 0, forcedValue: 255);
            public static readonly FrameItem EstimatedTimeOfArrival = new FrameItem(startByte: 5, startBit: 32, mask: 0, forcedValue: 255);
            /// <summary>
            /// The width is written as 21 * 8 because startBit counts bits while the text length is
            /// in bytes.
            /// </summary>
            public static readonly FrameItem StringToDisplay = new FrameItem(startByte: 9, startBit: 21 * 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// Two single-bit items at bits 7 and 6 of byte 0, the whole of this layout.
        /// </summary>
        public static class ControllerValues
        {
            public static readonly FrameItem ControllerVoltage = new FrameItem(startByte: 0, startBit: 1, mask: 7, forcedValue: 255);
            public static readonly FrameItem ControllerBattery = new FrameItem(startByte: 0, startBit: 1, mask: 6, forcedValue: 255);
        }

        /// <summary>
        /// The live frame spans 20 bytes: a 3-byte Header, a DriveMode byte, two packed flag bytes,
        /// a run of settings values from byte 6 to 17, another packed byte at 18 and a Checksum at
        /// 19.
        /// </summary>
        public static class Li2LiveFrame
        {

            public static readonly FrameItem Header = new FrameItem(startByte: 0, startBit: 24, mask: 0, forcedValue: 255);
            public static readonly FrameItem DriveMode = new FrameItem(startByte: 3, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 4 holds ReverseGear at bit 7, DualDrive at bit 6 and a 6-bit Level at bits 5 to
            /// 0.
            /// </summary>
            public static readonly FrameItem ReverseGear = new FrameItem(startByte: 4, startBit: 1, mask: 7, forcedValue: 255);
            public static readonly FrameItem DualDrive = new FrameItem(startByte: 4, startBit: 1, mask: 6, forcedValue: 255);
            public static readonly FrameItem Level = new FrameItem(startByte: 4, startBit: 6, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 5 is eight single-bit items at positions 7 down to 0 and fills the byte
            /// exactly.
            /// </summary>
            public static readonly FrameItem ControllerLock = new FrameItem(startByte: 5, startBit: 1, mask: 7, forcedValue: 255);
            public static readonly FrameItem ZeroStart = new FrameItem(startByte: 5, startBit: 1, mask: 6, forcedValue: 255);
            public static readonly FrameItem LightControl = new FrameItem(startByte: 5, startBit: 1, mask: 5, forcedValue: 255);
            public static readonly FrameItem CommFailure = new FrameItem(startByte: 5, startBit: 1, mask: 4, forcedValue: 255);
            public static readonly FrameItem WalkModeTrigger = new FrameItem(startByte: 5, startBit: 1, mask: 3, forcedValue: 255);
            public static readonly FrameItem ExceedSpeedLimit = new FrameItem(startByte: 5, startBit: 1, mask: 2, forcedValue: 255);
            public static readonly FrameItem WalkHold = new FrameItem(startByte: 5, startBit: 1, mask: 1, forcedValue: 255);
            public static readonly FrameItem WalkToggle = new FrameItem(startByte: 5, startBit: 1, mask: 0, forcedValue: 255);
            public static readonly FrameItem SpeedMeasuringMagnets = new FrameItem(startByte: 6, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// WheelDiameterInch is 16 bits at bytes 7 and 8, scaled by .1. ControllerUndervoltage
            /// at bytes 14 and 15 is the only other scaled item, also .1.
            /// </summary>
            public static readonly FrameItem WheelDiameterInch = new FrameItem(startByte: 7, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem PowerSensitivity = new FrameItem(startByte: 9, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem AssistedStartStrength = new FrameItem(startByte: 10, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// SpeedLimit is 16 bits over bytes 11 and 12, wider than the single-byte
            /// ControllerCurrentLimit that follows at 13.
            /// </summary>
            public static readonly FrameItem SpeedLimit = new FrameItem(startByte: 11, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem ControllerCurrentLimit = new FrameItem(startByte: 13, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem ControllerUndervoltage = new FrameItem(startByte: 14, startBit: 16, mask: 0, forcedValue: 255, scaling: .1);
            public static readonly FrameItem PWMDutyCycle = new FrameItem(startByte: 16, startBit: 16, mask: 0, forcedValue: 255);
            /// <summary>
            /// Byte 18 holds four flags at bits 7 to 4 and MagneticDiscType in the low nibble,
            /// 1+1+1+1+4 = 8 bits.
            /// </summary>
            public static readonly FrameItem Reverse = new FrameItem(startByte: 18, startBit: 1, mask: 7, forcedValue: 255);
            public static readonly FrameItem AutoCruise = new FrameItem(startByte: 18, startBit: 1, mask: 6, forcedValue: 255);
            public static readonly FrameItem Brake = new FrameItem(startByte: 18, startBit: 1, mask: 5, forcedValue: 255);
            public static readonly FrameItem OneClickSpeedLimit = new FrameItem(startByte: 18, startBit: 1, mask: 4, forcedValue: 255);
            public static readonly FrameItem MagneticDiscType = new FrameItem(startByte: 18, startBit: 4, mask: 0, forcedValue: 255);
            /// <summary>
            /// Checksum is byte 19, the last byte of the frame.
            /// </summary>
            public static readonly FrameItem Checksum = new FrameItem(startByte: 19, startBit: 8, mask: 0, forcedValue: 255);
        }

        /// <summary>
        /// The settings frame is six eight-byte blocks, one for each of three levels in road and in
        /// off-road. Within a block, phase current is at +0, battery current at +2, PowerhW at +4
        /// (all 16 bits), speed percent at +6 and power level at +7. Road levels 1 to 3 start at 0,
        /// 8 and 16, and off-road levels at 24, 32 and 40; OffRoadPowerhW2, for example, is 24 + 8
        /// + 4 = 36.
        /// </summary>
        public static class LevcanBasicSettingsFrame
        {
            public static readonly FrameItem RoadPhaseCurrent1 = new FrameItem(startByte: 0, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadBatteryCurrent1 = new FrameItem(startByte: 2, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadPowerhW1 = new FrameItem(startByte: 4, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadSpeedPercent1 = new FrameItem(startByte: 6, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadPowerLevel1 = new FrameItem(startByte: 7, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadPhaseCurrent2 = new FrameItem(startByte: 8, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadBatteryCurrent2 = new FrameItem(startByte: 10, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadPowerhW2 = new FrameItem(startByte: 12, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadSpeedPercent2 = new FrameItem(startByte: 14, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadPowerLevel2 = new FrameItem(startByte: 15, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadPhaseCurrent3 = new FrameItem(startByte: 16, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadBatteryCurrent3 = new FrameItem(startByte: 18, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadPowerhW3 = new FrameItem(startByte: 20, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadSpeedPercent3 = new FrameItem(startByte: 22, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem RoadPowerLevel3 = new FrameItem(startByte: 23, startBit: 8, mask: 0, forcedValue: 255);
            /// <summary>
            /// The off-road half starts at byte 24 and mirrors the road half field for field,
            /// ending with OffRoadPowerLevel3 at byte 47, for 48 bytes in all.
            /// </summary>
            public static readonly FrameItem OffRoadPhaseCurrent1 = new FrameItem(startByte: 24, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadBatteryCurrent1 = new FrameItem(startByte: 26, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadPowerhW1 = new FrameItem(startByte: 28, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadSpeedPercent1 = new FrameItem(startByte: 30, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadPowerLevel1 = new FrameItem(startByte: 31, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadPhaseCurrent2 = new FrameItem(startByte: 32, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadBatteryCurrent2 = new FrameItem(startByte: 34, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadPowerhW2 = new FrameItem(startByte: 36, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadSpeedPercent2 = new FrameItem(startByte: 38, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadPowerLevel2 = new FrameItem(startByte: 39, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadPhaseCurrent3 = new FrameItem(startByte: 40, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadBatteryCurrent3 = new FrameItem(startByte: 42, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadPowerhW3 = new FrameItem(startByte: 44, startBit: 16, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadSpeedPercent3 = new FrameItem(startByte: 46, startBit: 8, mask: 0, forcedValue: 255);
            public static readonly FrameItem OffRoadPowerLevel3 = new FrameItem(startByte: 47, startBit: 8, mask: 0, forcedValue: 255);
        }
    }
}
