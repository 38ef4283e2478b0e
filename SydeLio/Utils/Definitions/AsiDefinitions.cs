/*
 * Holds fixed reference values for ASI controllers. These are default numeric settings, road and
 * off-road defaults as text for the settings view models, matching Luna variants, passwords,
 * register and address constants, and a table from error byte to description. Nothing here is
 * computed; other code reads these shared instances and constants.
 */
namespace SydeLio.Utils.Definitions
{
    using SydeLio.Models;
    using SydeLio.Utils.Extensions;
    using SydeLio.ViewModels;
    using System;
    using System.Collections.Generic;

    public static class AsiDefinitions
    {
        /// <summary>
        /// This is a single shared instance. The field is static but not readonly, so replacing it
        /// or changing one of its properties affects every later reader. The same holds for each
        /// model field below.
        /// </summary>
        public static AsiSettingsModel Default = new AsiSettingsModel()
        {
            ThrottleMaxPower    =  250,
            PasMaxPower         =  250,
            MotorCurrent        =   30,
            RegenRatio          =    0,
            ThrottleMaxSpeed    =   25,
            PasMaxSpeed         =   25,
            BatteryCurrentLimit =  100,
            FieldWeakening      =    0,
        };

        /// <summary>
        /// The view model takes text, so the values are strings. Road ThrottleMaxSpeed is 6 while
        /// PasMaxSpeed stays at 25, unlike Default, where both are 25.
        /// </summary>
        public static AsiSettingsModeViewModel RoadDefault = new AsiSettingsModeViewModel()
        {
            ThrottleMaxPower    = "250",
            PasMaxPower         = "250",
            MotorCurrent        = "30",
            RegenRatio          = "0",
            ThrottleMaxSpeed    = "6",
            PasMaxSpeed         = "25",
            BatteryCurrentLimit = "100",
            FieldWeakening      = "0",
        };

        /// <summary>
        /// Off-road raises throttle power to 1000, PAS power to 500, motor current to 50 and both
        /// speed limits to 40. It is the only ASI default here with a non-zero FieldWeakening (25).
        /// </summary>
        public static AsiSettingsModeViewModel OffRoadDefault = new AsiSettingsModeViewModel()
        {
            ThrottleMaxPower    = "1000",
            PasMaxPower         = "500",
            MotorCurrent        = "50",
            RegenRatio          = "0",
            ThrottleMaxSpeed    = "40",
            PasMaxSpeed         = "40",
            BatteryCurrentLimit = "100",
            FieldWeakening      = "25",
        };

        /// <summary>
        /// Every Luna numeric default is zero, while the text defaults below are not.
        /// </summary>
        public static AsiLunaSettingsModel LunaDefault = new AsiLunaSettingsModel()
        {
            MaxRegenBrakingTorque  = 0,
            MaximumFieldWeakening = 0,
            TrottleDeadbandThreshold = 0,
            PositiveMotoringTorque = 0,
            EngineBrakingTorque = 0
        };

        public static AsiLunaSettingsModeViewModel LunaRoadDefault = new AsiLunaSettingsModeViewModel()
        {
            MaxRegenBrakingTorque = "20",
            MaximumFieldWeakening = "10",
            TrottleDeadbandThreshold = "0.2",
            PositiveMotoringTorque = "150",
            EngineBrakingTorque = "5"
        };
        /// <summary>
        /// Holds the same values as LunaRoadDefault but is a separate instance, so editing one
        /// leaves the other unchanged.
        /// </summary>
        public static AsiLunaSettingsModeViewModel LunaOffRoadDefault = new AsiLunaSettingsModeViewModel()
        {
            MaxRegenBrakingTorque = "20",
            MaximumFieldWeakening = "10",
            TrottleDeadbandThreshold = "0.2",
            PositiveMotoringTorque = "150",
            EngineBrakingTorque = "5"
        };

        public const Int16 PasswordLuna  = 2211;
        public const Int16 PasswordDefault = 0;

        /// <summary>
        /// Int16.MaxValue is 32767.
        /// </summary>
        public const Int16 SaveToFlashCommand = Int16.MaxValue;
        public const Int32 MaxForwardRegisters = 26;

        public const UInt16 StartAddressChunk1 = 0x0000;
        public const UInt16 StartAddressChunk2 = 0x0700;

        /// <summary>
        /// Codes not listed, such as 0x01 or 0x29, have no entry, so a lookup through the indexer
        /// throws KeyNotFoundException; TryGetValue or GetValueOrDefault avoids this. The entries
        /// run without gaps from 0x10 to 0x28, plus 0x00 and 0xf5.
        /// </summary>
        public static Dictionary<byte, string> AsiErrorCodes = new Dictionary<byte, string>
        {
            { 0x00, "Normal" },
            { 0x10, "Controller over voltage" },
            { 0x11, "Phase over current" },
            { 0x12, "Current sensor calibration" },
            { 0x13, "Current sensor over current" },
            { 0x14, "Controller over temperature" },
            { 0x15, "Motor Hall sensor fault" },
            { 0x16, "Controller under voltage" },
            { 0x17, "POST static gating test" },
            { 0x18, "Network communication timeout" },
            { 0x19, "Instantaneous phase over current" },
            { 0x1a, "Motor over temperature" },
            { 0x1b, "Throttle voltage outside range" },
            { 0x1c, "Instantaneous controller over voltage" },
            { 0x1d, "Internal error" },
            { 0x1e, "POST dynamic gating test" },
            { 0x1f, "Instantaneous under voltage" },
            { 0x20, "Parameter CRC" },
            { 0x21, "Current Scaling" },
            { 0x22, "Voltage Scaling" },
            { 0x23, "Headlight Undervoltage" },
            { 0x24, "Torque sensor" },
            { 0x25, "CAN bus" },
            { 0x26, "Hall Stall" },
            { 0x27, "Bootloader" },
            { 0x28, "Parameter2CRC" },
            { 0xf5, "Password protection detected" },
        };
    }
}
