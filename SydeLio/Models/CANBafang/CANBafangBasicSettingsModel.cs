using System.Linq;
using static SydeLio.Utils.Frames.Frame;

namespace SydeLio.Models.CANBafang
{
    /// <summary>
    /// Basic motor-controller settings, packed as flag bits in the first byte of the bus frame.
    /// </summary>
    public class CANBafangBasicSettingsModel : IBinaryFrameModel
    {
        public CANBafangBasicSettingsModel()
        {
        }
        public string DB_KEY => "CANBafangBasicSettings";
        public bool ThrottleLimited { get; set; }

        public bool PowerLimited { get; set; }

        public bool PerformCalibration { get; set; }

        /// <summary>
        /// A null frame leaves the current values unchanged.
        /// </summary>
        public void FromBinaryFrame(byte[] frame)
        {
            if (frame == null)
                return;

            this.ThrottleLimited = (frame[0] & 0x80) != 0;
            this.PowerLimited = (frame[0] & 0x40) != 0;

            // byte[2] and byte[3] got displayed when changed the assist value, but they are not our data.
            // byte[4] - byte[11] was from throttle and PAS trigger, they show nothing with the change of parameters.
            this.PerformCalibration = false;
        }

        public byte[] ToBinaryFrame()
        {
            // A 40-byte frame; only byte 0 carries bits and the rest stay zero.
            var cmd = new byte[40];

            // first byte
            cmd[0] |= (byte)(this.ThrottleLimited ? 0x80 : 0x00);
            cmd[0] |= (byte)(this.PowerLimited ? 0x40 : 0x00);
            cmd[0] |= (byte)(this.PerformCalibration ? 0x20 : 0x00);

            return cmd;
        }
    }
}
