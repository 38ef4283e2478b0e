/*
 * Checksum and framing helpers for device messages. One checksum is a bitwise MSB-first CRC-16
 * (high byte first) used to append to and check frames, another is a reflected CRC-16 (low byte
 * first), and a third is a plain byte sum. Pass-through wrappers join several frames behind a
 * three-byte header. Small converters turn numbers into two-byte fields.
 */
using System;
using System.Linq;
using SydeLio.Utils.Extensions;
using SydeLio.Models;

namespace SydeLio.Utils.FrameHelpers
{
    public static class FrameHelper
    {
        /// <summary>
        /// Start value 0xFFFF, polynomial 0x1021, MSB first, no final XOR; the result is high byte
        /// first. bytesNrToOmitAtEnd leaves trailing bytes, such as an existing CRC, out of the
        /// sum. Empty input gives {0xFF, 0xFF}.
        /// </summary>
        public static byte[] GetCrc16(byte[] data, int bytesNrToOmitAtEnd = 0)
        {
            if (data == null)
            {
                data = new byte[] { };
            }
            int crc = 0xFFFF;          // initial value
            int polynomial = 0x1021;   // 0001 0000 0010 0001  (0, 5, 12)

            for (int index = 0; index < (data.Length - bytesNrToOmitAtEnd); index++)
            {
                byte b = data[index];
                for (int i = 0; i < 8; i++)
                {
                    bool bit = ((b >> (7 - i) & 1) == 1);
                    bool c15 = ((crc >> 15 & 1) == 1);
                    crc <<= 1;
                    if (c15 ^ bit) crc ^= polynomial;
                }
            }
            // Left shifts on an int let bits pile up above bit 15, so the mask keeps only the
            // 16-bit CRC.
            crc &= 0xffff;
            return new byte[] { (byte)(crc / 256), (byte)(crc % 256) };
        }

        /// <summary>
        /// Reflected form: each byte is XORed into the low end, and the register is shifted right
        /// with polynomial 0xA001, starting from 0xFFFF. Unlike GetCrc16, the low byte comes first.
        /// Empty input gives {0xFF, 0xFF}.
        /// </summary>
        public static byte[] GetAsiCRC16(byte[] message, int bytesNrToOmitAtEnd = 0)
        {
            var crc16 = new byte[2];
            ushort reg_crc = 0xFFFF;
            for (var i = 0; i < (message.Length - bytesNrToOmitAtEnd); i++)
            {
                reg_crc = (ushort)(reg_crc ^ message[i]);
                for (var j = 0; j < 8; j++)
                {
                    var lsb = (ushort)(reg_crc & 1);
                    reg_crc = (ushort)((reg_crc >> 1) & 0x7FFF);
                    if (lsb == 1)
                        reg_crc = (ushort)(reg_crc ^ 0xA001);
                }
            }

            crc16[1] = (byte)((reg_crc >> 8) & 0xFF);
            crc16[0] = (byte)(reg_crc & 0xff);
            return crc16;
        }

        /// <summary>
        /// Appends the two GetCrc16 bytes, so CheckCRC16 on the result returns true.
        /// </summary>
        public static byte[] GetFrameWithCRC16(byte[] frameData)
        {
            var crc16 = GetCrc16(frameData);
            var fullFrame = Extension.ConcatArrays(frameData, crc16);
            return fullFrame;
        }

        public static byte[] GetPassThroughFrame(params byte[][] dataFrames)
        {
            var dataBytes = new byte[] { };

            if(dataFrames != null)
            {
                foreach (var frame in dataFrames)
                {
                    dataBytes = Extension.ConcatArrays(dataBytes, frame);
                }
            }

            // The header is a fixed 0x34, a count of the payload bytes, then 0xFF. Frames of 3 and
            // 4 bytes give 34 07 FF followed by the 7 bytes.
            var ptHeadder = new byte[] { 0x34, (byte)dataBytes.Length, 0xff };
            return Extension.ConcatArrays(ptHeadder, dataBytes);
        }

