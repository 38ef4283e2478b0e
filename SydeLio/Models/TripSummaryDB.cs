/*
 * Stores the aggregate results of one trip as a SQLite row. Update copies the running totals from
 * a TripModel. The Ignore-marked properties convert the stored values to the user's units, or
 * format them as text, when they are read.
 */
using Microcharts;
using SQLite;
using System;

namespace SydeLio.Models
{
    public class TripSummaryDB
    {
        [PrimaryKey, AutoIncrement] public int? KeyId { get; set; }

        public DateTime DateTime { get; set; }

        public long TotalTime { get; set; }

        public long RunningTime { get; set; }

        public long ElapsedTicks { get; set; }

        public double Energy { get; set; }

        public double Distance { get; set; }

        public double MaxSpeed { get; set; }

        public double MaxWatts { get; set; }

        public double AvgEfficiency { get; set; }

        public double AvgSpeed { get; set; }

        public double AvgRunningSpeed { get; set; }

        public double MaxAcceleration25Km { get; set; }

        public double MaxAcceleration50Km { get; set; }

        public double MaxAccelerationMaxSpeed { get; set; }

        public double ElevationGain { get; set; }

        public byte[] DeviceMAC { get; set; }

        public string DeviceFirmwareVersion { get; set; }

        public string AppVersion { get; set; }

        [Ignore]
        public double DistanceByUnit => UnitsModel.GetDistance(Distance);

        [Ignore]
        public double MaxSpeedByUnit => UnitsModel.GetSpeed(MaxSpeed);

        [Ignore]
        public double AvgEfficiencyByUnit => UnitsModel.GetEfficiency(AvgEfficiency);

        /// <summary>
        /// Uses the stored average if it is above 0.1. Otherwise it is recomputed as Distance over
        /// TotalTime converted to hours, and it is 0 when TotalTime is 0. AvgRunningSpeedByUnit
        /// uses RunningTime in the same way.
        /// </summary>
        [Ignore]
        public double AvgSpeedByUnit => UnitsModel.GetSpeed(AvgSpeed > 0.1 ? AvgSpeed : TotalTime > 0 ? Distance / (TotalTime * UnitsModel.MsToHours) : 0);

        [Ignore]
        public double AvgRunningSpeedByUnit => UnitsModel.GetSpeed(AvgRunningSpeed > 0.1 ? AvgRunningSpeed : RunningTime > 0 ? Distance / (RunningTime * UnitsModel.MsToHours) : 0);

        [Ignore]
        public string MaxAcceleration25KmStr => GetAccelerationString(MaxAcceleration25Km);

        [Ignore]
        public string MaxAcceleration50KmStr => GetAccelerationString(MaxAcceleration50Km);

        [Ignore]
        public string MaxAccelerationMaxSpeedStr => GetAccelerationString(MaxAccelerationMaxSpeed);

        [Ignore]
        public double ElevationGainByUnit => UnitsModel.GetAltitude(ElevationGain);
        /// <summary>
        /// Takes a time in milliseconds and returns seconds with one decimal digit, truncated, not
        /// rounded: 4567 gives "4.5". Positive infinity marks a value never reached and shows as
        /// "-.-".
        /// </summary>
        internal string GetAccelerationString(double acceleration)
        {
            string output = "-.-";
            if(Double.IsPositiveInfinity(acceleration))
            {
                return output;
            }
            TimeSpan ts = TimeSpan.FromMilliseconds(acceleration);
            return $"{Math.Truncate(ts.TotalSeconds):0}.{ts.Milliseconds/100:0}";
        }

        [Ignore]
        public string TimeStr 
        {
            get {
                // Uses total minutes, so hours are not split off: 3,725,000 ms gives "62:05".
                TimeSpan ts = TimeSpan.FromMilliseconds(this.TotalTime);
                return $"{Math.Truncate(ts.TotalMinutes):00}:{ts.Seconds:00}";
            }
        }

        /// <summary>
        /// Overwrites only the computed totals. KeyId, DateTime, the device MAC and the version
        /// strings stay as they were.
        /// </summary>
        public void Update(TripModel trip)
        {
            this.TotalTime = trip.TotalTime;
            this.RunningTime = trip.RunningTime;
            this.ElapsedTicks = trip.ElapsedTicks;
            this.Energy = trip.Energy;
            this.Distance = trip.Distance;
            this.MaxSpeed = trip.MaxSpeed;
            this.MaxWatts = trip.MaxWatts;
            this.AvgEfficiency = trip.AvgEfficiency;
            this.AvgSpeed = trip.AvgSpeed;
            this.AvgRunningSpeed = trip.AvgRunningSpeed;
            this.MaxAcceleration25Km = trip.MaxAcceleration25Km;
            this.MaxAcceleration50Km = trip.MaxAcceleration50Km;
            this.MaxAccelerationMaxSpeed = trip.MaxAccelerationMaxSpeed;
            this.ElevationGain = trip.ElevationGain;
        }
    }
}
