/*
 * Names the ushort register addresses of an ASI controller, so reads and writes use named
 * constants instead of bare numbers. The class has no state or methods.
 */
namespace SydeLio.Utils.AsiRegisters
{
    /// <summary>
    /// ASI register addresses.
    /// </summary>
    public static class AsiRegister
    {
        public const ushort SaveToFlash = 0x1FF;
        public const ushort PasswordRuntime = 0x1F2;
        public const ushort PasswordFlash = 0x3E;
        public const ushort RatedSystemVoltage = 0x46;
        public const ushort MaxCurrent = 0x00;
        public const ushort MaxVoltage = 0x01;
        public const ushort MotorRatedRpm = 0x48;
        public const ushort FwVersion = 0x100;
    }
}
