/*
 * Holds five signed 16-bit setting values, each defaulting to zero, with no behaviour of its own.
 */
using System;

namespace SydeLio.Models
{
    public class AsiLunaSettingsModel
    {
        public Int16 MaxRegenBrakingTorque { get; set; }

        public Int16 MaximumFieldWeakening { get; set; }

        public Int16 TrottleDeadbandThreshold { get; set; }

        public Int16 PositiveMotoringTorque { get; set; }

        public Int16 EngineBrakingTorque { get; set; }        
    }
}
