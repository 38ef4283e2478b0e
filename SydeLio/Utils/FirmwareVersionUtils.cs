/*
 * Looks up the minimum firmware version for a feature or device key and compares it with the
 * selected device's firmware version. The two methods treat a missing key differently:
 * GetMinimumVersion falls back to the "Default" entry, while IsFeatureCompatible returns false.
 */
using System;
using System.Collections.Generic;
using SydeLio.Models;

namespace SydeLio.Utils
{
    public static class FirmwareVersionUtils
    {
        /// <summary>
        /// Keys mix feature names with three device names whose minimum is 0. Versions compare as
        /// plain integers: a device at 20700 passes VehStatusV4 (20700) but not BuildTypeFrame
        /// (20735).
        /// </summary>
        private static readonly Dictionary<string, VersionModel> MIN_COMPATIBLE_FIRMWARE = new Dictionary<string, VersionModel>()
        {
            { "Default", new VersionModel(version: 20517) },
            { "xiaoxiang BMS", new VersionModel(version: 0) },
            { "NorviMex Skate", new VersionModel(version: 0) },
            { "Quanovex Skate", new VersionModel(version: 0) },
            { "DisplaySettingsFirmware", new VersionModel(version: 20413) },
            { "AppEventsFirmware", new VersionModel(version: 20460) },
            { "PowerLevelPage", new VersionModel(version: 20483) },
            { "AppEventsLevelsChange", new VersionModel(version: 20510) },
            { "NewSettingsBattery", new VersionModel(version: 20500) },
            { "NewLishuiSettings", new VersionModel(version: 20516) },
            { "DisplaySettingsV5", new VersionModel(version: 20516) },
            { "VehStatusV4", new VersionModel(version: 20700) },
            { "DataSources", new VersionModel(version: 20700) },
            { "BuildTypeFrame", new VersionModel(version: 20735) },
            { "DecoupledHeadlamp", new VersionModel(version: 20741) },
            { "PasswordUnlock", new VersionModel(version: 20768) },
            { "FactoryFlashCheck", new VersionModel(version: 20777) },
            { "DisplayColors", new VersionModel(version: 20781) }
        };

        public static VersionModel GetMinimumVersion(string firmwareKey)
        {
            // An unknown key gets the Default minimum of 20517, and a null key makes the
            // dictionary lookup throw ArgumentNullException.
            return MIN_COMPATIBLE_FIRMWARE.GetValueOrDefault(firmwareKey, MIN_COMPATIBLE_FIRMWARE["Default"]);
        }

        /// <summary>
        /// if selected device version is >= the minimum compatible version for a given feature
        /// </summary>
        /// <param name="firmwareKey">key of the feature</param>
        /// <returns></returns>
        public static bool IsFeatureCompatible(string firmwareKey)
        {
            if (MIN_COMPATIBLE_FIRMWARE.TryGetValue(firmwareKey, out var featureModel))
            {
                // With no selected device the version counts as 0, so only keys whose minimum is 0
                // pass.
                return (MySettings.Default.SelectedDevice?.FwVersion ?? 0) >= featureModel.Version;
            }

            Log.Debug("Error getting the minimium firmware version for " + firmwareKey);
            return false;
        }
    }
}
