/*
 * Two plain containers of single-byte values, one for live values and one for settings. They hold
 * raw bytes only and do no scaling, validation or conversion.
 */
namespace SydeLio.Models
{
    public class LishuiLiveModel
    {
        public byte MaximumPWM { get; set; }
        public byte Lights { get; set; }
        public byte LowBatteryVoltage { get; set; }
        public byte WalkSpeed { get; set; }
        public byte Overspeed { get; set; }
        public byte Cruise { get; set; }
    }

    /// <summary>
    /// Each property is an independent byte that stays 0 until assigned.
    /// </summary>
    public class LishuiSettingsModel
    {
        public byte RunningStrategy { get; set; }
        public byte DutyCycle { get; set; }
        public byte DelayStartMagnetsNumber { get; set; }
        public byte PASRation { get; set; }
        public byte ThrottleLimitedByPAS { get; set; }
        public byte ThrottleLimitedTo6kph { get; set; }
        public byte PASStartupAcceleration { get; set; }
        public byte SpeedSensorMagnets { get; set; }
        public byte VoltageCutoffDeviationSign { get; set; }
        public byte VoltageCutoffDeviation { get; set; }
        public byte VoltageCutoffBase { get; set; }
        public byte CurrentLimit { get; set; }
        public byte ShakeHands { get; set; }
        public byte SpeedLimit { get; set; }
        public byte WheelSize { get; set; }
    }
}
