/*
 * Keeps an in-memory byte-array cache of settings keyed by DBKey strings, filled from
 * App.DB_Settings and read back through Get. Load methods copy stored values into the cache, Set
 * changes only the cache, and SaveSettings updates the cache and then writes the same record to
 * the database. Get never reads the database, so it returns a key's stored bytes only after that
 * key has been loaded, set or covered by LoadAllSettings; before that it yields null. The display
 * group ends by rebuilding MySettings.Default.DisplaySettings from the cached bytes.
 */
using System.Collections.Generic;

namespace SydeLio.Utils.DBCaches
{
    using SydeLio.ViewModels;
    using SydeLio.Models;
    using SydeLio.MessageExtractors;
    using SydeLio.Utils.Definitions;
    using SydeLio.Utils.Extensions;
    using SydeLio.Utils.Texts;
    using System.Collections;

    public static class DBCache
    {
        // Specification of stored settings
        // Specifies supported keys and initial settings in database
        private static Dictionary<string, byte[]> BytesSettings = new Dictionary<string, byte[]>
        {
            { DBKey.ASI_FIRMWARE_VERSION, null },
            { DBKey.ASI_MAX_CURRENT, null },
            { DBKey.ASI_MAX_VOLTAGE, null },
            { DBKey.ASI_RATED_RPM, null },
            { DBKey.ASI_SETTINGS_ROAD, null },
            { DBKey.ASI_SETTINGS_OFFROAD, null },
            { DBKey.BAFANG_VERSION, null },
            { DBKey.BAFANG_TORQUE, null },
            { DBKey.LAST_DISPLAY_IDENTITY, null },
            { DBKey.ASSIST_LEVELS_MAP_ROAD, null },
            { DBKey.ASSIST_LEVELS_MAP_OFFROAD, null }
        };

        /// <summary>
        /// GetValueOrDefault returns null for a key that was never loaded or set, the same as for a
        /// key whose stored value is null.
        /// </summary>
        public static byte[] Get(string dbKey)
        {
            // Retrieve saved setting
            byte[] value = BytesSettings.GetValueOrDefault(dbKey);
            Log.Debug("DBCache get " + dbKey + " - " + value.HexStr());
            return value;
        }

        public static void LoadSettings(params string[] keys)
        {
            if (keys is null)
                return;

            // Each key is overwritten even when nothing is found: if App.DB_Settings is null or
            // holds no record for the key, the cached value becomes null instead of keeping its
            // old value.
            foreach (var key in keys)
                BytesSettings[key] = App.DB_Settings?.GetSettingBytes(key)?.Value;
        }

        public static void SaveSettings( string dbKey, byte[] bytesValue )
        {
            // Save into app database
            SettingsBytesDB settings = Set( dbKey, bytesValue );
            // Set has already updated the cache, so if App.DB_Settings is null the new value is
            // kept in memory only.
            App.DB_Settings?.SaveSettingBytes( settings );
        }

        public static SettingsBytesDB Set( string dbKey, byte[] bytesValue )
        {
            SettingsBytesDB settings = new SettingsBytesDB();

            settings.Id = dbKey;
            settings.Value = bytesValue;
            BytesSettings[dbKey] = bytesValue;

            return settings;
        }

        public static void LoadAllSettings()
        {
            Log.Debug("DBCache Load all settings");
            // With no database an empty list is used and the cache is left unchanged. Keys absent
            // from the database also keep their cached values, unlike LoadSettings, which sets
            // them to null.
            IEnumerable<SettingsBytesDB> allSettings = App.DB_Settings?.GetAllSettingBytes() ?? new List<SettingsBytesDB>();
            foreach (var setting in allSettings)
            {
                BytesSettings[ setting.Id ] = setting.Value;
            }
        }

        public static void LoadBafangExtra()
        {
            LoadSettings(DBKey.BAFANG_VERSION);
            LoadSettings(DBKey.BAFANG_TORQUE);
        }

        public static void LoadKuntengSettings()
        {
            LoadSettings(DBKey.KUNTENG_ROAD);
            LoadSettings(DBKey.KUNTENG_OFFROAD);
        }

        public static void LoadAsiSettings()
        {
            LoadSettings(DBKey.ASI_FIRMWARE_VERSION);
            LoadSettings(DBKey.ASI_MAX_CURRENT);
            LoadSettings(DBKey.ASI_MAX_VOLTAGE);
            LoadSettings(DBKey.ASI_RATED_RPM);
            LoadSettings(DBKey.ASI_SETTINGS_ROAD);
            LoadSettings(DBKey.ASI_SETTINGS_OFFROAD);
        }

        public static void LoadLunaAsiSettings()
        {
            LoadSettings(DBKey.ASI_FIRMWARE_VERSION);
            LoadSettings(DBKey.ASI_LUNA_SETTINGS_ROAD);
            LoadSettings(DBKey.ASI_LUNA_SETTINGS_OFFROAD);
        }

        public static void LoadCANBafangSettings()
        {
            LoadSettings(DBKey.CAN_BAFANG_6011_ROAD);
            LoadSettings(DBKey.CAN_BAFANG_6011_OFFROAD);
        }

        public static void LoadLi2Settings()
        {
        }

        public static void LoadLishuiSettings()
        {
            LoadSettings(DBKey.LISHUI_SETTINGS_ROAD);
            LoadSettings(DBKey.LISHUI_SETTINGS_OFFROAD);
            LoadSettings(DBKey.LISHUI_LIVE_ROAD);
            LoadSettings(DBKey.LISHUI_LIVE_OFFROAD);
        }

        public static void LoadDisplaySettings()
        {
            LoadSettings(DBKey.DISPLAY_SETTINGS);
            LoadSettings(DBKey.LAST_DISPLAY_IDENTITY);
            LoadSettings(DBKey.ASSIST_LEVELS_MAP_ROAD);
            LoadSettings(DBKey.ASSIST_LEVELS_MAP_OFFROAD);
            // Runs after the loads above because PostLoadDisplaySettings reads DISPLAY_SETTINGS
            // from the cache through Get, not from the database.
            PostLoadDisplaySettings();
        }

        public static void PostLoadDisplaySettings() // Must be called only after DBKey.ASSIST_LEVELS_MAP_ROAD / DBKey.ASSIST_LEVELS_MAP_OFFROAD are loaded
        {
            // The cached DISPLAY_SETTINGS bytes go to DisplaySettingsExtractor with the argument
            // 2. If the extractor yields no DisplaySettings, Defs.DisplaySettingsDefault is used,
            // and the result is wrapped in a new DisplaySettingsModel that replaces the shared
            // one.
            var DisplaySettings = new DisplaySettingsExtractor(Get(DBKey.DISPLAY_SETTINGS), 2).DisplaySettings ?? Defs.DisplaySettingsDefault;
            MySettings.Default.DisplaySettings = new DisplaySettingsModel(DisplaySettings);
        }
    }
}
