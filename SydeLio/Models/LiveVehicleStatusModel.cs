using System;

namespace SydeLio.Models
{
    /// <summary>
    /// Class holding real-time values of the vehicle data
    /// Note: used for live tracking
    /// </summary>
    public class LiveVehicleStatusModel
    {
        /// <summary>
        /// Speed measure in km per hour
        /// </summary>
        public double Speed { get; set; }
        /// <summary>
        /// Battery voltage in Volts
        /// </summary>
        public double Voltage { get; set; }
        /// <summary>
        /// Motor controller current in Amperes
        /// </summary>
        public double Current { get; set; }

        /// <summary>
        /// Assist level with values as present by a vehicle
        /// </summary>
        public int AssistLevel { get; set; }
        /// <summary>
        /// Current mode that tells if it's in Normal or PowerAssist mode
        /// 0 - continious
        /// 1 - off-road
        /// </summary>
        public int OffRoadMode { get; set; }
        /// <summary>
        /// Raw protocol values follow, with units as reported by the device.
        /// </summary>
        public byte ErrorCode { get; set; }
        public int BatteryPercentage { get; set; }
        /// <summary>
        /// Remaining capacity in Ah?
        /// </summary>
        public double BatteryEnergyRemaining { get; set; }
        public int DisplayTemp { get; set; }
        public int MotorTemp { get; set; }
        public double BatteryTemp { get; set; }
        public byte Torch { get; set; }
        public byte Lock { get; set; }
        public int PedalCadence { get; set; }
        public int HumanTorque { get; set; }
        public int HeartRate { get; set; }
        public int ControllerTemp { get; set; }
        public byte TailLight { get; set; }
        public byte Cruise { get; set; }
        public int LightSensor { get; set; }

        public LiveVehicleStatusModel()
        {
        }

        public LiveVehicleStatusModel(LiveBmsStatusMwModel data)
        {
            // no need for speed right now, it's calculated locally
            Voltage = data.TotalVoltage;
            // Absolute value, so both charge and discharge give positive current and Watts.
            Current = Math.Abs(data.Current);
            BatteryPercentage = data.RSOC;
            BatteryTemp = data.AvgTemp;
            BatteryEnergyRemaining = data.RemainingCapacity;
        }

        /// <summary>
        /// Recomputed from Voltage and Current on every read.
        /// </summary>
        public double Watts => Voltage * Current;
        /// <summary>
        /// Efficiency is calculated as watts per kilometer
        /// </summary>
        public double Efficiency
        {
            get
            {
                var speed = Speed;
                var watts = Watts;
                // Near-zero speed returns MaxValue as a marker instead of dividing by zero;
                // callers test for it.
                if (Math.Abs(speed) < Utils.Constants.EPSILON)
                {
                    return Double.MaxValue;
                }

                // W divided by km/h equals Wh per km, e.g. 300 W at 20 km/h gives 15.
                return watts / speed;
            }
        }

        public string EfficiencyStr
        {
            get
            {
                var value = Efficiency;
                string str = "";
                // Recognises the standstill marker and shows it as infinity.
                if (Math.Abs(value - Double.MaxValue) < Utils.Constants.EPSILON)
                {
                    str = "∞";
                }
                else
                {
                    str = $"{value:F1}";
                }
                return str;
            }
        }

        public string getString()
        {
            return $"Speed2={Speed}, Current={Current}, Watts={Watts}, Assist={AssistLevel}, ErrorCode=0x{ErrorCode:x}";
        }


    }
}
