/*
 * Converts stored metric values into the user's chosen units and supplies the matching unit
 * labels. Every conversion and label reads MySettings.Default.IsMiles at call time, so one flag
 * switches distance, speed, efficiency, altitude and temperature between metric and imperial
 * together. The Get methods convert from metric to display units, while PutDistance,
 * GetSpeedReverse and GetAltitudeReverse convert display values back to metric.
 */
using SydeLio.Utils;
using System;

namespace SydeLio.Models
{
    public static class UnitsModel
    {
        public static double KmToMilesFactor { get => .62137; }
        public static double MeterToFeetFactor { get => 3.28084; }
        public static double CToFFactor { get => 1.8; }
        public static int CToFOffset { get => 32; }//((x*9/5)+32)
        public static double MpsToKph { get => 3.6; }
        /// <summary>
        /// Equals 1/3,600,000, so multiplying a millisecond count gives hours; 1,800,000 ms gives
        /// 0.5 h.
        /// </summary>
        public static double MsToHours { get => 1.0 / (1000.0 * 60 * 60) ; }
        public static double WattsToKW { get => .001; }
        public static double mVtoV { get => .001; }
        public static bool IsMiles { get => MySettings.Default.IsMiles; }
        public static string Speed
        {
            get
            {
                return IsMiles ? "mi/h" : "km/h";
            }
        }
        public static string Efficiency
        {
            get
            {
                return IsMiles ? "wh/mi" : "wh/km";
            }
        }
        public static string Distance
        {
            get
            {
                return IsMiles ? "mi" : "km";
            }
        }
        public static string Altitude
        {
            get
            {
                return IsMiles ? "ft" : "m";
            }
        }
        public static string Temperature
        {
            get
            {
                return IsMiles ? "°F" : "°C";
            }
        }
        public static string Current
        {
            get
            {
                //No distinction between US/metric units for amps units
                return "A";
            }
        }
        public static double PutDistance(double value)
        {
            // Reverses GetDistance. Example: 10 mi / 0.62137 ≈ 16.09 km.
            return IsMiles ? (value / KmToMilesFactor) : value;
        }
        public static double GetDistance(double value)
        {
            return IsMiles ? (value * KmToMilesFactor) : value;
        }
        public static double GetSpeed(double value)
        {
            return IsMiles ? (value * KmToMilesFactor) : value;
        }
        public static double GetSpeedReverse(double value)
        {
            return IsMiles ? (value / KmToMilesFactor) : value;
        }
        public static double GetEfficiency(double value)
        {
            // Divides instead of multiplying because the value is per unit of distance. Example:
            // 20 wh/km / 0.62137 ≈ 32.19 wh/mi.
            return IsMiles ? (value / KmToMilesFactor) : value;
        }
        public static double GetAltitude(double value)
        {
            return IsMiles ? (value * MeterToFeetFactor) : value;
        }
        public static double GetAltitudeReverse(double value)
        {
            return IsMiles ? (value / MeterToFeetFactor) : value;
        }
        public static double GetTemperature(double value)
        {
            // Example: 25 °C × 1.8 + 32 = 77 °F. Temperature follows the same miles flag as the
            // other units.
            return IsMiles ? (value * CToFFactor + CToFOffset) : value;
        }
        public static string GetElapsedTimeUnit(TimeSpan span)
        {
            // A zero span and any span under an hour both get "Minutes". Days is checked before
            // Hours because TimeSpan.Hours holds only the 0–23 hour part, so a span of exactly one
            // day returns "Days".
            if (span == TimeSpan.Zero)
            {
                return LocalizationResourceManager.Instance["Minutes"];
            }
            if (span.Days > 0)
            {
                return LocalizationResourceManager.Instance["Days"];
            }
            if (span.Hours > 0)
            {
                return LocalizationResourceManager.Instance["Hours"];
            }
            return LocalizationResourceManager.Instance["Minutes"];
        }
    }
}
