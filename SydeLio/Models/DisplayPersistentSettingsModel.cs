/*
 * Converts the display's persistent settings to and from a 15-byte frame. The _definition list
 * fixes each field's offset and size. FromBinaryFrame and ToBinaryFrame both index that list by
 * position, so its order must match the fields they read and write.
 */
using SydeLio.Models.CANBafang;
using SydeLio.Utils.Texts;
using System;
using System.Collections.Generic;

namespace SydeLio.Models
{
    /// <summary>
    /// Struct contains settings and stats that are persistent through power cycles AND power interruptions
    /// </summary>
    public class DisplayPersistentSettingsModel : CANBafang.IBinaryFrameModel
    {
        public string DB_KEY => "DisplayPersistentSettings";
        public ushort OdoOffsetKM { get; set; }
        public float CurrentFactor { get; set; }
        public float VoltageFactor { get; set; }
        public bool FirstTimeTrial { get; set; }
        public byte[] AppCode { get; set; }
        /// <summary>
        /// Offsets 0, 2, 6, 10 and 11: a 2-byte odometer offset, two 4-byte floats, one flags byte
        /// and 4 bytes of app code, 15 bytes in all.
        /// </summary>
        private List<BinaryFrameItem> _definition = new List<BinaryFrameItem>()
        {
            new BinaryFrameItem(startIndex: 0, byteCount: 2, multiplier: 1),
            new BinaryFrameItem(startIndex: 2, byteCount: 4, multiplier: 1),
            new BinaryFrameItem(startIndex: 6, byteCount: 4, multiplier: 1),
            new BinaryFrameItem(startIndex: 10, byteCount: 1, multiplier: 1),
            new BinaryFrameItem(startIndex: 11, byteCount: 4, multiplier: 1)
        };

        public void FromBinaryFrame(byte[] frame)
        {
            // A null frame or one shorter than 15 bytes leaves every property unchanged.
            if (frame == null || frame.Length < 15)
            {
                return;
            }

            OdoOffsetKM = _definition[0].GetU16(frame);
            CurrentFactor = _definition[1].GetFloat(frame);
            VoltageFactor = _definition[2].GetFloat(frame);
            byte booleans = _definition[3].GetU8(frame);
            // Only bit 7 of the flags byte is read.
            FirstTimeTrial = (booleans & 0x80) != 0;
            AppCode = _definition[4].GetByteArray(frame);
        }

        public byte[] ToBinaryFrame()
        {
            byte[] frame = new byte[15];
            _definition[0].U16Bytes(OdoOffsetKM).CopyTo(frame, _definition[0].ByteOffset);
            _definition[1].FloatBytes(CurrentFactor).CopyTo(frame, _definition[1].ByteOffset);
            _definition[2].FloatBytes(VoltageFactor).CopyTo(frame, _definition[2].ByteOffset);
            // Writes FirstTimeTrial back to bit 7 and clears the other seven bits.
            byte boolsByte = (byte)((FirstTimeTrial ? 1 : 0) << 7);
            _definition[3].U8Bytes(boolsByte).CopyTo(frame, _definition[3].ByteOffset);
            _definition[4].ByteArrayBytes(AppCode).CopyTo(frame, _definition[4].ByteOffset);

            return frame;
        }
    }
}
