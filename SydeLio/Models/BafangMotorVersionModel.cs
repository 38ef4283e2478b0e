using System;
using SydeLio.MessageExtractors;
using SydeLio.Utils.Definitions;

namespace SydeLio.Models
{
    /// <summary>
    /// Motor identity. Voltage is an index into BafangDefinitions.BafangVoltageProtectionDefinitions.
    /// </summary>
    public class BafangMotorVersionModel
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string HwVersion { get; set; }
        public string FwVersion { get; set; }
        public byte Voltage { get; set; }
        public byte MaxCurrent { get; set; }

        private BafangDefinitions.BafangVoltageProtectionInterval? VoltageDefinition
            => Voltage < BafangDefinitions.BafangVoltageProtectionDefinitions.Count ? BafangDefinitions.BafangVoltageProtectionDefinitions[Voltage] : null;

        public string VoltageStr => VoltageDefinition?.ToString() ?? $"{Voltage}";

        /// <summary>
        /// Allowed low battery protection, in volts: (lowest, highest). An unknown voltage index
        /// allows any value.
        /// </summary>
        public Tuple<int, int> VoltageRange
            => VoltageDefinition is { } def ? Tuple.Create(def.ProtectionIntervalLowV, def.ProtectionIntervalHighV) : Tuple.Create(0, (int)byte.MaxValue);

        /// <summary>
        /// Reads a version reply frame as stored in the cache or a profile.
        /// </summary>
        public void FromBinaryFrame(byte[] frame)
        {
            var version = new BafangMotorExtractor(frame).Version;
            Manufacturer = version.Manufacturer;
            Model = version.Model;
            HwVersion = version.HwVersion;
            FwVersion = version.FwVersion;
            Voltage = version.Voltage;
            MaxCurrent = version.MaxCurrent;
        }
    }
}
