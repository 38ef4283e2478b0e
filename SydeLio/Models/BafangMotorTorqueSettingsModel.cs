using System.Collections.Generic;
using System.Linq;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;

namespace SydeLio.Models
{
    /// <summary>
    /// Torque sensor settings (Frame.BafangTorqueSettingsCompact): 16-bit big-endian voltages in
    /// mV named by BafangTorqueVoltagesNames, the zero speed boost time, then one block of values
    /// per speed step named by BafangTorqueSpeedsNames. Missing bytes read as 0.
    /// </summary>
    public class BafangMotorTorqueSettingsModel
    {
        /// <summary>
        /// Torque in kg at the ends of the DeltaVoltage bands, in the order of the names.
        /// </summary>
        private static readonly int[] DeltaBandsKg = { 0, 5, 10, 15, 20, 30, 40, 50, 60 };

        public Dictionary<string, ushort> Voltages { get; } = new Dictionary<string, ushort>();
        public byte ZeroSpeedBoostTime { get; set; }
        public Dictionary<string, BafangMotorTorqueSpeedValuesModel> Speeds { get; } = new Dictionary<string, BafangMotorTorqueSpeedValuesModel>();

        public BafangMotorTorqueSettingsModel(byte[] data)
        {
            var voltages = data.GetSlice(Frame.BafangTorqueSettingsCompact.Voltages);
            for (int i = 0; i < BafangDefinitions.BafangTorqueVoltagesNames.Count; i++)
            {
                var bytes = voltages.GetSlice(i * BafangDefinitions.TorqueVoltageSize, BafangDefinitions.TorqueVoltageSize);
                Voltages[BafangDefinitions.BafangTorqueVoltagesNames[i]] = bytes.Length == 2 ? (ushort)(bytes[0] << 8 | bytes[1]) : (ushort)0;
            }

            ZeroSpeedBoostTime = data.GetSlice(Frame.BafangTorqueSettingsCompact.ZeroSpeedBoostTime).FirstOrDefault();

            var speeds = data.GetSlice(Frame.BafangTorqueSettingsCompact.Speeds);
            for (int i = 0; i < BafangDefinitions.BafangTorqueSpeedsNames.Count; i++)
            {
                var bytes = speeds.GetSlice(i * BafangDefinitions.TorqueSpeedValuesSize, BafangDefinitions.TorqueSpeedValuesSize);
                Speeds[BafangDefinitions.BafangTorqueSpeedsNames[i]] = new BafangMotorTorqueSpeedValuesModel(bytes);
            }
        }

        /// <summary>
        /// Torque for a sensor voltage: the voltage above BaseVoltage is walked through the
        /// DeltaVoltage bands, each band adding its share of kg; above the last band the last
        /// band's slope goes on.
        /// </summary>
        public double GetTorqueKg(ushort torqueVoltagemV)
        {
            double rest = torqueVoltagemV - Voltages.Values.First();
            var deltas = Voltages.Values.Skip(Voltages.Count - (DeltaBandsKg.Length - 1)).ToArray();
            double kg = 0;
            for (int i = 0; i < deltas.Length && rest > 0; i++)
            {
                double bandKg = DeltaBandsKg[i + 1] - DeltaBandsKg[i];
                if (rest <= deltas[i] || i == deltas.Length - 1)
                    return deltas[i] == 0 ? kg : kg + bandKg * rest / deltas[i];
                kg += bandKg;
                rest -= deltas[i];
            }
            return kg;
        }
    }

    /// <summary>
    /// The byte values of one speed step, as text for editing, keyed by
    /// BafangTorqueSpeedValuesNames.
    /// </summary>
    public class BafangMotorTorqueSpeedValuesModel
    {
        public Dictionary<string, string> Value { get; } = new Dictionary<string, string>();

        public BafangMotorTorqueSpeedValuesModel(byte[] bytes)
        {
            for (int i = 0; i < BafangDefinitions.BafangTorqueSpeedValuesNames.Count; i++)
            {
                Value[BafangDefinitions.BafangTorqueSpeedValuesNames[i]] = (i < bytes.Length ? bytes[i] : 0).ToString();
            }
        }

        /// <summary>
        /// Text that does not parse as 0 to 255 is written as zero.
        /// </summary>
        public byte[] GetBytes()
        {
            return BafangDefinitions.BafangTorqueSpeedValuesNames
                .Select(name => byte.TryParse(Value.GetValueOrDefault(name), out byte b) ? b : (byte)0)
                .ToArray();
        }
    }
}
