namespace SydeLio.Models
{
    /// <summary>
    /// Bafang pedal assist settings block.
    /// </summary>
    public class BafangMotorPedalModel
    {
        public byte PedalType { get; set; }
        public byte DesignatedAssist { get; set; }
        public byte SpeedLimit { get; set; }
        public byte StartCurrent { get; set; }
        public byte SlowStartMode { get; set; }
        public byte StartupDegree { get; set; }
        public byte WorkMode { get; set; }
        public byte TimeOfStop { get; set; }
        public byte CurrentDecay { get; set; }
        public byte StopDecay { get; set; }
        public byte KeepCurrent { get; set; }
    }
}
