/*
 * Receives the display's odometer, trip and per-battery statistics. FromBinaryFrame hands the
 * frame to MessageExtractors.DisplayStatsExtractor, with 2 as its second argument, and copies each
 * field of its Extract result onto the property of the same name. ToBinaryFrame always throws
 * NotImplementedException, so this model is only ever filled from a received frame.
 */
using SydeLio.Models.CANBafang;
using SydeLio.Utils.Texts;
using System;

namespace SydeLio.Models
{
    /// <summary>
    /// Struct contains stats data persistent through power cycles 
    /// </summary>
    public class DisplayStatsModel : CANBafang.IBinaryFrameModel
    {
        /// <summary>
        /// ODO and Trip fields share four measures: energy, capacity, time and distance.
        /// </summary>
        public ushort ODOEnergy { get; set; }
        public ushort ODOCapacity { get; set; }
        public ushort ODOTime { get; set; }
        public ushort ODODistance { get; set; }
        public ushort TripEnergy { get; set; }
        public ushort TripCapacity { get; set; }
        /// <summary>
        /// Minutes
        /// </summary>
        public ushort TripTime { get; set; }
        public ushort TripDistance { get; set; }
        /// <summary>
        /// Unlike its ushort neighbours this is a byte, so it holds only 0 to 255.
        /// </summary>
        public byte TripMaxSpeed { get; set; }
        /// <summary>
        /// Battery0 to Battery2 each have the same five counters: energy, capacity, distance,
        /// cycles and LowFilterRseries.
        /// </summary>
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

        public string DB_KEY => "DisplayStatsModel";

        /// <summary>
        /// Translate byte frame to this object
        /// </summary>
        /// <param name="frame"></param>
        public void FromBinaryFrame(byte[] frame)
        {
            // Property names match the extractor's field names one to one; a new stat needs both a
            // property here and a line copying it.
            var extractor = new MessageExtractors.DisplayStatsExtractor(frame, 2);
            this.ODOEnergy = extractor.Extract.ODOEnergy;
            this.ODOCapacity = extractor.Extract.ODOCapacity;
            this.ODOTime = extractor.Extract.ODOTime;
            this.ODODistance = extractor.Extract.ODODistance;
            this.TripEnergy = extractor.Extract.TripEnergy;
            this.TripCapacity = extractor.Extract.TripCapacity;
            this.TripTime = extractor.Extract.TripTime;
            this.TripDistance = extractor.Extract.TripDistance;
            this.TripMaxSpeed = extractor.Extract.TripMaxSpeed;       
            this.Battery0Energy = extractor.Extract.Battery0Energy;
            this.Battery0Capacity = extractor.Extract.Battery0Capacity;
            this.Battery0Distance = extractor.Extract.Battery0Distance;
            this.Battery0Cycles = extractor.Extract.Battery0Cycles;
            this.Battery0LowFilterRseries = extractor.Extract.Battery0LowFilterRseries;
            this.Battery1Energy = extractor.Extract.Battery1Energy;
            this.Battery1Capacity = extractor.Extract.Battery1Capacity;
            this.Battery1Distance = extractor.Extract.Battery1Distance;
            this.Battery1Cycles = extractor.Extract.Battery1Cycles;
            this.Battery1LowFilterRseries = extractor.Extract.Battery1LowFilterRseries;
            this.Battery2Energy = extractor.Extract.Battery2Energy;
            this.Battery2Capacity = extractor.Extract.Battery2Capacity;
            this.Battery2Distance = extractor.Extract.Battery2Distance;
            this.Battery2Cycles = extractor.Extract.Battery2Cycles;
            this.Battery2LowFilterRseries = extractor.Extract.Battery2LowFilterRseries;
            this.OdoDistanceOffset = extractor.Extract.OdoDistanceOffset;
        }
        
        /// <summary>
        /// Translate this object to byte frame
        /// </summary>
        /// <returns>binary frame</returns>
        public byte[] ToBinaryFrame()
        {
            // Only the display should ever send this message
            throw new NotImplementedException();
        }
    }
}
