/*
 * Decodes the display statistics frame into odometer, trip and three sets of per-battery totals.
 * Nearly all are 16-bit values read in platform byte order because IsLittleIndian is left unset;
 * only TripMaxSpeed is a single byte. By default the data follows a two-byte header and a two-byte
 * CRC-16 ends the frame. Extract does not check validity, so callers should test IsValid first.
 * When the static fakeValues flag is set, Extract returns Defs.DisplayStatsDefault instead.
 */
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class DisplayStatsExtractor : BaseExtractor
    {
        static bool fakeValues = false;
        public DisplayStatsExtractor(byte[] received, int offset = 2) : base(received, offset)
        {

        }

        public DisplayStatsModel Extract
        {
            get
            {
                if (fakeValues) return Defs.DisplayStatsDefault;
                // Every field is read from Data, so positions in Frame.DisplayStatsId0BV02 count
                // from the first byte after the header, not from the frame start.
                return new DisplayStatsModel
                {
                    ODOEnergy = ExtractUInt16(Frame.DisplayStatsId0BV02.ODOEnergy),
                    ODOCapacity = ExtractUInt16(Frame.DisplayStatsId0BV02.ODOCapacity),
                    ODOTime = ExtractUInt16(Frame.DisplayStatsId0BV02.ODOTime),
                    ODODistance = ExtractUInt16(Frame.DisplayStatsId0BV02.ODODistance),

                    TripEnergy = ExtractUInt16(Frame.DisplayStatsId0BV02.TripEnergy),
                    TripCapacity = ExtractUInt16(Frame.DisplayStatsId0BV02.TripCapacity),
                    TripTime = ExtractUInt16(Frame.DisplayStatsId0BV02.TripTime),
                    TripDistance = ExtractUInt16(Frame.DisplayStatsId0BV02.TripDistance),
                    TripMaxSpeed = ExtractByte(Frame.DisplayStatsId0BV02.TripMaxSpeed),

                    Battery0Energy = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery0Energy),
                    Battery0Capacity = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery0Capacity),
                    Battery0Distance = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery0Distance),
                    Battery0Cycles = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery0Cycles),
                    Battery0LowFilterRseries = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery0LowFilterRseries),

                    Battery1Energy = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery1Energy),
                    Battery1Capacity = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery1Capacity),
                    Battery1Distance = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery1Distance),
                    Battery1Cycles = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery1Cycles),
                    Battery1LowFilterRseries = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery1LowFilterRseries),

                    Battery2Energy = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery2Energy),
                    Battery2Capacity = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery2Capacity),
                    Battery2Distance = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery2Distance),
                    Battery2Cycles = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery2Cycles),
                    Battery2LowFilterRseries = ExtractUInt16(Frame.DisplayStatsId0BV02.Battery2LowFilterRseries),

                    OdoDistanceOffset = ExtractUInt16(Frame.DisplayStatsId0BV02.OdoDistanceOffset),
                };
            }
        }
    }
}
