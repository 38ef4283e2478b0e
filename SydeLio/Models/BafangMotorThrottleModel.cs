namespace SydeLio.Models
{
    /// <summary>
    /// Bafang throttle settings block.
    /// </summary>
    public class BafangMotorThrottleModel
    {
        public byte ThrottleStartVoltage { get; set; }
        public byte ThrottleEndVoltage { get; set; }
        public byte ThrottleMode { get; set; }
        public byte DesignatedAssist { get; set; }
        public byte SpeedLimit { get; set; }
        public byte StartCurrent { get; set; }
    }
}
