namespace SydeLio.Utils
{
    /// <summary>
    /// Web pages the app opens in the browser (user manual chapters, community, product page).
    /// </summary>
    public static class Link
    {
        public const string SYDELIO_MAIN_WEBSITE = "https://sydelio.example";
        public const string PRODUCT = SYDELIO_MAIN_WEBSITE + "/product";
        public const string FACEBOOK_GROUP = SYDELIO_MAIN_WEBSITE + "/community";
        public const string BITBUCKET_ISSUES = SYDELIO_MAIN_WEBSITE + "/issues";

        public const string USER_MANUAL = SYDELIO_MAIN_WEBSITE + "/manual";
        public const string USER_MANUAL_GETTINGS_STARTED = USER_MANUAL + "/getting-started";
        public const string USER_MANUAL_ACTIVATION = USER_MANUAL + "/activation";
        public const string USER_MANUAL_DISPLAY_SCREENS = USER_MANUAL + "/display-screens";
        public const string USER_MANUAL_FIRMWARE_UPDATE = USER_MANUAL + "/firmware-update";
        public const string USER_MANUAL_SPECIFICATIONS_VOLTAGE = USER_MANUAL + "/specifications#voltage";
        public const string USER_MANUAL_TROUBLESHOOTING = USER_MANUAL + "/troubleshooting";
        public const string USER_MANUAL_TROUBLESHOOTING_SPEED_KMH = USER_MANUAL_TROUBLESHOOTING + "#speed-kmh";
    }

    /// <summary>
    /// Names of the setting bytes in a settings profile, as DisplayedSettingBytesList pairs them.
    /// </summary>
    public static class SettingBytesName
    {
        public const string NewDisplaySettings = "NewDisplaySettings";
        public const string AsssitLevelsMapRoad = "AsssitLevelsMapRoad";
        public const string AsssitLevelsMapOffRoad = "AsssitLevelsMapOffRoad";
        public const string AsiSettingsRoad = "AsiSettingsRoad";
        public const string AsiSettingsOffRoad = "AsiSettingsOffRoad";
        public const string AsiLunaSettingsRoad = "AsiLunaSettingsRoad";
        public const string AsiLunaSettingsOffRoad = "AsiLunaSettingsOffRoad";
        public const string LishuiSettingsRoad = "LishuiSettingsRoad";
        public const string LishuiSettingsOffRoad = "LishuiSettingsOffRoad";
        public const string KuntengRoad = "KuntengRoad";
        public const string KuntengOffRoad = "KuntengOffRoad";
        public const string BafangRoadBasic = "BafangRoadBasic";
        public const string BafangRoadPedal = "BafangRoadPedal";
        public const string BafangRoadThrottle = "BafangRoadThrottle";
        public const string BafangOffRoadBasic = "BafangOffRoadBasic";
        public const string BafangOffRoadPedal = "BafangOffRoadPedal";
        public const string BafangOffRoadThrottle = "BafangOffRoadThrottle";
    }

    /// <summary>
    /// Message names the motor pages switch on; the same values as in Events.
    /// </summary>
    public static class MessageEvents
    {
        public const string BleConnectionLost = Events.BleConnectionLost;
        public const string UnsubscribeInBackground = Events.UnsubscribeInBackground;
        public const string CANBafangBasicSettingsRead = Events.CANBafangBasicSettingsRead;
        public const string CANBafangBasicSettingsWrite = Events.CANBafangBasicSettingsWrite;
        public const string CANBafangMotorVersionRead = Events.CANBafangMotorVersionRead;
        public const string CANBafangUnknownFramesRead = Events.CANBafangUnknownFramesRead;
        public const string RawCANBafangRead = Events.RawCANBafangRead;
        public const string RawCANBafangWrite = Events.RawCANBafangWrite;
    }
}
