// device stand-in for the e-bike display: the checksums its firmware and the motor controllers compute,
// written here on their own so that a fault in the app's versions cannot hide itself.
using System.Collections.Generic;

namespace BikeDisplay
{
    public static class Crc
    {
        /// <summary>CRC-16/CCITT-FALSE (poly 0x1021, init 0xFFFF, MSB first, no final XOR); check "123456789" = 0x29B1.</summary>
        public static ushort Ccitt(IReadOnlyList<byte> data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>True when the last two bytes are the CCITT CRC (high byte first) of everything before them.</summary>
        public static bool CcittMatches(IReadOnlyList<byte> frame)
        {
            if (frame.Count < 3)
                return false;
            var crc = Ccitt(frame, frame.Count - 2);
            return frame[frame.Count - 2] == (byte)(crc >> 8) && frame[frame.Count - 1] == (byte)crc;
        }

        public static byte[] WithCcitt(byte[] body)
        {
            var crc = Ccitt(body, body.Length);
            var frame = new byte[body.Length + 2];
            body.CopyTo(frame, 0);
            frame[body.Length] = (byte)(crc >> 8);
            frame[body.Length + 1] = (byte)crc;
            return frame;
        }

        /// <summary>Modbus RTU CRC-16 (poly 0xA001 reflected, init 0xFFFF), sent low byte first; check "123456789" = 0x4B37.</summary>
        public static ushort Modbus(IReadOnlyList<byte> data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>CRC-32 as zlib (poly 0xEDB88320 reflected); crc is the value of what came before; check "123456789" = 0xCBF43926.</summary>
        public static uint Crc32(uint crc, IReadOnlyList<byte> data, int start, int count)
        {
            crc = ~crc;
            for (int i = start; i < start + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        /// <summary>8-bit additive checksum of the Bafang UART frames.</summary>
        public static byte Sum8(IReadOnlyList<byte> data, int start, int count)
        {
            int sum = 0;
            for (int i = start; i < start + count; i++)
                sum += data[i];
            return (byte)sum;
        }
    }
}
