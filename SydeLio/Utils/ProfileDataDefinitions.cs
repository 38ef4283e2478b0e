using System;
using System.Collections.Generic;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.ViewModels;
using Xamarin.Forms;

namespace SydeLio.Utils
{
    /// <summary>
    /// The settings a profile or a support request carries, taken from the app's caches under the
    /// names in SettingBytesName.
    /// </summary>
    public static class ProfileDataDefinitions
    {
        private const string TAG = nameof(ProfileDataDefinitions);

        private static readonly Dictionary<string, string> CachedSettings = new Dictionary<string, string>
        {
            { SettingBytesName.NewDisplaySettings, DBKey.DISPLAY_SETTINGS },
            { SettingBytesName.AsssitLevelsMapRoad, DBKey.ASSIST_LEVELS_MAP_ROAD },
            { SettingBytesName.AsssitLevelsMapOffRoad, DBKey.ASSIST_LEVELS_MAP_OFFROAD },
            { SettingBytesName.AsiSettingsRoad, DBKey.ASI_SETTINGS_ROAD },
            { SettingBytesName.AsiSettingsOffRoad, DBKey.ASI_SETTINGS_OFFROAD },
            { SettingBytesName.AsiLunaSettingsRoad, DBKey.ASI_LUNA_SETTINGS_ROAD },
            { SettingBytesName.AsiLunaSettingsOffRoad, DBKey.ASI_LUNA_SETTINGS_OFFROAD },
            { SettingBytesName.LishuiSettingsRoad, DBKey.LISHUI_SETTINGS_ROAD },
            { SettingBytesName.LishuiSettingsOffRoad, DBKey.LISHUI_SETTINGS_OFFROAD },
            { SettingBytesName.KuntengRoad, DBKey.KUNTENG_ROAD },
            { SettingBytesName.KuntengOffRoad, DBKey.KUNTENG_OFFROAD },
        };

        /// <summary>
        /// Every cached setting that has a value, as hex text; Bafang profiles are named
        /// "Bafang" + mode + profile.
        /// </summary>
        public static List<SettingBytes> GetSettingsBytesData()
        {
            var settingsBytes = new List<SettingBytes>();
            foreach (var setting in CachedSettings)
            {
                var value = DBCache.Get(setting.Value);
                if (value != null)
                {
                    settingsBytes.Add(new SettingBytes(0, setting.Key, value.HexStr()));
                }
            }
            foreach (var mode in new[] { Text.ROAD, Text.OFFROAD })
            {
                foreach (var profile in MySettings.BafangProfilesTexts)
                {
                    var value = MySettings.Default.BafangSettings[mode][profile];
                    if (value != null)
                    {
                        settingsBytes.Add(new SettingBytes(0, "Bafang" + mode + profile, value.HexStr()));
                    }
                }
            }
            Log.Debug($"{TAG} GetSettingsBytesData count={settingsBytes.Count}");
            return settingsBytes;
        }

        /// <summary>
        /// Reads the display settings and both assist level maps from the display into the cache,
        /// then runs onCollected on the main thread, also when a read failed.
        /// </summary>
        public static void CollectDisplayData(Action onCollected)
        {
            var displaySettingsRead = RequestHelper.DisplaySettingsRead;
            var roadRead = Request.AssistLevelsMapRoadRead.Clone();
            var offRoadRead = Request.AssistLevelsMapOffRoadRead.Clone();
            MessageService.SendBulkOnce(new RequestsBuffer
            {
                MessageType = "CollectDisplayData",
                Models = new List<RequestModel> { displaySettingsRead, roadRead, offRoadRead },
                LoadingMessage = "Reading display settings...",
                StopAfterFirstError = false,
                PostAction = (task, buffer) =>
                {
                    Util.sendInfoLogMessage($"{TAG} collected {buffer.HowManyCompleted}");
                    if (IsReceived(displaySettingsRead))
                    {
                        DBCache.SaveSettings(DBKey.DISPLAY_SETTINGS, displaySettingsRead.Result.ReceiveBytes);
                    }
                    if (IsReceived(roadRead) && IsReceived(offRoadRead))
                    {
                        new AssistLevelsMapViewModel(roadRead.Result.ReceiveBytes, offRoadRead.Result.ReceiveBytes).StoreSettings();
                    }
                    Device.BeginInvokeOnMainThread(onCollected);
                }
            });
        }

        private static bool IsReceived(RequestModel request)
        {
            return request.Result?.ReceiveBytes != null && request.Result.ReceiveBytes.Length == request.ReceiveLength;
        }
    }
}
