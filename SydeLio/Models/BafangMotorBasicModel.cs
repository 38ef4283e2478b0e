using System.Collections.Generic;

namespace SydeLio.Models
{
    /// <summary>
    /// Bafang basic settings block; the assist lists hold levels 0 to 9.
    /// </summary>
    public class BafangMotorBasicModel
    {
        public byte LowBatteryProtect { get; set; }
        public byte LimitedCurrent { get; set; }
        public IList<byte> AssistLimitedCurrent { get; set; } = new List<byte>();
        public IList<byte> AssistLimitedSpeed { get; set; } = new List<byte>();
        public byte WheelDiameter { get; set; }
        public byte SpeedMeterModel { get; set; }
        public byte SpeedMeterSignal { get; set; }
    }
}
