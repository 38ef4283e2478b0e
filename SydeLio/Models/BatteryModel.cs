using SydeLio.Utils.Frames;

namespace SydeLio.Models
{
    /// <summary>
    /// One battery of the display settings, from the raw counts of its frame items: voltages in V,
    /// capacity in Ah. The energy (Wh) takes the middle of the voltage range as the nominal
    /// voltage. CapacityPercent is the charge left, full until the display reports it.
    /// </summary>
    public class BatteryModel
    {
        public double LowVoltage { get; }
        public double HighVoltage { get; }
        public double Capacity { get; }
        public int CapacityPercent { get; set; } = 100;

        public double Energy => (LowVoltage + HighVoltage) / 2 * Capacity;

        public double RemainingEnergy => GetRemainingEnergy(CapacityPercent);

        public BatteryModel(ushort lowLevel, ushort highLevel, ushort capacity)
        {
            LowVoltage = lowLevel * Frame.DisplaySettingsId29.Battery1VoltageLevelLow.Ratio;
            HighVoltage = highLevel * Frame.DisplaySettingsId29.Battery1VoltageLevelHigh.Ratio;
            Capacity = capacity * Frame.DisplaySettingsId29.Battery1NominalCapacity.Ratio;
        }

        public double GetRemainingEnergy(int capacityPercent)
        {
            return Energy * capacityPercent / 100;
        }
    }
}
