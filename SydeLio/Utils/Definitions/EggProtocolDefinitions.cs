/*
 * Holds the fixed data for the egg protocol settings: register addresses, the ordered list of
 * setting frames, road and off-road default values, and the text for each status byte. Every field
 * is static and built once when the class is first used. The lists and default objects are
 * therefore shared single instances, and any change made to one is seen by every reader.
 */
using System.Collections.Generic;
using SydeLio.Models;
using SydeLio.Utils.Frames;
using SydeLio.ViewModels;

namespace SydeLio.Utils.Definitions
{
    public static class EggProtocolDefinitions
    {
        /// <summary>
        /// Addresses run 0x01 and 0x03 through 0x09, and 0x02 has no name. Casting that byte to
        /// this enum yields an unnamed value rather than failing.
        /// </summary>
        public enum EggProtocolAddresses
        {
            MotorCurrentLimit = 0x01,
            BatteryCurrentLimit = 0x03,
            ThrottleMaxPower = 0x04,
            PasMaxPower = 0x05,
            ThrottleMaxSpeed = 0x06,
            PasMaxSpeed = 0x07,
            RegenRatio = 0x08,
            FieldWeakening = 0x09
        }
        /// <summary>
        /// Entries follow the same order as the address enum, from MotorCurrentLimit to
        /// FieldWeakening.
        /// </summary>
        public static List<FrameItemEggProtocol> EggParamList = new List<FrameItemEggProtocol>
        {
            Frame.EggProtocolSettings.MotorCurrentLimit,
            Frame.EggProtocolSettings.BatteryCurrentLimit,
            Frame.EggProtocolSettings.ThrottleMaxPower,
            Frame.EggProtocolSettings.PasMaxPower,
            Frame.EggProtocolSettings.ThrottleMaxSpeed,
            Frame.EggProtocolSettings.PasMaxSpeed,
            Frame.EggProtocolSettings.RegenRatio,
            Frame.EggProtocolSettings.FieldWeakening
        };

        /// <summary>
        /// Values are kept as strings, the form the view model properties take. Road mode uses 250
        /// for both power limits and 0 field weakening, while off-road raises these to 1000, 500
        /// and 25.
        /// </summary>
        public static EggProtocolSettingsModeViewModel RoadDefault = new EggProtocolSettingsModeViewModel()
        {
            ThrottleMaxPower = "250",
            PasMaxPower = "250",
            MotorCurrentLimit = "30",
            RegenRatio = "0",
            ThrottleMaxSpeed = "6",
            PasMaxSpeed = "25",
            BatteryCurrentLimit = "100",
            FieldWeakening = "0"
        };
        public static EggProtocolSettingsModeViewModel OffRoadDefault = new EggProtocolSettingsModeViewModel()
        {
            ThrottleMaxPower = "1000",
            PasMaxPower = "500",
            MotorCurrentLimit = "50",
            RegenRatio = "0",
            ThrottleMaxSpeed = "40",
            PasMaxSpeed = "40",
            BatteryCurrentLimit = "100",
            FieldWeakening = "25"
        };

        /// <summary>
        /// Codes are grouped by high nibble: 0x1x controller, 0x3x motor, 0x4x sensors, 0x5x
        /// temperature and 0x6x communication. A code not listed makes the indexer throw
        /// KeyNotFoundException, so device bytes need TryGetValue. A repeated key would make the
        /// static initializer throw.
        /// </summary>
        public static Dictionary<byte, string> EggProtocolErrorCodes 
            = new Dictionary<byte, string>
        {
            // Status, 0x00 Normal
            { 0x00, "Normal" },
            // Controller fault
            { 0x10, "Controller over voltage" },
            { 0x11, "Controller under voltage" },
            { 0x12, "Current sensor over current" },
            { 0x13, "Current instantaneous phase over current" },
            { 0x14, "Controller internal controller error" },
            { 0x15, "Controller temperature sensor fault" },
            // Motor fault
            {0x30, "Motor Hall sensor fault" },
            { 0x31, "Motor phase wires fault" },
            { 0x32, "Motor temperature sensor fault" },
            // Sensor fault
            // Throttle fault
            { 0x40, "Throttle voltage outside range" },
            // Other fault
            { 0x41, "Throttle fault" },
            { 0x42, "PAS fault" },
            { 0x43, "Brake fault" },
            { 0x44, "Speed sensor fault" },
            { 0x45, "Light fault" },
            { 0x46, "Torque sensor torque signal fault" },
            { 0x47, "Torque sensor speed signal fault" },
            { 0x48, "BMS fault" },
            { 0x49, "Battery temperature sensor fault" },
            // Temperature error
            { 0x50, "Controller over temperature" },
            { 0x51, "Motor over temperature" },
            { 0x52, "Battery over temperature" },
            // Communication error
            { 0x60, "Communication fault" }
        };
    }
}
