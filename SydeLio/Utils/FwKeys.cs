/*
 * Supplies firmware-related string keys for dictionary lookups, so every lookup uses one shared
 * spelling. The class only exposes constants.
 */
namespace SydeLio.Utils
{
    /// <summary>
    /// Centralized firmware-tag constants for dictionary lookups.
    /// </summary>
    public static class FwKeys
    {
        public const string Default = "Default";
        /// <summary>
        /// These values contain spaces and lower-case words, so they differ from their member names
        /// and a lookup needs the exact value.
        /// </summary>
        public const string XiaoxiangBms = "xiaoxiang BMS";
        public const string MWolfSkate = "MWolf Skate";
        public const string BewattSkate = "Bewatt Skate";

        /// <summary>
        /// From here on, each value equals its member name.
        /// </summary>
        public const string DisplaySettingsFirmware = "DisplaySettingsFirmware";
        public const string AppEventsFirmware = "AppEventsFirmware";
        public const string PowerLevelPage = "PowerLevelPage";
        public const string AppEventsLevelsChange = "AppEventsLevelsChange";
        public const string NewSettingsBattery = "NewSettingsBattery";
        public const string NewLishuiSettings = "NewLishuiSettings";
        public const string DisplaySettingsV5 = "DisplaySettingsV5";
        public const string VehStatusV4 = "VehStatusV4";
        public const string DataSources = "DataSources";
        public const string BuildTypeFrame = "BuildTypeFrame";
        public const string DecoupledHeadlamp = "DecoupledHeadlamp";
        public const string PasswordUnlock = "PasswordUnlock";
        public const string FactoryFlashCheck = "FactoryFlashCheck";
        public const string DisplayColors = "DisplayColors";
    }
}
