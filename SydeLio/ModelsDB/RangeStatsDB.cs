/*
 * Per-mode, per-assist-level distance and energy totals stored in SQLite for one device, used to
 * estimate the remaining range from a battery energy value supplied at run time.
 */
using System;
using SQLite;
using SydeLio.Utils;

namespace SydeLio.ModelsDB
{
    public class RangeStatsDB
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string Mac { get; set; }
        public int Mode { get; set; }
        public int AssistLevel { get; set; }
        public double DistanceKm { get; set; }
        public double Energy { get; set; }

        public override string ToString()
        {
            // Shows only the last two characters of Mac, so Mac must be non-null and at least two
            // characters long.
            return $"RangeStatsDB {Mac.Substring(Mac.Length - 2)}--{Mode}--{AssistLevel}: {DistanceKm:F2}km, {Energy:F2}wh";
        }

        [Ignore]
        public double RemainingBatEnergy { get; set; }
        [Ignore]
        public double AvgEff => DistanceKm < Constants.EPSILON ? 0 : Energy / DistanceKm;
        /// <summary>
        /// Example: 200 Wh remaining, with 100 Wh used over 10 km, gives AvgEff 10 and Range 20 km.
        /// </summary>
        public double Range => DistanceKm < Constants.RANGE_VALID_DISTANCE_KM ? 0 : RemainingBatEnergy / AvgEff;
    }
}
