/*
 * Carries two data-source flags. FromBinaryFrame reads bit 7 (0x80) of byte 2 into
 * ControllerVoltage and bit 6 (0x40) into ControllerBattery. ToBinaryFrame packs the same bits
 * into a one-byte payload at index 0, leaving the other six bits zero.
 */
using SydeLio.Utils.Texts;

namespace SydeLio.Models
{
    public class DataSourcesModel : CANBafang.IBinaryFrameModel
    {
        public bool ControllerVoltage { get; set; }
        public bool ControllerBattery { get; set; }

        public string DB_KEY => DBKey.DISPLAY_DATA_SOURCES;

        public void FromBinaryFrame(byte[] frame)
        {
            byte flags = frame[2];
            this.ControllerVoltage = (flags & 0x80) > 0;
            this.ControllerBattery = (flags & 0x40) > 0;
        }

        public byte[] ToBinaryFrame()
        {
            var frame = new byte[1];
            if (this.ControllerVoltage)
            {
                frame[0] |= 0x80;
            }
            if (this.ControllerBattery)
            {
                frame[0] |= 0x40;
            }
            return frame;
        } 
    }
}
