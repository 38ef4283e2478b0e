/*
 * Carries the flash and external flash status flags: bit 7 (0x80) and bit 6 (0x40) of byte 2 when
 * reading, and of the single byte at index 0 when writing a frame.
 */
using SydeLio.Utils.Texts;

namespace SydeLio.Models
{
    public class FactoryModuleFunctionsModel : CANBafang.IBinaryFrameModel
    {
        public bool FlashStatus { get; set; }
        public bool ExFlashStatus { get; set; }

        public string DB_KEY => DBKey.DISPLAY_MODULE_FUNCTIONS;

        public void FromBinaryFrame(byte[] frame)
        {
            byte flags = frame[2];
            this.FlashStatus = (flags & 0x80) > 0;
            this.ExFlashStatus = (flags & 0x40) > 0;
        }

        public byte[] ToBinaryFrame()
        {
            var frame = new byte[1];
            if (this.FlashStatus)
            {
                frame[0] |= 0x80;
            }
            if (this.ExFlashStatus)
            {
                frame[0] |= 0x40;
            }
            return frame;
        }
    }
}