        public static byte[] GetCANPassThroughFrame(params byte[][] dataFrames)
        {
            var dataBytes = new byte[] { };

            if (dataFrames != null)
            {
                foreach (var frame in dataFrames)
                {
                    dataBytes = Extension.ConcatArrays(dataBytes, frame);
                }
            }

            // Same layout as GetPassThroughFrame, with 0x35 as the first header byte.
            var ptHeadder = new byte[] { 0x35, (byte)dataBytes.Length, 0xff };
            return Extension.ConcatArrays(ptHeadder, dataBytes);
        }

        public static bool CheckCRC16(byte[] frameData, int sizeCRC = 2)
        {
            if (frameData == null || frameData.Length < 2)
            {
                return false;
            }

            // Runs the CRC over everything but the last two bytes and compares the result with
            // those two bytes.
            var calCRC16 = GetCrc16(frameData, 2/* to exclude crc16 bytes */);
            if (calCRC16[0] != frameData[frameData.Length - 2] || calCRC16[1] != frameData[frameData.Length - 1])
            {
                return false;
            }
            return true;
        }

        public static bool CheckCRC16B(byte[] frameData, int sizeCRC = 2)
        {
            var calCRC16 = GetCrc16(frameData, 2/* to exclude crc16 bytes */);
            var frameCrc16 = frameData.GetSlice(frameData.Length - sizeCRC);
            for(int i = 0; i < sizeCRC; i++)
            {
                if(calCRC16[i] != frameCrc16[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// No Ratio scaling, unlike the Extension helpers. The value is truncated to 16 bits and
        /// written high byte first, so "300" gives 01 2C. A parse failure gives 00 00.
        /// </summary>
        public static byte[] GetAsiShortValue(string value)
        {
            var dataBytes = new byte[2];
            try
            {
                var bytes = BitConverter.GetBytes((Int16)double.Parse(value));
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                dataBytes[0] = bytes[0];
                dataBytes[1] = bytes[1];
            }
            catch (Exception exc)
            {
                Log.Debug("Failed to put bytes, " + exc.Message);
            }
            return dataBytes;
        }

        /// <summary>
        /// Host order by default, which is little-endian on common devices, as the display's fields
        /// are. Passing forceBigIndian true swaps the bytes to big-endian there.
        /// </summary>
        public static byte[] GetUShortBytes(ushort value, bool forceBigIndian = false)
        {
            var dataBytes = new byte[2];

            var bytes = BitConverter.GetBytes(value);

            if (forceBigIndian && BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            dataBytes[0] = bytes[0];
            dataBytes[1] = bytes[1];

            return dataBytes;
        }

        /// <summary>
        /// A plain sum that skips the first byte and the last bytesNrToOmitAtEnd bytes, stored low
        /// byte first. For an 8-byte frame {AA, 01, 02, 03, ...} with the default of 4, it sums
        /// indexes 1 to 3, giving 6, so the result is {06, 00}.
        /// </summary>
        public static byte[] CalculateLishuiCrc16(byte[] data, int bytesNrToOmitAtEnd = 4)
        {
            var checksum = 0;
            for (var i = 1; i < data.Length - bytesNrToOmitAtEnd; i++)
            {
                checksum += data[i];
            }

            return new byte[] { (byte)(checksum % 256), (byte)(checksum / 256) };
        }

        /// <summary>
        /// Returns the bytes at indexes 9 and 10. Through GetSlice, a shorter frame yields fewer
        /// bytes, and one of 8 bytes or less yields none.
        /// </summary>
        public static byte[] GetLishuiCrc16(byte[] frame)
        {
            // WARN: Works only if there is only one dataItem used otherwise we need to include only relevant data not fixed 9 bytes as below
            return frame.GetSlice(9, 2);
        }

    }
}
