/*
 * Decodes four live limit values from a slice of a display-settings frame, masking one byte per
 * field at offsets from Frame.LishuiLive.
 */
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class LishuiLiveExtractor : BaseExtractor
    {
        /// <summary>
        /// Because the flag is static, it affects every instance at once.
        /// </summary>
        static bool fakeValues;
        public LishuiLiveExtractor(byte[] received, int offset = 0) : base(0, received, offset) { }

        /// <summary>
        /// When fakeValues is set, RoadLiveDefault is returned without parsing. Otherwise each
        /// field reads one byte at its item's Offset, and MaskByte applies that item's mask.
        /// </summary>
        public LishuiLiveModel Extract => fakeValues ? LishuiDefinitions.RoadLiveDefault : new LishuiLiveModel()
        {
            MaximumPWM = MaskByte(Received[Frame.LishuiLive.MaximumPWM.Offset], Frame.LishuiLive.MaximumPWM),
            LowBatteryVoltage = MaskByte(Received[Frame.LishuiLive.LowBatteryVoltage.Offset], Frame.LishuiLive.LowBatteryVoltage),
            Overspeed = MaskByte(Received[Frame.LishuiLive.Overspeed.Offset], Frame.LishuiLive.Overspeed),
            Cruise = MaskByte(Received[Frame.LishuiLive.Cruise.Offset], Frame.LishuiLive.Cruise)
        };
    }
}
