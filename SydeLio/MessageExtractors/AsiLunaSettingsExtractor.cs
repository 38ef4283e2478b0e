/*
 * Turns a settings frame into an AsiLunaSettingsModel. The constructor takes the last two bytes as
 * the received CRC and the data section from the data offset onward, read little-endian. Extract
 * then reads five signed 16-bit values at the positions in Frame.AsiLunaSettingsGeneric. A second
 * constructor takes a DataOrigin and uses its numeric value as the offset.
 */
using SydeLio.Models;
using SydeLio.Utils.Frames;

using static SydeLio.Utils.Extensions.Extension;

namespace SydeLio.MessageExtractors
{
    public class AsiLunaSettingsExtractor : BaseExtractor
    {
        public AsiLunaSettingsExtractor(byte[] received, int dataOffset = 2)
            : base(received, dataOffset)
        {
            CrcReceived = Received.GetSlice(Received.Length - 2);
            // Four bytes come off the total no matter what the offset is: for a 14-byte frame at
            // offset 2, the data is bytes 2 to 11.
            DataLength = Received.Length - 2 - 2;
            Data = Received.GetSlice(DataOffset, DataLength);
            IsLittleIndian = true;
        }

        /// <summary>
        /// Where the bytes come from; the value is the data offset. A profile holds the cached
        /// data frame, which has no header.
        /// </summary>
        public enum DataOrigin
        {
            Profile = 0
        }

        /// <summary>
        /// The enum is cast straight to the offset, so Profile reads from byte 0.
        /// </summary>
        public AsiLunaSettingsExtractor(byte[] received, DataOrigin origin)
            : this(received, (int)origin)
        {
        }

        public AsiLunaSettingsModel Extract
        {
            // Each read builds a new model from the current data.
            get => new AsiLunaSettingsModel
            {
                MaxRegenBrakingTorque = this.ExtractInt16(Frame.AsiLunaSettingsGeneric.MaxRegenBrakingTorque),
                MaximumFieldWeakening = this.ExtractInt16(Frame.AsiLunaSettingsGeneric.MaximumFieldWeakening),
                TrottleDeadbandThreshold = this.ExtractInt16(Frame.AsiLunaSettingsGeneric.TrottleDeadbandThreshold),
                PositiveMotoringTorque = this.ExtractInt16(Frame.AsiLunaSettingsGeneric.PositiveMotoringTorque),
                EngineBrakingTorque = this.ExtractInt16(Frame.AsiLunaSettingsGeneric.EngineBrakingTorque),
            };
        }
    }
}
