using SydeLio.MessageBuilders;
using SydeLio.MessageExtractors;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Requests;
using SydeLio.ViewModels;
using Xunit;
using static SydeLio.Utils.Enums;

namespace SydeLio.Tests
{
    /// <summary>
    /// The rules the controller pages rest on: the Bafang UART checksum, the ASI Modbus replies, and the settings layouts a page
    /// decodes a read with and encodes its write with (what it reads is what it writes). The app's code logs to its data folder,
    /// so these run beside the started app.
    /// </summary>
    [Collection("App")]
    public class ControllerFrameRulesTests
    {
        public ControllerFrameRulesTests(AppFixture app) { }

        /// <summary>The controller's reply to a read of that block: "id len data sum", the sum of all bytes before it.</summary>
        static byte[] BafangReply(byte id, byte[] data)
        {
            var reply = new byte[] { id, (byte)data.Length }.Concat(data).ToList();
            reply.Add((byte)reply.Sum(b => b));
            return reply.ToArray();
        }

        [Theory]
        [InlineData("Basic")]
        [InlineData("Pedal")]
        [InlineData("Throttle")]
        [InlineData("TorqueSettings")]
        public void BafangBlockReadIsWrittenBackUnchangedWithItsChecksumAndABrokenSumIsRefused(string block)
        {
            var write = block switch
            {
                "Basic" => Request.bafangMotorBasicWriteExample1,
                "Pedal" => Request.bafangMotorPedalWriteExample1,
                "Throttle" => Request.bafangMotorThrottleWriteExample1,
                _ => Request.bafangTorqueWriteCommand.Concat(BafangDefinitions.BanfagTorqueBytes).Append((byte)0).ToArray(),
            };
            var reply = BafangReply(write[1], write.Skip(3).Take(write[2]).ToArray());
            var extractor = new BafangMotorExtractor(reply);
            Assert.True(extractor.IsValid);
            var written = block switch
            {
                "Basic" => new BafangMotorBasicViewModel(extractor).getWriteFrame(),
                "Pedal" => new BafangMotorPedalViewModel(extractor).getWriteFrame(),
                "Throttle" => new BafangMotorThrottleViewModel(extractor).getWriteFrame(),
                _ => new BafangMotorTorqueViewModel(extractor).GetWriteFrame(),
            };
            // "16 id len data sum": the same data, summed without the write command
            Assert.Equal(new byte[] { 0x16 }.Concat(reply), written);

            reply[2] ^= 0x01;
            Assert.False(new BafangMotorExtractor(reply).IsValid);
        }

        [Fact]
        public void AsiRegisterWritesCarryTheirModbusCrcAndARepliesCrcDecidesWhetherItsValueCounts()
        {
            var write = AsiFrameBuilder.BuildMessageWrite(72, -30);
            Assert.Equal("01100048000102FFE2", Convert.ToHexString(write, 0, write.Length - 2));
            Assert.Equal(FrameHelper.GetAsiCRC16(write, 2), write.Skip(write.Length - 2));

            static AsiOneParameterExtractor Reply(short value, bool broken = false)
            {
                var reply = new byte[] { 0x01, 0x03, 0x02, (byte)(value >> 8), (byte)value };
                reply = reply.Concat(FrameHelper.GetAsiCRC16(reply)).ToArray();
                if (broken)
                    reply[^1] ^= 0xFF;
                return new AsiOneParameterExtractor(reply);
            }
            Assert.Equal("4000 RPM", Reply(4000).ExtractRatedRpm);
            Assert.Equal(AsiLockedStatus.Unlocked, Reply(4000).IsAsiLocked);
            Assert.Equal(AsiLockedStatus.Locked, Reply(0).IsAsiLocked);
            Assert.Equal("0 RPM", Reply(4000, broken: true).ExtractRatedRpm);
            Assert.Equal(AsiLockedStatus.Unknown, Reply(4000, broken: true).IsAsiLocked);
        }

        /// <summary>The display's reply to a read of a register holding data: "00 id data" and its CRC.</summary>
        static byte[] DisplayReply(byte id, byte[] data) => FrameHelper.GetFrameWithCRC16(new byte[] { 0x00, id }.Concat(data).ToArray());

        [Fact]
        public void KuntengAndLishuiSettingsDecodeToWhatTheyEncode()
        {
            // the road and off-road defaults differ in their packed fields (speed limits, bit flags), so a field read from the
            // wrong bits does not come back the same
            var kunteng = new KuntengSettingsSmartViewModel(KuntengDefinitions.RoadDefault, KuntengDefinitions.OffRoadDefault).getWriteFrame();
            var read = new KuntengDisplaySettingsExtractor(DisplayReply(0x09, kunteng));
            Assert.Equal(kunteng, new KuntengSettingsSmartViewModel(read.Road, read.OffRoad).getWriteFrame());

            var lishui = new LishuiSettingsViewModel(LishuiDefinitions.RoadSettingsDefault, LishuiDefinitions.RoadLiveDefault,
                LishuiDefinitions.OffRoadSettingsDefault, LishuiDefinitions.OffRoadLiveDefault).getWriteFrame();
            Assert.Equal(lishui, new LishuiSettingsViewModel(new LishuiDisplaySettingsExtractor(DisplayReply(0x08, lishui))).getWriteFrame());
        }
    }
}
