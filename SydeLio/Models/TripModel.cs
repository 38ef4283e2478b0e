/*
 * Accumulates a trip's totals from live readings and derives averages from them. Sum adds each
 * reading's time, energy, distance and elevation. It also passes speed and power to setters that
 * keep only the peak value, and flags whether the first decimal of the displayed distance changed.
 * The acceleration properties work the other way: they keep the smallest value assigned, starting
 * from positive infinity. The constructor calls Reset, so a new trip starts with zeroed totals.
 */
using SydeLio.Utils;
using System;

namespace SydeLio.Models
{
    public class TripModel
    {
        public TripModel()
        {
            Reset();
        }
        // Time elapsed which car was using
        public long TotalTime { get; set; }
        public long RunningTime { get; set; }
        public long ElapsedTicks { get; set; }
        public double Energy { get; set; }
        public double Distance { get; set; }
        public double ElevationGain { get; set; }
        public bool IsDistanceUnitDecimalChanged { get; set; }
        private double _maxSpeed;
        public double MaxSpeed
        {
            get { return _maxSpeed; }
            // A lower value leaves the stored peak unchanged, so the value can only rise until
            // Reset clears the backing field.
            set { _maxSpeed = Math.Max(_maxSpeed, value); }
        }

        public double MaxAcceleration25Km
        {
            get { return _maxAcceleration25Km; }
            // Keeps the smallest value ever assigned, so the property reads positive infinity
            // until the first assignment.
            set { _maxAcceleration25Km = Math.Min(_maxAcceleration25Km, value); }
        }
        public double MaxAcceleration50Km
        {
            get { return _maxAcceleration50Km; }
            set { _maxAcceleration50Km = Math.Min(_maxAcceleration50Km, value); }
        }
        /// <summary>
        /// Unlike the other two acceleration properties, this is a plain property, so each
        /// assignment replaces it.
        /// </summary>
        public double MaxAccelerationMaxSpeed { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// Starting at positive infinity means the first Math.Min assignment always takes effect.
        /// </summary>
        private double _maxAcceleration25Km = double.PositiveInfinity;
        private double _maxAcceleration50Km = double.PositiveInfinity;

        private double _maxWatts;
        public double MaxWatts
        {
            get { return _maxWatts; }
            set
            {
                _maxWatts = Math.Max(_maxWatts, value);
            }
        }
        public double AvgEfficiency { 
            get
            {
                // Returns 0 for zero distance instead of dividing by zero. Example: an Energy of
                // 150 over a Distance of 10 gives 15.
                if (Distance > 0)
                {
                    return Energy / Distance;
                }
                return 0;
            }
        } // wh/km
        public double AvgSpeed { 
            get
            {
                if (TotalTime > 0)
                {
                    // TotalTime is in milliseconds, and multiplying by MsToHours turns it into
                    // hours. Example: a Distance of 20 over 3,600,000 ms (1 h) gives 20.
                    return (Distance) / (TotalTime * UnitsModel.MsToHours);
                }
                return 0;
            } 
        } // km/h
        public double AvgRunningSpeed
        {
            get
            {
                if (RunningTime > 0)
                {
                    return (Distance) / (RunningTime * UnitsModel.MsToHours);
                }
                return 0;
            }
        } // km/h
        public void Sum(LiveStatModel liveStat)
        {
            // Takes the first decimal digit of the distance in display units. Example: 3.47 gives
            // 0.47 × 10 = 4.7, cast to 4. If the new total shows 3.52, dist2 is 5 and the flag is
            // set.
            int dist1 = (int)(UnitsModel.GetDistance(Distance) % 1d * 10);
            TotalTime += liveStat.TimeMsDiff;
            RunningTime += liveStat.RunningTime;
            Energy += liveStat.Energy;
            Distance += liveStat.Distance;
            // These assignments go through the peak-keeping setters, so a slower reading does not
            // lower MaxSpeed or MaxWatts.
            MaxSpeed = liveStat.Speed;
            MaxWatts = liveStat.Power;
            ElevationGain += liveStat.ElevationGain;
            int dist2 = (int)(UnitsModel.GetDistance(Distance) % 1d * 10);
            // Only the digit is compared, so a jump of exactly one whole unit, such as 3.4 to 4.4,
            // leaves the flag false.
            IsDistanceUnitDecimalChanged = (dist1 == dist2) ? false : true;
        }
        /// <summary>
        /// MaxSpeed and MaxWatts are cleared to 0 here through their backing fields, since their
        /// setters keep the maximum. The acceleration values and ElapsedTicks are not touched.
        /// </summary>
        public void Reset()
        {
            TotalTime = 0;
            RunningTime = 0;
            Energy = 0;
            Distance = 0;
            _maxSpeed = 0;
            _maxWatts = 0;
            ElevationGain = 0;
        }
    }
}
