namespace SydeLio.Models
{
    /// <summary>
    /// Raw values of one ride mode of the ASI settings frame (Frame.AsiSettings).
    /// </summary>
    public class AsiSettingsModel
    {
        public ushort ThrottleMaxPower { get; set; }
        public ushort PasMaxPower { get; set; }
        public ushort MotorCurrent { get; set; }
        public byte RegenRatio { get; set; }
        public byte ThrottleMaxSpeed { get; set; }
        public byte PasMaxSpeed { get; set; }
        public byte BatteryCurrentLimit { get; set; }
        public byte FieldWeakening { get; set; }
    }
}
