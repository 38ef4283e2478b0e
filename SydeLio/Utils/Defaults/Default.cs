/*
 * Supplies fixed UI content: instruction entries for the search view (scanning, missing
 * permissions, and Bluetooth or GPS switched off) and the table of menu entries keyed by
 * MenuItemType. Each search property builds a fresh SerchInstructionModel on every read.
 * HomeMenuItems, by contrast, is one dictionary built when the class is first used and shared by
 * all readers. Menu titles are stored as delegates that read AppResources only when invoked, so a
 * title reflects the language current at that moment, not the one active when the dictionary was
 * built.
 */
using System.Collections.Generic;

namespace SydeLio.Utils.Defaults
{
    using SydeLio.Languages;
    using SydeLio.Models;
    using SydeLio.Utils.Definitions;
    using System.Drawing;
    using static SydeLio.Models.DisplaySettingsModel;

    /// <summary>
    /// Holds no state apart from HomeMenuItems; all other members are get-only properties.
    /// </summary>
    public static class Default
    {
        /// <summary>
        /// Expression-bodied, so each access returns a new object, and a caller that changes it
        /// does not affect later reads. Text and Description hold identifier strings, not
        /// AppResources values. No Color is set, so the model's own default applies.
        /// </summary>
        public static SerchInstructionModel SearchRefreshInstruction => new SerchInstructionModel() { Text = "SearchScanText", Description = "SearchScanDescription" };
        /// <summary>
        /// Permission problems use Defs.RedPermisionsColor, as do the location, Bluetooth, storage,
        /// Bluetooth-off and GPS-off entries below.
        /// </summary>
        public static SerchInstructionModel SearchPermissionsInstruction => new SerchInstructionModel() { Text = "SearchPermissionsText", Description = "SearchPermissionsDescription", Color = Defs.RedPermisionsColor };
        /// <summary>
        /// This is the one search entry that uses Defs.OrangePermisionsColor.
        /// </summary>
        public static SerchInstructionModel SearchNotificationsPermissionsInstruction => new SerchInstructionModel() { Text = "SearchNotificationsPermissionDeniedText", Description = "SearchNotificationsPermissionDeniedDescription", Color = Defs.OrangePermisionsColor };
        public static SerchInstructionModel SearchLocationPermissionDeniedInstruction => new SerchInstructionModel() { Text = "SearchLocationPermissionDeniedText", Description = "SearchLocationPermissionDeniedDescription", Color = Defs.RedPermisionsColor };
        public static SerchInstructionModel SearchBluetoothPermissionDeniedInstruction => new SerchInstructionModel() { Text = "SearchBluetoothPermissionDeniedText", Description = "SearchBluetoothPermissionDeniedDescription", Color = Defs.RedPermisionsColor };
        public static SerchInstructionModel SearchStoragePermissionDeniedInstruction => new SerchInstructionModel() { Text = "SearchStoragePermissionDeniedText", Description = "SearchStoragePermissionDeniedDescription", Color = Defs.RedPermisionsColor };
        public static SerchInstructionModel SearchBluetoothOffInstruction => new SerchInstructionModel() { Text = "SearchBluetoothOffText", Description = "SearchBluetoothOffDescription", Color = Defs.RedPermisionsColor };
        public static SerchInstructionModel SearchGpsOffInstruction => new SerchInstructionModel() { Text = "SearchGpsOffText", Description = "SearchGpsOffDescription", Color = Defs.RedPermisionsColor };

