using System.Text;
using SydeLio.Utils.FrameHelpers;
using Xunit;

namespace SydeLio.Tests
{
    /// <summary>The frame rules every display and controller job rests on: the CRCs and the pass-through envelope.</summary>
    public class FrameRulesTests
    {
        [Fact]
        public void CrcsAreTheStandardOnesAndAFrameIsCheckedAgainstItsOwn()
        {
            var check = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(new byte[] { 0x29, 0xB1 }, FrameHelper.GetCrc16(check)); // CRC-16/CCITT-FALSE, high byte first
            Assert.Equal(new byte[] { 0x37, 0x4B }, FrameHelper.GetAsiCRC16(check)); // Modbus, low byte first

            var frame = FrameHelper.GetFrameWithCRC16(new byte[] { 0x00, 0x12, 0xC0, 0xFF, 0xEE, 0x00, 0x00, 0x01, 0x07, 0x51, 0x01 });
            Assert.True(FrameHelper.CheckCRC16(frame));
            frame[3] ^= 0x04;
            Assert.False(FrameHelper.CheckCRC16(frame));
            Assert.False(FrameHelper.CheckCRC16(new byte[] { 0x29 }));
            Assert.False(FrameHelper.CheckCRC16(null));
        }

        [Fact]
        public void PassThroughFramesWrapTheControllerFramesWithTheirLength()
        {
            var modbusRead = new byte[] { 0x01, 0x03, 0x01, 0x00, 0x00, 0x01 };
            modbusRead = modbusRead.Concat(FrameHelper.GetAsiCRC16(modbusRead)).ToArray();
            Assert.Equal("01030100000185F6", Convert.ToHexString(modbusRead));
            Assert.Equal("3408FF01030100000185F6", Convert.ToHexString(FrameHelper.GetPassThroughFrame(modbusRead)));
            Assert.Equal("3505FF0102030405", Convert.ToHexString(FrameHelper.GetCANPassThroughFrame(new byte[] { 1, 2 }, new byte[] { 3, 4, 5 })));
            Assert.Equal("3400FF", Convert.ToHexString(FrameHelper.GetPassThroughFrame(null)));
        }
    }
}
