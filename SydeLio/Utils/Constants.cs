/*
 * Gathers shared constant values in one static class so callers use the same literals. The message
 * names are const copies of Events values, so they always equal them and, unlike the readonly
 * fields, can be used as switch case labels.
 */
namespace SydeLio.Utils
{
    public static class Constants
    {
        public static readonly double EPSILON = 0.00001;
        public static readonly int RANGE_VALID_DISTANCE_KM = 1;

        // Trip types stored in TripListDB.TripType
        public const string TYPE_TRIP_APP = "App";
        public const string TYPE_TRIP_DISPLAY_A = "Display A";

        // Message names, the same values as in Events
        public const string BatteryUsedChanged = Events.BatteryUsedChanged;
        /// <summary>
        /// Assigning these to const fields compiles only because each Events member is itself a
        /// compile-time constant.
        /// </summary>
        public const string DisplaySettingsRead = Events.DisplaySettingsRead;
        public const string DisplaySettingsNewRead = Events.DisplaySettingsNewRead;
        public const string DisplaySettingsWrite = Events.DisplaySettingsWrite;
        public const string DisplaySettingsNewWrite = Events.DisplaySettingsNewWrite;
        public const string RalteVanRead = Events.RalteVanRead;
        public const string UnsubscribeInBackground = Events.UnsubscribeInBackground;

        // Intent actions of the Android location foreground service
        public const string ACTION_START_SERVICE = "SydeLio.action.START_SERVICE";
        public const string ACTION_STOP_SERVICE = "SydeLio.action.STOP_SERVICE";

        public static class Units
        {
            public static class UnitType
            {
                /// <summary>
                /// SI is 0, the default value of an int, so an unset int unit field reads as SI.
                /// </summary>
                public const int SI = 0;
            }
        }
    }
}
