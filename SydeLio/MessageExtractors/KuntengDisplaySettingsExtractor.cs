/*
 * Splits a Kunteng display settings frame's data area into Road and OffRoad blocks, each decoded
 * by a new KuntengMotorExtractor on every access. Road or OffRoad is null when its block is not
 * exactly the Kunteng message length.
 */
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class KuntengDisplaySettingsExtractor : BaseExtractor
    {
        public KuntengDisplaySettingsExtractor(byte[] received) : base(received, 2)
        {
        }

        public KuntengMotorExtractor RoadExtractor => new KuntengMotorExtractor(Data.GetSlice(Frame.KuntengDisplaySettings.Road));
        public KuntengMotorExtractor OffRoadExtractor => new KuntengMotorExtractor(Data.GetSlice(Frame.KuntengDisplaySettings.OffRoad));


        public KuntengModel Road => RoadExtractor.Extract;
        public KuntengModel OffRoad => OffRoadExtractor.Extract;


    }
}
