/*
 * Stores one snapshot of the display's odometer, trip and per-battery counters as a SQLite row,
 * copied from a DisplayStatsModel together with the time of the copy. The counters are kept as raw
 * ushort values. The Ignore-marked properties convert them with the Ratio of the matching
 * BinaryFrameItem in Frame.DisplayStatsId0BV02 to give distance, efficiency and average speed.
 */
using SydeLio.Utils.Frames;
using SQLite;
using System;

namespace SydeLio.Models
{
    public class TripDisplayStatsDetailsDB
    {
        /// <summary>
        /// Marked AutoIncrement; stays null unless an id is passed to the model constructor.
        /// </summary>
        [PrimaryKey, AutoIncrement] public int? KeyId { get; set; }

        public DateTime DateTime { get; set; }

        public ushort ODOEnergy { get; set; }
        public ushort ODOCapacity { get; set; }
        public ushort ODOTime { get; set; }
        public ushort ODODistance { get; set; }

        public ushort TripEnergy { get; set; }
        public ushort TripCapacity { get; set; }
        public ushort TripTime { get; set; }
        public ushort TripDistance { get; set; }
        public ushort TripMaxSpeed { get; set; }

        public ushort Battery0Energy { get; set; }
        public ushort Battery0Capacity { get; set; }
        public ushort Battery0Distance { get; set; }
        public ushort Battery0Cycles { get; set; }
        public ushort Battery0LowFilterRseries { get; set; }

        public ushort Battery1Energy { get; set; }
        public ushort Battery1Capacity { get; set; }
        public ushort Battery1Distance { get; set; }
        public ushort Battery1Cycles { get; set; }
        public ushort Battery1LowFilterRseries { get; set; }

        public ushort Battery2Energy { get; set; }
        public ushort Battery2Capacity { get; set; }
        public ushort Battery2Distance { get; set; }
        public ushort Battery2Cycles { get; set; }
        public ushort Battery2LowFilterRseries { get; set; }

        public ushort OdoDistanceOffset { get; set; }

        public TripDisplayStatsDetailsDB()
        {
        }

        /// <summary>
        /// Copies every counter from the model and stamps the row with DateTime.Now. id defaults to
        /// null so a new row can get its key from the database.
        /// </summary>
        public TripDisplayStatsDetailsDB(DisplayStatsModel model, int? id = null)
        {
            this.KeyId = id;
            this.DateTime = DateTime.Now;
            this.ODOEnergy = model.ODOEnergy;
            this.ODOCapacity = model.ODOCapacity;
            this.ODOTime = model.ODOTime;
            this.ODODistance = model.ODODistance;
            this.TripEnergy = model.TripEnergy;
            this.TripCapacity = model.TripCapacity;
            this.TripTime = model.TripTime;
            this.TripDistance = model.TripDistance;
            this.TripMaxSpeed = model.TripMaxSpeed;
            this.Battery0Energy = model.Battery0Energy;
            this.Battery0Capacity = model.Battery0Capacity;
            this.Battery0Distance = model.Battery0Distance;
            this.Battery0Cycles = model.Battery0Cycles;
            this.Battery0LowFilterRseries = model.Battery0LowFilterRseries;
            this.Battery1Energy = model.Battery1Energy;
            this.Battery1Capacity = model.Battery1Capacity;
            this.Battery1Distance = model.Battery1Distance;
            this.Battery1Cycles = model.Battery1Cycles;
            this.Battery1LowFilterRseries = model.Battery1LowFilterRseries;
            this.Battery2Energy = model.Battery2Energy;
            this.Battery2Capacity = model.Battery2Capacity;
            this.Battery2Distance = model.Battery2Distance;
            this.Battery2Cycles = model.Battery2Cycles;
            this.Battery2LowFilterRseries = model.Battery2LowFilterRseries;
            this.OdoDistanceOffset = model.OdoDistanceOffset;
        }
        /// <summary>
        /// Treats TripTime as minutes, e.g. 90 gives 5,400,000. The 1000L keeps the product in long
        /// range, because 65535 × 60000 would overflow an int.
        /// </summary>
        public long TripTimeMiliseconds => this.TripTime * 1000L * 60;
        [Ignore]
        public double TripDistanceKM => this.TripDistance * Frame.DisplayStatsId0BV02.TripDistance.Ratio;
        [Ignore]
        public double ODOAvgEfficiency => ODODistance != 0 ? ODOEnergy * Frame.DisplayStatsId0BV02.ODOEnergy.Ratio / (ODODistance * Frame.DisplayStatsId0BV02.ODODistance.Ratio) : 0;
        [Ignore]
        public double TripAvgEfficiency => TripDistance != 0 ? TripEnergy * Frame.DisplayStatsId0BV02.TripEnergy.Ratio / TripDistanceKM : 0;
        [Ignore]
        public double ODOAvgSpeed => ODOTime != 0 ? ODODistance * Frame.DisplayStatsId0BV02.ODODistance.Ratio / (ODOTime * Frame.DisplayStatsId0BV02.ODOTime.Ratio) : 0;
        /// <summary>
        /// Scaled trip distance divided by scaled trip time; returns 0 when the raw time is 0.
        /// </summary>
        [Ignore]
        public double TripAvgSpeed => TripTime != 0 ? TripDistanceKM / (TripTime * Frame.DisplayStatsId0BV02.TripTime.Ratio) : 0;
    }
}
