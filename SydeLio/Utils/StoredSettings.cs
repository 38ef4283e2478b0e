/*
 * Copies app settings between Application.Current.Properties and both MySettings.Default and the
 * static properties here. Load reads each key with a fallback by unboxing it to an exact type, so
 * every writer must store that same type. Save, SaveAutoConnect and RemoveAutoConnect write values
 * back and start SavePropertiesAsync without awaiting it. SaveDisplaySettings only changes the
 * in-memory dictionary. Until Load runs, the statics hold their initializers.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using static SydeLio.Utils.Enums;
using Xamarin.Forms;
using Xamarin.Essentials;
using SkiaSharp;

namespace SydeLio.Utils
{
    public static class StoredSettings
    {

        /// <summary>
        /// Load sets this only when its key exists, so without a stored value it stays false.
        /// </summary>
        public static bool IsCypherMigrated { get; set; } = false;
        public static bool AreAvgEfficienciesMigrated { get; set; }
        /// <summary>
        /// Holds the version last written by Save; it stays 0.0 when the key is missing or cannot
        /// be parsed.
        /// </summary>
        public static Version AppVersion { get; set; } = new Version();
        /// <summary>
        /// Load takes this from storage, or else from the selected device's FwVersion; it starts at
        /// version 0.
        /// </summary>
        public static VersionModel LastFwVersion { get; set; } = new VersionModel(0);
        public static bool ShowSavedDevices { get; set; }
        public static string SpecificFirmwareId { get; set; }
        public static string SpecificProfileId { get; set; }
        public static long LastSentCustomerSupport { get; set; }
        public static bool IsMwDealer { get; set; }
        /// <summary>
        /// Load restores this only when AlreadyLoaded is true. SaveAutoConnect marks a device for
        /// auto-connect only when this equals 1.
        /// </summary>
        public static byte StartupConnection { get; set; }
        public static double TripStartMovingThreshold { get; set; }

        /// <summary>
        /// Live platform dictionary; changes here reach storage when SavePropertiesAsync runs.
        /// </summary>
        public static IDictionary<String, Object> EggProperties => Application.Current.Properties;
        public static MySettings EggSettings => MySettings.Default;
        /// <summary>
        /// Compares the running version with the stored one. For example, after an upgrade from 1.2
        /// to 1.3 this is false, so Load uses BuildDef defaults for both connection settings.
        /// </summary>
        public static bool AlreadyLoaded => AppInfo.Version.CompareTo(AppVersion) == 0;


        public static bool TutorialCompleted { get; set; }
        public static bool GavePermissionToDashboardLock { get; set; }
        /// <summary>
        /// Resets most settings to defaults, then overwrites each one with its stored value when
        /// its key exists.
        /// </summary>
        public static void Load()
        {
            Util.sendInfoLogMessage("Loading stored settings");

            // This has to be read first, because the AlreadyLoaded checks below compare against
            // it.
            if (EggProperties.ContainsKey(Texts.KeyStore.AppVersion))
            {
                var storedVersionString = (String)EggProperties[Texts.KeyStore.AppVersion];

                // A malformed version string leaves AppVersion unchanged and is only logged.
                try
                {
                    AppVersion = new Version((string)storedVersionString);
                }
                catch (Exception ex) { Util.sendInfoLogMessage($"Appversion: {AppVersion} - {storedVersionString}\n{ex.Message}"); }
                Util.sendInfoLogMessage($"Appversion: {AppVersion} - {storedVersionString}");

            }


            EggSettings.PreferredUnits = (byte)0;
            if (EggProperties.ContainsKey(Texts.KeyStore.PreferredUnits))
            {
                EggSettings.PreferredUnits = (byte)EggProperties[Texts.KeyStore.PreferredUnits];
            }
            EggSettings.MotorProtocol = (byte)0;
            if (EggProperties.ContainsKey(Texts.KeyStore.MotorProtocol))
            {
                EggSettings.MotorProtocol = (byte)EggProperties[Texts.KeyStore.MotorProtocol];
            }
            EggSettings.BafangSwitchMode = (byte)0;
            if (EggProperties.ContainsKey(Texts.KeyStore.BafangSwitchMode))
            {
                EggSettings.BafangSwitchMode = (byte)EggProperties[Texts.KeyStore.BafangSwitchMode];
            }
            StartupConnection = BuildDef.StoredSettings_StartupConnection_Default;
            // Connection choice is kept only across launches of the same app version.
            if (EggProperties.ContainsKey(Texts.KeyStore.AppConnectionType)
                && AlreadyLoaded)
            {
                StartupConnection = (byte)EggProperties[Texts.KeyStore.AppConnectionType];
            }
            EggSettings.AssistLevels = (byte)0;
            if (EggProperties.ContainsKey(Texts.KeyStore.AssistLevels))
            {
                EggSettings.AssistLevels = (byte)EggProperties[Texts.KeyStore.AssistLevels];
            }
            EggSettings.DarkMode = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.DarkMode))
            {
                EggSettings.DarkMode = (Boolean)EggProperties[Texts.KeyStore.DarkMode];
            }
            Log.Debug("Getting AutoConnectDevice");
            // The stored text must be JSON readable as DeviceDB; a malformed value throws out of
            // Load, because nothing here catches it.
            if (EggProperties.ContainsKey(Texts.KeyStore.AutoConnectDevice))
            {
                string deviceString = (string)EggProperties[Texts.KeyStore.AutoConnectDevice];
                Log.Debug("AutoConnectDevice: " + deviceString);
                EggSettings.SelectedDevice = JsonSerializer.Deserialize<DeviceDB>(deviceString);
                Util.sendInfoLogMessage($"AutoConnect device found {EggSettings.SelectedDevice}");

            }

            // This default is overwritten by one of the two branches below.
            EggSettings.AppCode = (int)1234;
            if (EggProperties.ContainsKey(Texts.KeyStore.AppCode))
            {
                EggSettings.AppCode = (int)EggProperties[Texts.KeyStore.AppCode];
                Log.Debug($"StoredSettings: AppCode retrieved as {EggSettings.AppCode}");
            }
            else
            {
                // On the first launch a code in [-65536, 65535) is drawn (upper bound exclusive).
                // It is saved at once so later launches reuse the same code.
                Random src = new Random();
                EggSettings.AppCode = src.Next(-65536, 65535);
                Log.Debug($"StoredSettings: AppCode stored as {EggSettings.AppCode}");
                EggProperties[Texts.KeyStore.AppCode] = EggSettings.AppCode;
                Application.Current.SavePropertiesAsync();
            }
            Util.sendInfoLogMessage($"AppCode= {EggSettings.AppCode}");

            EggSettings.MonitorCharging = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.MonitorCharging))
            {
                EggSettings.MonitorCharging = (Boolean)EggProperties[Texts.KeyStore.MonitorCharging];
            }
            EggSettings.ChargingVoltageAlarm = 0d;
            if (EggProperties.ContainsKey(Texts.KeyStore.ChargingVoltageAlarm))
            {
                EggSettings.ChargingVoltageAlarm = (Double)EggProperties[Texts.KeyStore.ChargingVoltageAlarm];
            }
            EggSettings.BackgroundConnection = BuildDef.StoredSettings_BackgroundConnection_Default;
            // Uses the same version gate as StartupConnection.
            if (EggProperties.ContainsKey(Texts.KeyStore.BackgroundConnection) && AlreadyLoaded)
            {
                EggSettings.BackgroundConnection = (Int32)EggProperties[Texts.KeyStore.BackgroundConnection];
            }
            EggSettings.DashboardVersion = 1;
            if (EggProperties.ContainsKey(Texts.KeyStore.DashboardVersion))
            {
                EggSettings.DashboardVersion = (int)EggProperties[Texts.KeyStore.DashboardVersion];
            }

            EggSettings.Language = 0;
            if (EggProperties.ContainsKey(Texts.KeyStore.Language))
            {
                EggSettings.Language = (int)EggProperties[Texts.KeyStore.Language];
            }

            // AppMode is never restored, so each Load resets it to None; SaveAutoConnect refuses
            // to save until it becomes OK or Dealer.
            EggSettings.AppMode = Authentication.None;

            EggSettings.ShowLiveLog = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.ShowLiveLog))
            {
                EggSettings.ShowLiveLog = (Boolean)EggProperties[Texts.KeyStore.ShowLiveLog];
            }

            AreAvgEfficienciesMigrated = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.AreAvgEfficienciesMigrated))
            {
                AreAvgEfficienciesMigrated = (Boolean)EggProperties[Texts.KeyStore.AreAvgEfficienciesMigrated];
            }
            EggSettings.LocationTracking = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.LocationTracking))
            {
                EggSettings.LocationTracking = (Boolean)EggProperties[Texts.KeyStore.LocationTracking];
            }
            // EggSettings is MySettings.Default, so this keeps the current in-memory value as the
            // fallback rather than a fixed number; the same holds for RangeAdaptibilityFactor
            // below.
            EggSettings.AltitudeAccuracyThreshold = MySettings.Default.AltitudeAccuracyThreshold;
            if (EggProperties.ContainsKey(Texts.KeyStore.AltitudeAccuracyThreshold))
            {
                EggSettings.AltitudeAccuracyThreshold = (Int32)EggProperties[Texts.KeyStore.AltitudeAccuracyThreshold];
            }

            EggSettings.RangeAdaptibilityFactor = MySettings.Default.RangeAdaptibilityFactor;
            if (EggProperties.ContainsKey(Texts.KeyStore.RangeAdaptibilityFactor))
            {
                EggSettings.RangeAdaptibilityFactor = (Int32)EggProperties[Texts.KeyStore.RangeAdaptibilityFactor];
            }

            EggSettings.IsDarkGraph = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.IsDarkGraph))
            {
                EggSettings.IsDarkGraph = (Boolean)EggProperties[Texts.KeyStore.IsDarkGraph];
            }

            ShowSavedDevices = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.ShowSavedDevices))
            {
                ShowSavedDevices = (Boolean)EggProperties[Texts.KeyStore.ShowSavedDevices];
            }
            LastSentCustomerSupport = 0;
            if (EggProperties.ContainsKey(Texts.KeyStore.LastSentCustomerSupport))
            {
                LastSentCustomerSupport = (long)EggProperties[Texts.KeyStore.LastSentCustomerSupport];
            }
            IsMwDealer = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.IsMwDealer))
            {
                IsMwDealer = (Boolean)EggProperties[Texts.KeyStore.IsMwDealer];
            }

            // Visibility is written straight into the shared GraphLineInfo objects, using one key
            // per GraphLine built from the GraphLines format. A line with no stored key keeps its
            // current visibility.
            foreach (KeyValuePair<GraphLine, GraphLineInfo> entry in MySettings.GraphLinesMap)
            {
                var key = Texts.KeyStore.GraphLines.Format(entry.Key);
                if (EggProperties.ContainsKey(key))
                {
                    entry.Value.IsVisible = (Boolean)EggProperties[key];
                }
            }
            EggSettings.RalteVanUnlocked = false;
            if (EggProperties.ContainsKey(Texts.KeyStore.RalteVanUnlocked))
            {
                EggSettings.RalteVanUnlocked = (Boolean)EggProperties[Texts.KeyStore.RalteVanUnlocked];
            }
            // This must come after the AutoConnectDevice block, because the fallback reads
            // SelectedDevice; with neither source available, LastFwVersion keeps its current
            // value.
            if (EggProperties.ContainsKey(Texts.KeyStore.LastFwVersion))
            {
                LastFwVersion = new VersionModel((UInt16)EggProperties[Texts.KeyStore.LastFwVersion]);
                Util.sendInfoLogMessage($"Appversion: {AppVersion}");

            }
            else if (EggSettings.SelectedDevice != null)
            {
                LastFwVersion = new VersionModel(EggSettings.SelectedDevice.FwVersion);
            }

            // The keys from here down to TutorialCompleted have no reset first, so a missing key
            // leaves the current static value in place.
            if (EggProperties.ContainsKey(Texts.KeyStore.IsCypherMigrated))
            {
                IsCypherMigrated = (Boolean)EggProperties[Texts.KeyStore.IsCypherMigrated];
            }

            if (EggProperties.ContainsKey(Texts.KeyStore.SpecificFirmwareId))
            {
                SpecificFirmwareId = (String)EggProperties[Texts.KeyStore.SpecificFirmwareId];
            }
            if (EggProperties.ContainsKey(Texts.KeyStore.SpecificProfileId))
            {
                SpecificProfileId = (String)EggProperties[Texts.KeyStore.SpecificProfileId];
            }

            if (EggProperties.ContainsKey(Texts.KeyStore.TutorialCompleted))
            {
                TutorialCompleted = (bool)EggProperties[Texts.KeyStore.TutorialCompleted];
            }
            // 5 is used when no threshold is stored, and a stored value must be a boxed double.
            TripStartMovingThreshold = 5;
            if (EggProperties.ContainsKey(Texts.KeyStore.TripStartMovingThreshold))
            {
                TripStartMovingThreshold = (double)EggProperties[Texts.KeyStore.TripStartMovingThreshold];
            }
        }
        /// <summary>
        /// Writes the four display keys into the dictionary only; they reach storage with the next
        /// SavePropertiesAsync call.
        /// </summary>
        public static void SaveDisplaySettings()
        {
            EggProperties[Texts.KeyStore.PreferredUnits] = EggSettings.PreferredUnits;
            EggProperties[Texts.KeyStore.MotorProtocol] = EggSettings.MotorProtocol;
            EggProperties[Texts.KeyStore.BafangSwitchMode] = EggSettings.BafangSwitchMode;
            EggProperties[Texts.KeyStore.AssistLevels] = EggSettings.AssistLevels;

            Util.sendInfoLogMessage("StoredSettings saved display settings");
        }
        /// <summary>
        /// Copies settings back into the dictionary and persists it. AssistLevels, MotorProtocol,
        /// BafangSwitchMode, DarkMode, AppCode and the auto-connect device are not written here,
        /// and logString only ends up in the log.
        /// </summary>
        public static void Save(string logString = null)
        {
            EggProperties[Texts.KeyStore.MonitorCharging] = EggSettings.MonitorCharging;
            EggProperties[Texts.KeyStore.ChargingVoltageAlarm] = EggSettings.ChargingVoltageAlarm;
            // Stored as a byte to match the (byte) unboxing in Load.
            EggProperties[Texts.KeyStore.AppConnectionType] = StartupConnection;

            EggProperties[Texts.KeyStore.BackgroundConnection] = EggSettings.BackgroundConnection;
            EggProperties[Texts.KeyStore.DashboardVersion] = EggSettings.DashboardVersion;

            EggProperties[Texts.KeyStore.Language] = EggSettings.Language;

            EggProperties[Texts.KeyStore.ShowLiveLog] = EggSettings.ShowLiveLog;

            EggProperties[Texts.KeyStore.LocationTracking] = EggSettings.LocationTracking;
            EggProperties[Texts.KeyStore.AltitudeAccuracyThreshold] = EggSettings.AltitudeAccuracyThreshold;
            EggProperties[Texts.KeyStore.PreferredUnits] = EggSettings.PreferredUnits;
            EggProperties[Texts.KeyStore.RalteVanUnlocked] = EggSettings.RalteVanUnlocked;
            EggProperties[Texts.KeyStore.IsDarkGraph] = EggSettings.IsDarkGraph;
            EggProperties[Texts.KeyStore.RangeAdaptibilityFactor] = EggSettings.RangeAdaptibilityFactor;
            EggProperties[Texts.KeyStore.AreAvgEfficienciesMigrated] = AreAvgEfficienciesMigrated;
            EggProperties[Texts.KeyStore.ShowSavedDevices] = ShowSavedDevices;
            // Recording the running version makes AlreadyLoaded true on the next Load of this same
            // version.
            EggProperties[Texts.KeyStore.AppVersion] = AppInfo.VersionString;
            // Load unboxes this as UInt16, so Version must be stored as that type.
            EggProperties[Texts.KeyStore.LastFwVersion] = LastFwVersion.Version;
            EggProperties[Texts.KeyStore.IsCypherMigrated] = IsCypherMigrated;
            EggProperties[Texts.KeyStore.SpecificFirmwareId] = SpecificFirmwareId;
            EggProperties[Texts.KeyStore.SpecificProfileId] = SpecificProfileId;
            EggProperties[Texts.KeyStore.LastSentCustomerSupport] = LastSentCustomerSupport;
            EggProperties[Texts.KeyStore.IsMwDealer] = IsMwDealer;
            EggProperties[Texts.KeyStore.TutorialCompleted] = TutorialCompleted;
            EggProperties[Texts.KeyStore.TripStartMovingThreshold] = TripStartMovingThreshold;

            foreach (KeyValuePair<GraphLine, GraphLineInfo> entry in MySettings.GraphLinesMap)
            {
                var key = Texts.KeyStore.GraphLines.Format(entry.Key);
                EggProperties[key] = entry.Value.IsVisible;
            }
            // Keys listed in AutoConnectDeviceMap are cleared before the dictionary is persisted.
            RemoveAutoConnectOld();
            Application.Current.SavePropertiesAsync();
            Util.sendInfoLogMessage("StoredSettings saved " + logString);
        }
        /// <summary>
        /// Stores device as the auto-connect target only when AppMode is OK or Dealer and its name
        /// is not an updater name; device must not be null, because DeviceName is read.
        /// </summary>
        public static void SaveAutoConnect(DeviceDB device)
        {
            if (EggSettings.AppMode != Authentication.OK && EggSettings.AppMode != Authentication.Dealer)
            {

                Util.sendInfoLogMessage($"Not saving autoconnect because {MySettings.Default.AppMode}");
                return;
            }

            if (BtDeviceNames.IsUpdater(device.DeviceName))
            {

                Util.sendInfoLogMessage("Not saving autoconnect because " + device.DeviceName);
                return;
            }

            Util.sendInfoLogMessage($"Saving device for autoconnect: {device}");

            // Rssi is zeroed before serializing. AutoConnect follows StartupConnection == 1, so
            // StartupConnection 0 stores the device with AutoConnect false.
            device.Rssi = 0;
            device.AutoConnect = StartupConnection == 1;
            EggSettings.SelectedDevice = device;
            // Load reads this text back with JsonSerializer.Deserialize<DeviceDB>, so ToString
            // must produce matching JSON.
            EggProperties[Texts.KeyStore.AutoConnectDevice] = device.ToString();
            Application.Current.SavePropertiesAsync();

        }

        /// <summary>
        /// Removes each key listed as a value of AutoConnectDeviceMap and skips keys that are
        /// absent. It does not persist by itself; Save calls it just before SavePropertiesAsync.
        /// </summary>
        public static void RemoveAutoConnectOld()
        {
            foreach (var value in Texts.KeyStore.AutoConnectDeviceMap.Values)
            {
                if (EggProperties.ContainsKey(value))
                {
                    EggProperties.Remove(value);
                }
            }
        }
        /// <summary>
        /// Keeps the selected device stored but with AutoConnect false. It does nothing when
        /// MySettings.Default or SelectedDevice is null.
        /// </summary>
        public static void RemoveAutoConnect()
        {
            Log.Debug($"RemoveAutoConnect {EggSettings?.SelectedDevice}");
            if (EggSettings?.SelectedDevice != null)
            {
                EggSettings.SelectedDevice.AutoConnect = false;
                EggProperties[Texts.KeyStore.AutoConnectDevice] = EggSettings.SelectedDevice.ToString();
                Application.Current.SavePropertiesAsync();
            }

        }
    }
}
