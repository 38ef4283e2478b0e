/*
 * Pairs a display name with a 16-bit value split into bytes, e.g. 700 as MSB 0x02 and LSB 0xBC.
 */
namespace SydeLio.Models
{
    public class PickerTwoBytes
    {
        public byte MSB { get; set; }
        public byte LSB { get; set; }
        public string Name { get; set; }
        public PickerTwoBytes(byte msb, byte lsb, string name = "")
        {
            MSB = msb;
            LSB = lsb;
            Name = name;
        }
    }
}
