/*
 * Splits a frame into a header of DataOffset bytes, a data area and a trailing CRC of CrcLength
 * bytes whenever Received is assigned. The Extract helpers then read fields at FrameItem positions
 * within the data area. By default, validity compares a freshly computed CRC-16 with the received
 * bytes; subclasses replace the CRC or the validity rule.
 */
using System;
using System.Linq;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;

namespace SydeLio.MessageExtractors
{
    public class BaseExtractor
    {
        public bool FakeValues { get; set; }
        public int DataOffset { get; set; } = 2;
        public int CrcLength { get; set; } = 2;

        public int DataLength { get; set; }
        public byte[] Data { get; set; }

        public byte[] CrcCalculated { get; set; }
        public byte[] CrcReceived { get; set; }

        /// <summary>
        /// When set on a little-endian platform, 16-bit fields are byte-reversed before conversion,
        /// so the first frame byte becomes the high byte.
        /// </summary>
        public bool IsLittleIndian;
        private byte[] received;
        public byte[] Received
        {
            get => received;
            set
            {
                received = value;
                // A 10-byte frame with offset 2 and CRC length 2 gives DataLength 6, Data from
                // bytes 2 to 7 and CrcReceived starting at byte 8. DataOffset and CrcLength must
                // already be set when Received is assigned.
                DataLength = Received.Length - DataOffset - CrcLength;
                Data = Received.GetSlice(DataOffset, DataLength);
                CrcReceived = Received?.GetSlice(Received.Length - CrcLength);
            }
        }

        public virtual bool IsValid => IsValidCrc();

        public virtual bool IsValidCrc()
        {
            CrcCalculated = CalculateCrc();

            // A missing CRC on either side, or a length mismatch, fails the check.
            if (CrcCalculated != null && CrcReceived != null && CrcCalculated.Length == CrcReceived.Length)
            {
                for (int i = 0; i < CrcCalculated.Length; i++)
                {
                    if (CrcCalculated[i] != CrcReceived[i]) return false;
                }
            }
            else return false;

            return true;
        }

        public virtual byte[] CalculateCrc()
        {
            if (CrcLength == 0) return new byte[] { };
            return FrameHelper.GetCrc16(Received, 2);
        }

        public BaseExtractor(byte[] received, int dataOffset = 2)
        {
            DataOffset = dataOffset;
            Received = received ?? new byte[] { };
        }
        public BaseExtractor(int crcLength, byte[] received, int dataOffset)
        {
            CrcLength = crcLength;
            DataOffset = dataOffset;
            Received = received ?? new byte[] { };
        }

        public BaseExtractor(byte[] received, bool isLittleIndian) : this(received, 2)
        {
            IsLittleIndian = isLittleIndian;
        }
        public byte ExtractByte(FrameItem frameItem)
        {
            var value = Data[frameItem.Offset];
            if (frameItem.Ratio != 1)
            {
                value = (byte)(value * frameItem.Ratio);
            }
            // The raw byte is scaled by Ratio, shifted right by Shift, masked with MaskNew, offset
            // by ValueOffset and truncated to a byte. For example, raw 0xB4 with Shift 4 and
            // MaskNew 0x0F gives 11.
            return (byte)((((value >> frameItem.Shift) & frameItem.MaskNew) + frameItem.ValueOffset));
        }
        public int ExtractTempByte(FrameItem frameItem)
        {
            // Uses the same shift and mask without Ratio, but the ValueOffset sum stays an int, so
            // raw 250 plus an offset of 10 yields 260 instead of wrapping.
            return (byte)((Data[frameItem.Offset] >> frameItem.Shift) & frameItem.MaskNew) + (int)frameItem.ValueOffset;
        }
        public int ExtractIntFromByte(FrameItem frameItem)
        {
            // The byte is read as signed before shifting, so 0xF6 with no shift and a 0xFF mask
            // comes back as -10 before ValueOffset is added.
            return (sbyte)(((sbyte)(Data[frameItem.Offset]) >> frameItem.Shift) & frameItem.MaskNew) + (int)frameItem.ValueOffset;
        }
        public byte ExtractByte(int offset)
        {
            return Data[offset];
        }

        public byte MaskByte(byte value, FrameItem frameItem)
        {
            return (byte)((value >> frameItem.Shift) & frameItem.Mask);
        }

        public byte[] ExtractBytes(FrameItem frameItem)
        {
            var bytes = new byte[frameItem.LengthBits / 8];
            // Bounds are checked against Received starting at DataOffset. A short frame logs the
            // lengths and returns a zero-filled array of the requested size.
            if (Received.Length < DataOffset + frameItem.Offset + bytes.Length)
            {
                Log.Debug($"Extract bytes error: receivedLen={Received.Length} - endOffset={DataOffset + frameItem.Offset + bytes.Length}");
                return bytes;
            }
            Array.Copy(Received, DataOffset + frameItem.Offset, bytes, 0, frameItem.LengthBits / 8);
            return bytes;
        }
        public ushort ExtractUInt16(FrameItem frameItem)
        {
            byte[] btArray = Data.GetSlice(frameItem.Offset, frameItem.LengthBytes);
            // Bytes 0x01, 0x02 read as 513 in little-endian platform order, or as 258 when
            // reversed.
            if (IsLittleIndian && BitConverter.IsLittleEndian)
                Array.Reverse(btArray);
            return BitConverter.ToUInt16(btArray);
        }

        public short ExtractInt16(FrameItem frameItem)
        {
            byte[] btArray = Data.GetSlice(frameItem.Offset, frameItem.LengthBytes);
            if (IsLittleIndian && BitConverter.IsLittleEndian)
                Array.Reverse(btArray);
            return BitConverter.ToInt16(btArray);
        }

        public double ExtractDoubleFromUInt16(FrameItem frameItem)
        {
            return ExtractUInt16(frameItem) * frameItem.Ratio;
        }
        public double ExtractDoubleFromInt16(FrameItem frameItem)
        {
            return ExtractInt16(frameItem) * frameItem.Ratio;
        }

        public ushort ExtractUInt16FromUInt8(FrameItem frameItem)
        {
            // Widened to ushort before scaling, so raw 200 with Ratio 2 gives 400, a value that
            // would not fit ExtractByte's byte result.
            ushort value = Data[frameItem.Offset];
            if (frameItem.Ratio != 1)
            {
                value = (ushort)(value * frameItem.Ratio);
            }
            return (ushort)(value + frameItem.ValueOffset);
        }
    }
}
