/*
 * Decodes controller settings such as duty cycle, PAS options, voltage cutoff, current and speed
 * limits and wheel size. They come from a slice of a display-settings frame, one masked byte per
 * field at offsets from Frame.LishuiSettings. RunningStrategy has two possible frame items.
 * FirmwareVersionUtils chooses between them on every Extract read, based on the
 * "NewLishuiSettings" feature.
 */
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class LishuiSettingsExtractor : BaseExtractor
    {
        /// <summary>
        /// Because the flag is static, it switches every instance between parsed values and
        /// defaults.
        /// </summary>
        static bool fakeValues;
        public LishuiSettingsExtractor(byte[] received, int offset = 0) : base(0, received, offset) { }

        /// <summary>
        /// With fakeValues set, RoadSettingsDefault is returned without reading Received. Otherwise
        /// each field is MaskByte over the byte at its item's Offset. Received must therefore reach
        /// the largest offset used, or the array indexer throws IndexOutOfRangeException.
        /// </summary>
        public LishuiSettingsModel Extract => fakeValues ? LishuiDefinitions.RoadSettingsDefault : new LishuiSettingsModel()
        {
            RunningStrategy = FirmwareVersionUtils.IsFeatureCompatible("NewLishuiSettings") ? MaskByte(Received[Frame.LishuiSettings.RunningStrategyNew.Offset], Frame.LishuiSettings.RunningStrategyNew) : MaskByte(Received[Frame.LishuiSettings.RunningStrategy.Offset], Frame.LishuiSettings.RunningStrategy),
            DutyCycle = MaskByte(Received[Frame.LishuiSettings.DutyCycle.Offset], Frame.LishuiSettings.DutyCycle),
            DelayStartMagnetsNumber = MaskByte(Received[Frame.LishuiSettings.DelayStartMagnetsNumber.Offset], Frame.LishuiSettings.DelayStartMagnetsNumber),
            PASRation = MaskByte(Received[Frame.LishuiSettings.PASRation.Offset], Frame.LishuiSettings.PASRation),
            ThrottleLimitedByPAS = MaskByte(Received[Frame.LishuiSettings.ThrottleLimitedByPAS.Offset], Frame.LishuiSettings.ThrottleLimitedByPAS),
            ThrottleLimitedTo6kph = MaskByte(Received[Frame.LishuiSettings.ThrottleLimitedTo6kph.Offset], Frame.LishuiSettings.ThrottleLimitedTo6kph),
            PASStartupAcceleration = MaskByte(Received[Frame.LishuiSettings.PASStartupAcceleration.Offset], Frame.LishuiSettings.PASStartupAcceleration),
            SpeedSensorMagnets = MaskByte(Received[Frame.LishuiSettings.SpeedSensorMagnets.Offset], Frame.LishuiSettings.SpeedSensorMagnets),
            VoltageCutoffDeviationSign = MaskByte(Received[Frame.LishuiSettings.VoltageCutoffDeviationSign.Offset], Frame.LishuiSettings.VoltageCutoffDeviationSign),
            VoltageCutoffDeviation = MaskByte(Received[Frame.LishuiSettings.VoltageCutoffDeviation.Offset], Frame.LishuiSettings.VoltageCutoffDeviation),
            VoltageCutoffBase = MaskByte(Received[Frame.LishuiSettings.VoltageCutoffBase.Offset], Frame.LishuiSettings.VoltageCutoffBase),
            CurrentLimit = MaskByte(Received[Frame.LishuiSettings.CurrentLimit.Offset], Frame.LishuiSettings.CurrentLimit),
            SpeedLimit = MaskByte(Received[Frame.LishuiSettings.SpeedLimit.Offset], Frame.LishuiSettings.SpeedLimit),
            WheelSize = MaskByte(Received[Frame.LishuiSettings.WheelSize.Offset], Frame.LishuiSettings.WheelSize),
        };
    }
}
