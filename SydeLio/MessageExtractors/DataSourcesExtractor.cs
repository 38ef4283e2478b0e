/*
 * Reads two data-source flags from the controller values field positions; each flag is true for
 * any non-zero extracted byte.
 */
using SydeLio.Models;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class DataSourcesExtractor : BaseExtractor
    {
        public DataSourcesExtractor(byte[] received, int dataOffset = 2) : base(received, dataOffset)
        {
            CrcReceived = Received.GetSlice(Received.Length - 2);
            // DataLength always drops exactly two leading and two trailing bytes, whatever
            // dataOffset is, while Data still starts at DataOffset.
            DataLength = Received.Length - 2 - 2;
            Data = Received.GetSlice(DataOffset, DataLength);
        }

        public DataSourcesModel Extract()
        {
            return new DataSourcesModel
            {
                ControllerVoltage = ExtractByte(Frame.ControllerValues.ControllerVoltage) != 0,
                ControllerBattery = ExtractByte(Frame.ControllerValues.ControllerBattery) != 0,
            };
        }
    }
}
