using System.Collections.Generic;

namespace SydeLio.Utils.Texts
{
    /// <summary>
    /// Mode names double as keys of MySettings.BafangSettings and equal the RalteVanModes names, so
    /// Mode + "" finds the same entry.
    /// </summary>
    public static class Text
    {
        public const string ROAD = "Road";
        public const string OFFROAD = "OffRoad";
        public const string EPAC = "EPAC";
        public const string OK = "OK";
        public const string ERROR = "ERROR";

        public const string POPUP_PASSWORD_TITLE = "Password";
        public const string POPUP_OK_ACTION = "OK";
        public const string POPUP_CANCEL_ACTION = "Cancel";
    }

    /// <summary>
    /// Ids of the rows in the settings-bytes table that DBCache keeps in memory.
    /// </summary>
    public static class DBKey
    {
        public const string DISPLAY_SETTINGS = "DisplaySettings";
        public const string DISPLAY_DATA_SOURCES = "DisplayDataSources";
        public const string DISPLAY_MODULE_FUNCTIONS = "DisplayModuleFunctions";
        public const string LAST_DISPLAY_IDENTITY = "LastDisplayIdentity";
        public const string ASSIST_LEVELS_MAP_ROAD = "AssistLevelsMapRoad";
        public const string ASSIST_LEVELS_MAP_OFFROAD = "AssistLevelsMapOffRoad";

        public const string ASI_FIRMWARE_VERSION = "AsiFirmwareVersion";
        public const string ASI_MAX_CURRENT = "AsiMaxCurrent";
        public const string ASI_MAX_VOLTAGE = "AsiMaxVoltage";
        public const string ASI_RATED_RPM = "AsiRatedRpm";
        public const string ASI_RATED_SYSTEM_VOLTAGE = "AsiRatedSystemVoltage";
        public const string ASI_SETTINGS_ROAD = "AsiSettingsRoad";
        public const string ASI_SETTINGS_OFFROAD = "AsiSettingsOffRoad";
        public const string ASI_LUNA_SETTINGS_ROAD = "AsiLunaSettingsRoad";
        public const string ASI_LUNA_SETTINGS_OFFROAD = "AsiLunaSettingsOffRoad";

        public const string BAFANG_VERSION = "BafangVersion";
        public const string BAFANG_TORQUE = "BafangTorque";

        public const string CAN_BAFANG_6011_ROAD = "CANBafang6011Road";
        public const string CAN_BAFANG_6011_OFFROAD = "CANBafang6011OffRoad";
        public const string CAN_BAFANG_6011_WRITE = "CANBafang6011Write";
        public const string CAN_BAFANG_BASIC_SETTINGS = "CANBafangBasicSettings";
        public const string CAN_BAFANG_MOTOR_VERSION = "CANBafangMotorVersion";
        public const string CAN_BAFANG_UNKNOWN_IDS = "CANBafangUnknownIds";

        public const string KUNTENG_ROAD = "KuntengRoad";
        public const string KUNTENG_OFFROAD = "KuntengOffRoad";
        public const string LISHUI_SETTINGS_ROAD = "LishuiSettingsRoad";
        public const string LISHUI_SETTINGS_OFFROAD = "LishuiSettingsOffRoad";
        public const string LISHUI_LIVE_ROAD = "LishuiLiveRoad";
        public const string LISHUI_LIVE_OFFROAD = "LishuiLiveOffRoad";
        public const string LI2_LIVE_READ = "Li2LiveRead";

        public const string SYDELIO_SETTINGS_ROAD = "SydeLioSettingsRoad";
        public const string SYDELIO_SETTINGS_OFFROAD = "SydeLioSettingsOffRoad";
    }

    /// <summary>
    /// Keys under which StoredSettings keeps its values in Application.Current.Properties.
    /// </summary>
    public static class KeyStore
    {
        public const string AppVersion = "AppVersion";
        public const string AppCode = "AppCode";
        public const string AppConnectionType = "AppConnectionType";
        public const string AreAvgEfficienciesMigrated = "AreAvgEfficienciesMigrated";
        public const string AssistLevels = "AssistLevels";
        public const string AutoConnectDevice = "AutoConnectDevice";
        public const string BackgroundConnection = "BackgroundConnection";
        public const string BafangSwitchMode = "BafangSwitchMode";
        public const string ChargingVoltageAlarm = "ChargingVoltageAlarm";
        public const string DarkMode = "DarkMode";
        public const string DashboardVersion = "DashboardVersion";
        public const string IsCypherMigrated = "IsCypherMigrated";
        public const string IsDarkGraph = "IsDarkGraph";
        public const string IsMwDealer = "IsMwDealer";
        public const string Language = "Language";
        public const string LastFwVersion = "LastFwVersion";
        public const string LastSentCustomerSupport = "LastSentCustomerSupport";
        public const string LocationTracking = "LocationTracking";
        public const string AltitudeAccuracyThreshold = "AltitudeAccuracyThreshold";
        public const string MonitorCharging = "MonitorCharging";
        public const string MotorProtocol = "MotorProtocol";
        public const string PreferredUnits = "PreferredUnits";
        public const string RalteVanUnlocked = "RalteVanUnlocked";
        public const string RangeAdaptibilityFactor = "RangeAdaptibilityFactor";
        public const string ShowLiveLog = "ShowLiveLog";
        public const string ShowSavedDevices = "ShowSavedDevices";
        public const string SpecificFirmwareId = "SpecificFirmwareId";
        public const string SpecificProfileId = "SpecificProfileId";
        public const string TripStartMovingThreshold = "TripStartMovingThreshold";
        public const string TutorialCompleted = "TutorialCompleted";

        /// <summary>
        /// Formatted with the GraphLine, one visibility key per graph line.
        /// </summary>
        public const string GraphLines = "GraphLine_{0}";

        /// <summary>
        /// The older per-device-type auto-connect keys, which RemoveAutoConnectOld drops in favour
        /// of AutoConnectDevice.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> AutoConnectDeviceMap = new Dictionary<string, string>
        {
            { "V2", "AutoConnectDeviceV2" },
            { "C1", "AutoConnectDeviceC1" },
            { "S1", "AutoConnectDeviceS1" },
        };
    }
}
