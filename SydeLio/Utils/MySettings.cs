using System.Collections.Generic;
using SydeLio.Models;
using SydeLio.Utils.Texts;
using static SydeLio.Utils.Enums;

namespace SydeLio.Utils
{
    /// <summary>
    /// The app's settings: constants, and one Default instance whose values StoredSettings loads
    /// and saves. Values that are not stored (latest readings, caches) live here too.
    /// </summary>
    public class MySettings
    {
        public const int TRIAL_DAYS = 7;
        /// <summary>
        /// Largest chunk written to the characteristic at once.
        /// </summary>
        public const int BLE_MTU = 20;
        /// <summary>
        /// Compared with AdvertisementRecordType.ToString(); the display puts its MAC and firmware
        /// version in this record.
        /// </summary>
        public const string ADVERTISEMENT_RECORD_NAME = "ManufacturerSpecificData";
        public const int MAC_LENGTH_SYDELIO_V2 = 6;
        public const int MAC_LENGTH_SYDELIO_C1 = 4;
        public const int VERSION_LENGTH = 2;

        public const string DB_FILE_NAME_LOG = "SydeLio_log.txt";
        public const string DB_FILE_NAME_MACS = "SydeLio_settings.db3";
        public const string DB_FILE_NAME_TRIPS = "SydeLio_trips.db3";
        public const string DB_KEY_MACS = "SydeLio-settings-key";
        public const string DB_KEY_TRIPS = "SydeLio-trips-key";

        // Times in milliseconds
        public const int COMMUNICATION_INTERVAL = 50;
        public const int COMMUNICATION_NO_TIMEOUT = 0;
        public const int COMMUNICATION_LIVE_RECEIVE_TIMEOUT = 500;
        public const int COMMUNICATION_SETTINGS_INTERNAL_RECEIVE_TIMEOUT = 1000;
        public const int COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT = 2000;
        public const int COMMUNICATION_SETTINGS_ASI_RECEIVE_TIMEOUT = 3000;
        public const int COMMUNICATION_SETTINGS_LONG_TIMEOUT = 5000;

        public const int KUNTENG_MSG_LENGTH = 13;
        public const int LISHUI_SETTINGS_MSG_LENGTH = 7;
        public const int LISHUI_LIVE_MSG_LENGHT = 2;

        public const double KM_TO_MILES = 0.621371;
        /// <summary>
        /// Speed (km/h) under which altitude changes are not counted as climbing.
        /// </summary>
        public const double ELEVATION_MOVING_THRESHOLD = 2;
        /// <summary>
        /// Volts under the alarm voltage that a locked battery must drop to before charging is
        /// watched.
        /// </summary>
        public const double CHARGING_VOLTAGE_HYSTERESIS = 1;

        /// <summary>
        /// Set by the dealer page; not stored.
        /// </summary>
        public static RalteVanModes MwMode { get; set; } = RalteVanModes.Road;

        public static readonly IList<string> BafangProfilesTexts = new List<string> { "Basic", "Pedal", "Throttle" };

        public static Dictionary<GraphLine, GraphLineInfo> GraphLinesMap = new Dictionary<GraphLine, GraphLineInfo>
        {
            { GraphLine.Voltage, new GraphLineInfo("Voltage", "#2196F3") },
            { GraphLine.Current, new GraphLineInfo("Current", "#F44336") },
            { GraphLine.Speed, new GraphLineInfo("Speed", "#4CAF50") },
            { GraphLine.Altitude, new GraphLineInfo("Altitude", "#795548") },
            { GraphLine.Battery, new GraphLineInfo("Battery", "#FF9800") },
            { GraphLine.DisplayTemp, new GraphLineInfo("DisplayTemp", "#9C27B0", false) },
            { GraphLine.MotorTemp, new GraphLineInfo("MotorTemp", "#E91E63", false) },
            { GraphLine.SpeedGps, new GraphLineInfo("SpeedGps", "#8BC34A", false) },
            { GraphLine.AccuracyPosition, new GraphLineInfo("AccuracyPosition", "#607D8B", false) },
            { GraphLine.BatteryTemp, new GraphLineInfo("BatteryTemp", "#FF5722", false) },
            { GraphLine.ControllerTemp, new GraphLineInfo("ControllerTemp", "#673AB7", false) },
            { GraphLine.Efficiency, new GraphLineInfo("Efficiency", "#00BCD4", false) },
            { GraphLine.Power, new GraphLineInfo("Power", "#FFC107", false) },
            { GraphLine.PedalCadence, new GraphLineInfo("PedalCadence", "#3F51B5", false) },
            { GraphLine.HumanTorque, new GraphLineInfo("HumanTorque", "#009688", false) },
            { GraphLine.HeartRate, new GraphLineInfo("HeartRate", "#D32F2F", false) },
            { GraphLine.AssistLevel, new GraphLineInfo("AssistLevel", "#CDDC39", false) },
            { GraphLine.AssistMode, new GraphLineInfo("AssistMode", "#9E9E9E", false) },
            { GraphLine.ErrorCode, new GraphLineInfo("ErrorCode", "#000000", false) },
        };

