/*
 * Decodes a Kunteng motor settings block that has no trailing CRC, so CrcLength is zero and Data
 * spans the whole block after dataOffset.
 */
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class KuntengMotorExtractor : BaseExtractor
    {
        public KuntengMotorExtractor(byte[] received, int dataOffset = 0) : base(0, received, dataOffset)
        {
            // The checksum bytes are stored as CrcReceived, starting one position before
            // Checksum.Offset. IsValid, however, only compares the block length with
            // KUNTENG_MSG_LENGTH.
            CrcReceived = Received.GetSlice(Frame.Kunteng.Checksum.Offset - 1, Frame.Kunteng.Checksum.LengthBytes);
        }

        public KuntengModel Extract
        {
            get
            {
                if (!IsValid) return null;

                // Wheel size is looked up in WheelSizeEntries from its MSB and LSB bytes. The
                // speed limit is the MSB shifted left by the LSB field's bit width, ORed with the
                // LSB, then truncated to a byte. For example, MSB 1, a 5-bit LSB field and LSB 3
                // give 35.
                return new KuntengModel
                {
                    WheelSize = KuntengDefinitions.WheelSizeEntries.GetFirstOrDefault(ExtractByte(Frame.Kunteng.WheelSizeMSB), ExtractByte(Frame.Kunteng.WheelSizeLSB)),
                    SpeedLimit = (byte)((ExtractByte(Frame.Kunteng.SpeedLimitMSB) << Frame.Kunteng.SpeedLimitLSB.LengthBits) | ExtractByte(Frame.Kunteng.SpeedLimitLSB)),
                    AssistLevel = ExtractByte(Frame.Kunteng.AssistLevel),
                    P1 = ExtractByte(Frame.Kunteng.P1),
                    P2 = ExtractByte(Frame.Kunteng.P2),
                    P3 = ExtractByte(Frame.Kunteng.P3),
                    P4 = ExtractByte(Frame.Kunteng.P4),
                    P5 = ExtractByte(Frame.Kunteng.P5),
                    C1 = ExtractByte(Frame.Kunteng.C1),
                    C2 = ExtractByte(Frame.Kunteng.C2),
                    C4 = ExtractByte(Frame.Kunteng.C4),
                    C5 = ExtractByte(Frame.Kunteng.C5),
                    C12 = ExtractByte(Frame.Kunteng.C12),
                    C13 = ExtractByte(Frame.Kunteng.C13),
                    C14 = ExtractByte(Frame.Kunteng.C14),
                };
            }
        }
        public bool IsValid => Received != null && Received.Length == MySettings.KUNTENG_MSG_LENGTH;
    }

}
