/*
 * Describes where a value sits in a binary frame and how to scale it. The base constructor stores
 * its second argument as LengthBits, its third as Shift and its fourth as Mask. Both subclasses
 * pass 0xFF as Mask and add a raw value byte and an address.
 */
using SydeLio.Utils;

namespace SydeLio.Models
{
    public class FrameItem
    {
        public int Offset { get; set; }
        public int LengthBits { get; set; }
        public int LengthBytes
        {
            get
            {
                // Integer division, so 12 bits gives 1 byte.
                return LengthBits/ 8;
            }
        }
        public int Shift { get; set; }
        public byte Mask { get; set; }
        /// <summary>
        /// Low-bit mask for LengthBits up to 8, e.g. 3 bits gives 0xFF &gt;&gt; 5 = 0x07.
        /// </summary>
        public byte MaskNew { get {return (byte)((0xFF) >> (8 - LengthBits));} }
        public double Ratio { get; set; }
        public double ValueOffset { get; set; }
        public FrameItem(int startByte, int startBit, int mask=0, byte forcedValue = 0xFF, double scaling = 1.0, double offset = 0)
        {
            Offset = startByte;
            LengthBits = startBit;
            Shift = mask;
            Mask = forcedValue;
            Ratio = scaling;
            ValueOffset = offset;
        }
    }
    public class FrameItemAsi : FrameItem
    {
        public byte ValueByte { get; set; }
        public byte Address { get; set; }
        public FrameItemAsi(int startByte, int startBit, int mask = 0, double scaling = 1.0, byte forcedValue = 0, byte address = 0) : 
            base (startByte, startBit, mask, 0xFF, scaling)
        {
            // The constructor's forcedValue goes here, not into the base Mask.
            ValueByte = forcedValue;
            Address = address;
        }
    }
    public class FrameItemEggProtocol : FrameItem
    {
        public byte ValueByte { get; set; }
        public byte Address { get; set; }
        public FrameItemEggProtocol(int startByte, int startBit, int mask = 0, double scaling = 1.0, byte forcedValue = 0, byte address = 0) : 
            base (startByte, startBit, mask, 0xFF, scaling)
        {
            ValueByte = forcedValue;
            Address = address;
        }
    }
}
