/*
 * Converts a four-byte lock combination to and from a five-byte frame: the first definition entry
 * places the combination at its byte offset, and byte 4 is written as 0.
 */
using SydeLio.Models.CANBafang;
using System;
using System.Collections.Generic;

namespace SydeLio.Models
{
    public class PasswordLockModel : IBinaryFrameModel
    {
        public byte[] Combination { get; set; } = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF };
        /// <summary>
        /// A first byte of 0xFF means no password, so the all-0xFF default reads as disabled.
        /// </summary>
        public bool IsPasswordEnabled { get => Combination[0] != 0xFF; }

        private List<BinaryFrameItem> _definition = new List<BinaryFrameItem>()
        {
            new BinaryFrameItem(0, 4),
            new BinaryFrameItem(4, 1),
        };

        public string DB_KEY => "PasswordLock";

        public void FromBinaryFrame(byte[] frame)
        {
            // Null or shorter frames are ignored, and the previous combination is kept.
            if (frame == null || frame.Length < 5)
            {
                return;
            }
            Combination = _definition[0].GetByteArray(frame);
        }

        public byte[] ToBinaryFrame()
        {
            byte[] bytes = new byte[5];
            _definition[0].ByteArrayBytes(Combination).CopyTo(bytes, _definition[0].ByteOffset);
            bytes[4] = 0;
            return bytes;
        }
    }
}
