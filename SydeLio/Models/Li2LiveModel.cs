/*
 * Holds controller settings and converts them to and from a 20-byte frame through
 * IBinaryFrameModel. ToBinaryFrame writes a fixed header, the drive mode, two flag bytes, four
 * single-byte settings and two big-endian 16-bit values. FromBinaryFrame reads the same positions
 * back and ignores the header. Bytes 7, 8, 11, 12, 18 and 19 are written as 0 and never read. The
 * property defaults apply until a frame is read.
 */
using SydeLio.Models.CANBafang;

namespace SydeLio.Models
{
    public class Li2LiveModel : IBinaryFrameModel
    {
        public enum Li2DriveMode
        {
            PAS,
            Throttle,
            PASAndThrottle
        }
        public Li2DriveMode DriveMode { get; set; } = Li2DriveMode.PASAndThrottle;
        #region bits0_5_1
        public bool ReverseGear { get; set; }
        public bool DualDrive { get; set; }
        #endregion
        #region bits0_6_1
        public bool ControllerUnlocked { get; set; } = true;
        public bool ZeroStart { get; set; }
        public bool ExceedSpeedLimit { get; set; }
        #endregion
        public byte SpeedMeasuringMagnets { get; set; } = 1;
        public byte PowerSensitivity { get; set; } = 3;
        public byte AssistedStartStrength { get; set; } = 2;
        public byte ControllerCurrentLimitA { get; set; } = 10;
        public short UnderVoltagedV { get; set; } = 310;
        public short PWMDutyCycle { get; set; } = 250;

        public string DB_KEY => "Li2LiveModel";

        const byte BIT0 = 0b00000001;
        const byte BIT1 = 0b00000010;
        const byte BIT2 = 0b00000100;
        const byte BIT3 = 0b00001000;
        const byte BIT4 = 0b00010000;
        const byte BIT5 = 0b00100000;
        const byte BIT6 = 0b01000000;
        const byte BIT7 = 0b10000000;

        public void FromBinaryFrame(byte[] frame)
        {
            // Any byte is cast unchecked, so values above 2 give an unnamed enum value; the frame
            // needs at least 18 bytes or indexing throws.
            DriveMode = (Li2DriveMode)frame[3];
            ReverseGear = (frame[4] & BIT7) != 0;
            DualDrive = (frame[4] & BIT6) != 0;
            ControllerUnlocked = (frame[5] & BIT7) != 0;
            ZeroStart = (frame[5] & BIT6) != 0;
            ExceedSpeedLimit = (frame[5] & BIT2) != 0;
            SpeedMeasuringMagnets = frame[6];
            PowerSensitivity = frame[9];
            AssistedStartStrength = frame[10];
            ControllerCurrentLimitA = frame[13];
            // Big-endian pair; the short cast wraps, so 0xFF 0xFF reads as -1.
            UnderVoltagedV = (short)(frame[14] * 256 + frame[15]);
            PWMDutyCycle = (short)(frame[16] * 256 + frame[17]);
        }

        public byte[] ToBinaryFrame()
        {
            byte[] frame = new byte[20];
            // Header bytes: 0x01, then 20, matching the array size, then 0x01.
            frame[0] = 0x01;
            frame[1] = 20;
            frame[2] = 0x01;
            frame[3] = (byte)DriveMode;
            frame[4] = 0;
            if(ReverseGear)
            {
                frame[4] |= BIT7;
            }
            if (DualDrive)
            {
                frame[4] |= BIT6;
            }
            frame[5] = 0;
            if(ControllerUnlocked)
            {
                frame[5] |= BIT7;
            }
            if(ZeroStart)
            {
                frame[5] |= BIT6;
            }
            if(ExceedSpeedLimit)
            {
                frame[5] |= BIT2;
            }
            frame[6] = SpeedMeasuringMagnets;
            frame[9] = PowerSensitivity;
            frame[10] = AssistedStartStrength;
            frame[13] = ControllerCurrentLimitA;
            // High byte first, e.g. the default 310 becomes 0x01, 0x36.
            frame[14] = (byte)(UnderVoltagedV >> 8);
            frame[15] = (byte)(UnderVoltagedV & 0xFF);
            frame[16] = (byte)(PWMDutyCycle >> 8);
            frame[17] = (byte)(PWMDutyCycle & 0xFF);
            return frame;
        }
    }
}
