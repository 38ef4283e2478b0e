/*
 * Parses a Bafang display settings frame that carries a Road and an OffRoad mode block. Each block
 * is cut from the data area and handed to BafangModeExtractor, whose Basic, Pedal and Throttle
 * slices are then parsed by BafangMotorExtractor. Every property builds fresh extractors from the
 * stored bytes, so nothing is cached between calls.
 */
using SydeLio.Models;
using SydeLio.Utils;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
namespace SydeLio.MessageExtractors
{
    public class BafangDisplaySettingsExtractor : BaseExtractor
    {
        public BafangDisplaySettingsExtractor(byte[] received) : base(received, 2) { }


        public BafangModeExtractor RoadExtractor => new BafangModeExtractor(Data.GetSlice(Frame.BafangDisplaySettings.Road));
        public BafangModeExtractor OffRoadExtractor => new BafangModeExtractor(Data.GetSlice(Frame.BafangDisplaySettings.OffRoad));

        public BafangModeModel Road => RoadExtractor.Mode;
        public BafangModeModel OffRoad => OffRoadExtractor.Mode;

        public override bool IsValid
        {
            get
            {
                // The frame's own CRC and the Road block must both pass. The OffRoad block is only
                // tested when it holds bytes, so a frame without one still counts as valid.
                return base.IsValid && RoadExtractor.IsValid && (!OffRoadExtractor.IsInitialized || OffRoadExtractor.IsValid);
            }
        }
        public BafangModeModel EPAC => Road;

        private BafangModeModel GetModel(Modes mode)
        {
            switch (mode)
            {
                case Modes.Road:
                    return Road;
                case Modes.OffRoad:
                    return OffRoad;
                // Any other mode falls back to the Road block.
                default: return Road;
            }
        }


        public BafangMotorExtractor Basic(Modes mode) => new BafangMotorExtractor(GetModel(mode).Basic);

        public BafangMotorExtractor Pedal(Modes mode) => new BafangMotorExtractor(GetModel(mode).Pedal);
        public BafangMotorExtractor Throttle(Modes mode) => new BafangMotorExtractor(GetModel(mode).Throttle);
        public BafangMotorBasicModel BasicModel(Modes mode) => Basic(mode).Basic;
        public BafangMotorPedalModel PedalModel(Modes mode) => Pedal(mode).Pedal;
        public BafangMotorThrottleModel ThrottleModel(Modes mode) => Throttle(mode).Throttle;
    }
}
