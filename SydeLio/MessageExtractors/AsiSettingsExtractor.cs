/*
 * Turns an ASI settings frame into an AsiSettingsModel. The frame can be a bare 11-byte data block
 * or a full frame. Extract reads three unsigned 16-bit fields and five single-byte fields at the
 * positions in Frame.AsiSettings. When fakeValues is set, it returns AsiDefinitions.Default
 * instead.
 */
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class AsiSettingsExtractor : BaseExtractor
    {
        /// <summary>
        /// When true, every Extract call skips the frame and returns the default model. It is false
        /// and is not assigned in this class.
        /// </summary>
        private static bool fakeValues = false;

        private static bool IsOnlyDataFrame(byte[] received)
        => (received is not null && received.Length == 11);

        public AsiSettingsExtractor(byte[] received, int offset = 2)
            : base((IsOnlyDataFrame(received) ? 0 : 2),received, (IsOnlyDataFrame(received) ? 0 : offset))
        {
        }

        public AsiSettingsModel Extract
        {
            get
            {
                if (fakeValues)
                    return AsiDefinitions.Default;

                return new AsiSettingsModel
                {
                    ThrottleMaxPower = this.ExtractUInt16(Frame.AsiSettings.ThrottleMaxPower),
                    PasMaxPower = this.ExtractUInt16(Frame.AsiSettings.PasMaxPower),
                    MotorCurrent = this.ExtractUInt16(Frame.AsiSettings.MotorCurrent),
                    RegenRatio = this.ExtractByte(Frame.AsiSettings.RegenRatio),
                    ThrottleMaxSpeed = this.ExtractByte(Frame.AsiSettings.ThrottleMaxSpeed),
                    PasMaxSpeed = this.ExtractByte(Frame.AsiSettings.PasMaxSpeed),
                    BatteryCurrentLimit = this.ExtractByte(Frame.AsiSettings.BatteryCurrentLimit),
                    FieldWeakening = this.ExtractByte(Frame.AsiSettings.FieldWeakening),
                };
            }
        }
    }
}
