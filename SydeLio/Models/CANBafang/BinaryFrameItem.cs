/*
 * Describes one field inside a binary frame by its byte offset and length, plus a scale Ratio and
 * a ValueOffset, and reads or writes that field in a byte array. The getters return raw values
 * only, so callers such as the trip stats properties multiply by Ratio themselves.
 */
using SydeLio.Utils.Extensions;
using System;
using System.Linq;
using System.Text;
using static SydeLio.Models.CANBafang.BinaryFrameItem;
using static SydeLio.Utils.Frames.Frame;

namespace SydeLio.Models.CANBafang
{
    public class BinaryFrameItem
    {
        public enum FrameType
        {
            FRAME_U8 = 0,
            FRAME_U16 = 1,
            FRAME_BYTE_ARRAY = 2
        }
        public int ByteOffset { get; }
        public int ByteLength { get; }

        public float Ratio { get; }
        public float ValueOffset { get; }

        public BinaryFrameItem(int startIndex, int byteCount, float multiplier = 1.0f, float offset = 0.0f)
        {
            ByteOffset = startIndex;
            ByteLength = byteCount;
            Ratio = multiplier;
            ValueOffset = offset;
        }

        public byte GetU8(byte[] frame) => frame[ByteOffset];
        public UInt16 GetU16(byte[] frame) => BitConverter.ToUInt16(frame, ByteOffset);
        public UInt32 GetU32(byte[] frame) => BitConverter.ToUInt32(frame, ByteOffset);
        /// <summary>
        /// Reverses the four bytes before converting, so it reads them in the opposite byte order
        /// from GetU32.
        /// </summary>
        public UInt32 GetU32LittleEndian(byte[] frame) => BitConverter.ToUInt32(frame.Skip(ByteOffset).Take(4).Reverse().ToArray(), 0);
        /// <summary>
        /// Reverses ByteLength bytes before converting, so ByteLength must be at least 4 for the
        /// float conversion to succeed.
        /// </summary>
        public float GetFloat(byte[] frame) => BitConverter.ToSingle(frame.Skip(ByteOffset).Take(ByteLength).Reverse().ToArray());
        public byte[] GetByteArray(byte[] frame) => frame.GetSlice(ByteOffset, ByteLength);

        public byte[] U8Bytes(byte b) => new byte[] { b };
        public byte[] U16Bytes(UInt16 s) => BitConverter.GetBytes(s);
        public byte[] U32Bytes(UInt32 s) => BitConverter.GetBytes(s);
        public byte[] FloatBytes(float f) => BitConverter.GetBytes(f);

        public byte[] ByteArrayBytes(byte[] array) => array;
    }
}