        /// <summary>
        /// Built with a collection initializer, so a repeated MenuItemType key throws
        /// ArgumentException when the class is initialised. Each key matches the MenuItemType
        /// passed to its HomeMenuItem. Only the first six entries pass an image file name. Entries
        /// such as Contact, Documentation and UserProfile pass null as the third argument together
        /// with a glyph string, and the rest give only a title. The Bafang entries insert the
        /// literal "Bafang" into a resource format string, and the dealer variants use their own
        /// resource strings. The field is not readonly and the dictionary is mutable, so any change
        /// is seen by every reader.
        /// </summary>
        public static Dictionary<MenuItemType, HomeMenuItem> HomeMenuItems = new Dictionary<MenuItemType, HomeMenuItem>
        {
            { MenuItemType.Search, new HomeMenuItem(MenuItemType.Search, () => AppResources.Search, "menu_scan_icon.png", "\uf002") },
            { MenuItemType.Rides, new HomeMenuItem(MenuItemType.Rides, () => AppResources.Rides, "menu_stats_icon.png", "\uf1fe") },
            { MenuItemType.SettingsDisplay, new HomeMenuItem(MenuItemType.SettingsDisplay, () => AppResources.DisplaySettings, "menu_settings_icon.png", "\uf085") },
            { MenuItemType.SettingsDisplayMW, new HomeMenuItem(MenuItemType.SettingsDisplayMW, () => AppResources.DisplaySettings, "menu_settings_icon.png", "\uf085") },
            { MenuItemType.SettingsApp, new HomeMenuItem(MenuItemType.SettingsApp, () => AppResources.AppSettings, "menu_settings_icon.png", "\uf1de") },
            { MenuItemType.About, new HomeMenuItem(MenuItemType.About, () => AppResources.About, "menu_about_icon.png", "\uf05a") },
            { MenuItemType.Log, new HomeMenuItem(MenuItemType.Log, () => AppResources.Log) },
            { MenuItemType.Lishui, new HomeMenuItem(MenuItemType.Lishui, () => AppResources.Lishui) },
            { MenuItemType.LishuiAdvanced, new HomeMenuItem(MenuItemType.LishuiAdvanced, () => AppResources.LishuiAdvanced) },
            { MenuItemType.Basic, new HomeMenuItem(MenuItemType.Basic, () => string.Format(AppResources.BafangBasic, "Bafang")) },
            { MenuItemType.Pedal, new HomeMenuItem(MenuItemType.Pedal, () => string.Format(AppResources.BafangPedal, "Bafang")) },
            { MenuItemType.Throttle, new HomeMenuItem(MenuItemType.Throttle, () => string.Format(AppResources.BafangThrottle, "Bafang")) },
            { MenuItemType.Torque, new HomeMenuItem(MenuItemType.Torque, () => string.Format(AppResources.BafangTorque, "Bafang")) },
            { MenuItemType.Kunteng, new HomeMenuItem(MenuItemType.Kunteng, () => AppResources.Kunteng) },
            { MenuItemType.SydeLioAdvanced, new HomeMenuItem(MenuItemType.SydeLioAdvanced, () => AppResources.SydelioAdvanced) },
            { MenuItemType.AsiSettings, new HomeMenuItem(MenuItemType.AsiSettings, () => AppResources.AsiSettings) },
            { MenuItemType.Contact, new HomeMenuItem(MenuItemType.Contact, () => AppResources.Contact, null, "\uf0e0") },
            { MenuItemType.CustomerSupport, new HomeMenuItem(MenuItemType.CustomerSupport, () => AppResources.CustomerSupport, null, "\uf0e0") },
            { MenuItemType.Documentation, new HomeMenuItem(MenuItemType.Documentation, () => AppResources.Manuals, null, "\uf518") },
            { MenuItemType.DealerBasic, new HomeMenuItem(MenuItemType.DealerBasic, () => string.Format(AppResources.BafangBasicDealer, "Bafang")) },
            { MenuItemType.DealerPedal, new HomeMenuItem(MenuItemType.DealerPedal, () => string.Format(AppResources.BafangPedalDealer, "Bafang")) },
            { MenuItemType.DealerThrottle, new HomeMenuItem(MenuItemType.DealerThrottle, () => string.Format(AppResources.BafangThrottleDealer, "Bafang")) },
            { MenuItemType.SettingsProfilesList, new HomeMenuItem(MenuItemType.SettingsProfilesList, () => AppResources.SettingsProfilesList, null, "\uf509") },
            { MenuItemType.SettingProfileDetail, new HomeMenuItem(MenuItemType.SettingProfileDetail, () => AppResources.SettingProfileDetail) },
            { MenuItemType.AsiParametersList, new HomeMenuItem(MenuItemType.AsiParametersList, () => AppResources.ASIParameters) },
            { MenuItemType.AsiParameterDetail, new HomeMenuItem(MenuItemType.AsiParameterDetail, () => AppResources.ASIParameterDetail ) },
            { MenuItemType.AsiLunaSettings, new HomeMenuItem(MenuItemType.AsiLunaSettings, () => AppResources.ASILunaSettings ) },
            { MenuItemType.AssistLevelsMap, new HomeMenuItem(MenuItemType.AssistLevelsMap, () => AppResources.PowerLevels ) },
            { MenuItemType.FirmwareVersions, new HomeMenuItem(MenuItemType.FirmwareVersions, () => AppResources.FirmwareVersions ) },
            { MenuItemType.DisplayTesting, new HomeMenuItem(MenuItemType.DisplayTesting, () => AppResources.DisplayTesting, null, "\uf013" ) },
            { MenuItemType.EggProtocolSettings, new HomeMenuItem(MenuItemType.EggProtocolSettings, () => AppResources.EggProtocolSettings ) },
            { MenuItemType.CANBafangSettings, new HomeMenuItem(MenuItemType.CANBafangSettings, () => AppResources.CANBafangSettings ) },
            { MenuItemType.UserProfile, new HomeMenuItem(MenuItemType.UserProfile, () => AppResources.UserProfile, null, "\uF4FB" )},
            { MenuItemType.Directions, new HomeMenuItem(MenuItemType.Directions, () => AppResources.Directions, null, "\uf279" ) },
            { MenuItemType.Li2Settings, new HomeMenuItem(MenuItemType.Li2Settings, () => AppResources.Li2Settings)},
            { MenuItemType.LevcanSettings, new HomeMenuItem(MenuItemType.LevcanSettings, () => AppResources.LevcanSettings)}

        };
    }
}