        /// <summary>
        /// Stored assist values of each level, keyed by the AssistLevelsType (the AssistLevels
        /// setting); index 0 is level 0.
        /// </summary>
        public static Dictionary<int, int[]> LevelsJumpingMap = new Dictionary<int, int[]>
        {
            { (int)AssistLevelsType.NineLevels, new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 } },
            { (int)AssistLevelsType.ThreeLevels, new[] { 0, 3, 6, 9 } },
            { (int)AssistLevelsType.FiveLevels, new[] { 0, 1, 3, 5, 7, 9 } },
        };

        /// <summary>
        /// Protocols whose levels differ from LevelsJumpingMap; none so far.
        /// </summary>
        public static Dictionary<byte, Dictionary<int, int[]>> ProtocolLevelsMap = new Dictionary<byte, Dictionary<int, int[]>>();

        /// <summary>
        /// Declared after the static tables its constructor reads.
        /// </summary>
        public static MySettings Default { get; } = new MySettings();

        // Stored by StoredSettings
        public byte PreferredUnits { get; set; }
        public byte MotorProtocol { get; set; }
        public byte BafangSwitchMode { get; set; }
        public byte AssistLevels { get; set; }
        public bool DarkMode { get; set; }
        public DeviceDB SelectedDevice { get; set; }
        public int AppCode { get; set; }
        public bool MonitorCharging { get; set; }
        public double ChargingVoltageAlarm { get; set; }
        public int BackgroundConnection { get; set; }
        public int DashboardVersion { get; set; } = 1;
        public int Language { get; set; }
        public Authentication AppMode { get; set; } = Authentication.None;
        public bool ShowLiveLog { get; set; }
        public bool LocationTracking { get; set; }
        public int AltitudeAccuracyThreshold { get; set; } = 20;
        public int RangeAdaptibilityFactor { get; set; } = 2;
        public bool IsDarkGraph { get; set; }
        public bool RalteVanUnlocked { get; set; }

        public bool IsMiles => PreferredUnits == 1;
        public double ChargingVoltageThreshold => ChargingVoltageAlarm - CHARGING_VOLTAGE_HYSTERESIS;

        // Runtime only
        public DisplaySettingsModel DisplaySettings { get; set; }
        public byte BatteryUsed { get; set; }
        public bool IsEpac { get; set; }
        public double LatestVoltageRead { get; set; }
        public double LatestRange { get; set; }
        public TripListDB LastTripListAdded { get; set; }
        public Dictionary<string, DeviceAuthenticatedDB> DevicesName { get; set; } = new Dictionary<string, DeviceAuthenticatedDB>();

        /// <summary>
        /// Profile frames of each mode (Text.ROAD, Text.OFFROAD, Text.EPAC) by profile name; null
        /// until read from the display or loaded from the database.
        /// </summary>
        public Dictionary<string, Dictionary<string, byte[]>> BafangSettings { get; } = new Dictionary<string, Dictionary<string, byte[]>>
        {
            { Text.ROAD, NewBafangProfiles() },
            { Text.OFFROAD, NewBafangProfiles() },
            { Text.EPAC, NewBafangProfiles() },
        };

        /// <summary>
        /// Mode + profile names missing at the last Util.LoadBafangSettingsModes.
        /// </summary>
        public List<string> BafangSettingsNotAvailable { get; } = new List<string>();

        private static Dictionary<string, byte[]> NewBafangProfiles()
        {
            var profiles = new Dictionary<string, byte[]>();
            foreach (var profile in BafangProfilesTexts)
            {
                profiles[profile] = null;
            }
            return profiles;
        }
    }
}
