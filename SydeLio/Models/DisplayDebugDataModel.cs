/*
 * Maps the display's debug record, a save counter and a shutdown reason, to and from a 9-byte
 * frame using two BinaryFrameItem definitions.
 */
using SydeLio.Models.CANBafang;
using SydeLio.Utils.Texts;
using System;
using System.Collections.Generic;

namespace SydeLio.Models
{
    /// <summary>
    /// Struct contains debug data persistent through power cycles
    /// </summary>
    public class DisplayDebugDataModel : CANBafang.IBinaryFrameModel
    {
        public string DB_KEY => "DisplayDebugData";
        public uint NVMSaveCounter { get; set; }

        /// <summary>
        /// Reason shutdown
        /// </summary>
        public byte ShutdownReason { get; set; }

        /// <summary>
        /// Entry 0 is the four-byte save counter starting at 2, entry 1 the one-byte shutdown
        /// reason at 6; both methods address the fields by their position in this list.
        /// </summary>
        private List<BinaryFrameItem> _definition = new List<BinaryFrameItem>()
        {
            new BinaryFrameItem(startIndex: 2, byteCount: 4, multiplier: 1),
            new BinaryFrameItem(startIndex: 6, byteCount: 1, multiplier: 1)
        };

        public void FromBinaryFrame(byte[] frame)
        {
            // A null or short frame returns without changing either property.
            if (frame == null || frame.Length < 9)
            {
                return;
            }

            NVMSaveCounter = _definition[0].GetU32LittleEndian(frame);
            ShutdownReason = _definition[1].GetU8(frame);
        }

        public byte[] ToBinaryFrame()
        {
            // Bytes outside the two fields stay zero.
            byte[] frame = new byte[9];
            _definition[0].U32Bytes(NVMSaveCounter).CopyTo(frame, _definition[0].ByteOffset);
            _definition[1].U8Bytes(ShutdownReason).CopyTo(frame, _definition[1].ByteOffset);
            return frame;
        }
    }
}
