/*
 * Parses a motor version frame into four text fields at fixed byte ranges. It only reads:
 * ToBinaryFrame always throws NotSupportedException.
 */
using System.Linq;
using System.Text;

using static SydeLio.Utils.Extensions.Extension;

namespace SydeLio.Models.CANBafang
{
    public class CANBafangMotorVersionModel : IBinaryFrameModel
    {
        public byte[] RawData { get; set; }

        public string HexDataString
        {
            get => RawData.HexStr();
        }

        private bool IsASCII
        {
            // Any byte up to 126 passes, control characters included, and an empty array passes
            // too.
            get => RawData.All(b => b <= 126);
        }

        public string HwVersion { get; set; } = string.Empty;
        public string SwVersion { get; set; } = string.Empty;
        public string BafangType { get; set; } = string.Empty;
        public string BafangSerial { get; set; } = string.Empty;

        public string DB_KEY
        {
            get => "CANBafangMotorVersionModel";
        }

        public void FromBinaryFrame(byte[] frame)
        {
            RawData = frame;

            // A frame that is not ASCII still sets RawData but leaves the four strings as they
            // were.
            if (this.IsASCII)
            {
                // The ranges are bytes 0–15, 16–35, 36–49 and 50–78. A frame shorter than 79 bytes
                // makes GetString throw ArgumentOutOfRangeException.
                HwVersion = Encoding.ASCII.GetString(frame, 0, 16);
                SwVersion = Encoding.ASCII.GetString(frame, 16, 20);
                BafangType = Encoding.ASCII.GetString(frame, 36, 14);
                BafangSerial = Encoding.ASCII.GetString(frame, 50, 29);
            }
        }

        public byte[] ToBinaryFrame()
        {
            throw new System.NotSupportedException();
        }
    }
}
