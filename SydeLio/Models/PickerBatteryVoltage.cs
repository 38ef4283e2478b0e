/*
 * Names one battery option for a picker together with its low, high and full voltages. Nominal
 * voltage and capacity default to 0 when the caller omits them.
 */
namespace SydeLio.Models
{
    public class PickerBatteryVoltage
    {
        public string Name { get; set; }
        public double LowBatteryVoltage { get; set; }
        public double HighBatteryVoltage { get; set; }
        public double FullBatteryVoltage { get; set; }
        public double NominalVoltage { get; set; }
        public double Capacity { get; set; }

        public PickerBatteryVoltage(string name, double lowBatteryVoltage, double highBatteryVoltage, double fullBatteryVoltage, double nominalVoltage = 0, double capacity = 0)
        {
            Name = name;
            LowBatteryVoltage = lowBatteryVoltage;
            HighBatteryVoltage = highBatteryVoltage;
            FullBatteryVoltage = fullBatteryVoltage;
            NominalVoltage = nominalVoltage;
            Capacity = capacity;
        }
    }
}
