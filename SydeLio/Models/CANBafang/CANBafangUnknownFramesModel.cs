/*
 * Stores up to twenty 16-bit IDs as little-endian byte pairs in the first 40 bytes of a frame. A
 * zero ID ends the list in both directions.
 */
using System;
using System.Collections.Generic;

namespace SydeLio.Models.CANBafang
{
    public class CANBafangUnknownFramesModel : IBinaryFrameModel
    {
        public CANBafangUnknownFramesModel() { }

        public string DB_KEY
        {
            get => "CANBafangUnknownFramesModel";
        }

        /// <summary>
        /// This is null until FromBinaryFrame runs or a list is assigned. ToBinaryFrame needs it
        /// set.
        /// </summary>
        public List<UInt16> UnknownIDs { get; set; }

        public void FromBinaryFrame(byte[] frame)
        {
            UnknownIDs = new List<UInt16>();
            for (int i = 0; i < 40; i += 2)
            {
                // The low byte comes first: bytes 0x34, 0x12 give 0x1234.
                var id = (UInt16)(frame[i] + 256 * frame[i + 1]);
                if (id == 0)
                    return;

                UnknownIDs.Add(id);
            }
        }

        public byte[] ToBinaryFrame()
        {
            // The array holds 80 bytes, but only the first 40 are ever written; the rest stay
            // zero.
            var bytes = new byte[80];
            for (int i = 0; i < 40; i += 2)
            {
                int index = i / 2;
                if (index >= UnknownIDs.Count || UnknownIDs[index] == 0)
                    break;

                bytes[i] = (byte)(UnknownIDs[index] % 256);
                bytes[i + 1] = (byte)(UnknownIDs[index] / 256);
            }

            return bytes;
        }
    }
}
