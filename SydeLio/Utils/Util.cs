using System;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using static SydeLio.Utils.Enums;
using Frame = SydeLio.Utils.Frames.Frame;

namespace SydeLio.Utils
{
    /// <summary>
    /// Helpers shared by pages, view models and tasks: the info log, toasts, connection state,
    /// sending requests to the display and the Bafang profile handling.
    /// </summary>
    public static class Util
    {
        private const string TAG = nameof(Util);
        private const double EARTH_RADIUS_M = 6371000;

        #region Log and toasts

        /// <summary>
        /// Writes a line to the log file and sends it to the log screen as an info entry.
        /// </summary>
        public static void sendInfoLogMessage(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            Log.Info(message, memberName, sourceFilePath, sourceLineNumber);
            LogFile.WriteLogToFile($"{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffzz} {message}");
            WeakReferenceMessenger.Default.Send(new LogMessage { Type = "InfoData", Info = message });
        }

        /// <summary>
        /// Shown on the main thread; a warning is marked as such.
        /// </summary>
        public static void Toast(string message, int duration = 2000, bool warning = false)
        {
            var text = warning ? "⚠ " + message : message;
            Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Toast(text, TimeSpan.FromMilliseconds(duration)));
        }

        public static void ToastAlert(string message)
        {
            Toast(message, 4000, true);
        }

        /// <summary>
        /// "operation successfully" or, as a warning, "operation failed".
        /// </summary>
        public static void ToastResult(string operation, bool success, int duration = 2500)
        {
            Toast($"{operation} {OperationString(success)}", duration, !success);
        }

        public static string OperationString(bool success = false)
        {
            return success ? "successfully" : "failed";
        }

        public static string BytesToHexString(this byte[] bytes)
        {
            return bytes.HexStr();
        }

        #endregion

        #region Connection state

        /// <summary>
        /// The connected device that is the selected one, or any connected device when none is
        /// selected; null when nothing is connected.
        /// </summary>
        public static IDevice ConnectedSydeLio
        {
            get
            {
                var selectedId = MySettings.Default.SelectedDevice?.DeviceId;
                return CrossBluetoothLE.Current.Adapter?.ConnectedDevices?
                    .FirstOrDefault(d => selectedId == null || d.Id.ToString() == selectedId);
            }
        }

        public static bool IsConnected => App.IsConnected && ConnectedSydeLio != null;

        public static bool IsBMS => BtDeviceNames.IsBms(MySettings.Default.SelectedDevice?.DeviceName);

        public static bool IsBafang =>
            MySettings.Default.MotorProtocol == (byte)BikeProtocol.Bafang
            || MySettings.Default.MotorProtocol == (byte)BikeProtocol.BafangSwap;

        #endregion

        #region Sending to the display

        public static void SendMessageOnce(params RequestModel[] requests)
        {
            MessageService.SendOnce(requests);
        }

        /// <summary>
        /// Sends a copy of the request with frameData after its command bytes.
        /// </summary>
        public static void SendRequestOnce(RequestModel request, byte[] frameData)
        {
            MessageService.SendOnce(request, frameData);
        }

        /// <summary>
        /// App commands carry one value byte after the command.
        /// </summary>
        public static void SendAppComandOnce(RequestModel request, byte value)
        {
            MessageService.SendOnce(request, new[] { value });
        }

        /// <summary>
        /// Tells the display the app version, the app code and the app mode. A mode that does not
        /// fit the 2-bit field (None, WrongCode, ...) is sent as 3, which is no authentication
        /// state.
        /// </summary>
        public static RequestModel GetAppIdentityWrite()
        {
            var frameData = new byte[9];
            var version = AppInfo.Version;
            frameData[Frame.AppIdentityId18V01.VersionMid.Offset] = (byte)version.Minor;
            frameData[Frame.AppIdentityId18V01.VersionMaj.Offset] = (byte)version.Major;

            var appCode = BitConverter.GetBytes(MySettings.Default.AppCode);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(appCode);
            frameData.PutBytes(appCode, Frame.AppIdentityId18V01.AppCode.Offset);

            var appModeItem = Frame.AppIdentityId18V01.AppMode;
            var appMode = Math.Min((byte)MySettings.Default.AppMode, appModeItem.MaskNew);
            frameData[appModeItem.Offset] |= (byte)((appMode & appModeItem.MaskNew) << appModeItem.Shift);

            return RequestHelper.CloneRequest(Request.AppIdentityId18Write, frameData);
        }

        /// <summary>
        /// The phone's local time as year - 2000, month, day, hour, minute, second.
        /// </summary>
        public static RequestModel GetDisplayTimeWrite()
        {
            var now = DateTime.Now;
            var frameData = new byte[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
            return RequestHelper.CloneRequest(Request.DisplayTimeId0AWrite, frameData);
        }

        /// <summary>
        /// Level shown on the display for a stored assist value, -1 when the value is not a level
        /// of the configured level type.
        /// </summary>
        public static int GetDisplayLevel(this int assistLevel)
        {
            return StaticUtils.GetDisplayedLevel(assistLevel);
        }

        #endregion

        #region Bafang and SydeLio protocol profiles

        /// <summary>
        /// Fills MySettings.Default.BafangSettings for the given modes from the settings database
        /// where the memory has no frame yet. Returns how many profiles are still missing; they
        /// are listed in BafangSettingsNotAvailable.
        /// </summary>
        public static int LoadBafangSettingsModes(params string[] modes)
        {
            MySettings.Default.BafangSettingsNotAvailable.Clear();
            foreach (var mode in modes)
            {
                foreach (var profile in MySettings.BafangProfilesTexts)
                {
                    if (MySettings.Default.BafangSettings[mode][profile] == null)
                    {
                        MySettings.Default.BafangSettings[mode][profile] = App.DB_Settings?.GetSettingBytes("Bafang" + mode + profile)?.Value;
                    }
                    if (MySettings.Default.BafangSettings[mode][profile] == null)
                    {
                        MySettings.Default.BafangSettingsNotAvailable.Add(mode + " " + profile);
                    }
                }
            }
            Log.Debug($"{TAG} LoadBafangSettingsModes {string.Join(",", modes)} missing={MySettings.Default.BafangSettingsNotAvailable.Count}");
            return MySettings.Default.BafangSettingsNotAvailable.Count;
        }

        /// <summary>
        /// Writes the stored profiles of the road or off-road mode to the motor; the switch is
        /// completed by BafangService once every profile is acknowledged.
        /// </summary>
        public static void BafangWriteModeSettings(bool isOffRoad)
        {
            var requestsBuffer = BafangService.GetBafangSwitch(isOffRoad);
            if (requestsBuffer != null)
            {
                MessageService.SendBulkOnce(requestsBuffer);
            }
        }

        /// <summary>
        /// Reads the motor settings into both modes when forced, or when a road or off-road
        /// profile is missing.
        /// </summary>
        public static void InitializeBafang(bool force)
        {
            if (force || LoadBafangSettingsModes(Text.ROAD, Text.OFFROAD) != 0)
            {
                sendInfoLogMessage($"Initializing Bafang profiles from motor, force={force}");
                BafangService.InitializeBafangFromMotor();
            }
        }

        /// <summary>
        /// Lists which Bafang profiles are stored for each mode. With onlyIfMissing it says
        /// nothing when all are there.
        /// </summary>
        public static void BafangStatusPopUp(bool onlyIfMissing)
        {
            var missing = LoadBafangSettingsModes(Text.ROAD, Text.OFFROAD);
            if (onlyIfMissing && missing == 0)
            {
                return;
            }
            var status = "";
            foreach (var mode in new[] { Text.ROAD, Text.OFFROAD })
            {
                foreach (var profile in MySettings.BafangProfilesTexts)
                {
                    var stored = MySettings.Default.BafangSettings[mode][profile] != null;
                    status += $"{mode} {profile}: {(stored ? Text.OK : Text.ERROR)}\n";
                }
            }
            Device.BeginInvokeOnMainThread(async () =>
                await UserDialogs.Instance.AlertAsync(status, missing == 0 ? "Bafang profiles" : "Missing bafang profiles", Text.OK));
        }

        /// <summary>
        /// Decodes a motor settings reply and tells whether it was valid. The caller checks IsValid
        /// before using the values.
        /// </summary>
        public static BafangMotorExtractor BafangMsgReceivedConfirmation(string tag, byte[] readBytes)
        {
            var extractor = new BafangMotorExtractor(readBytes);
            sendInfoLogMessage($"Bafang{tag} read {OperationString(extractor.IsValid)}: {BytesToHexString(readBytes)}");
            ToastResult($"Bafang {tag} read", extractor.IsValid);
            return extractor;
        }

        /// <summary>
        /// Asks the display for its default SydeLio protocol settings when forced, or when no
        /// settings are stored for a mode.
        /// </summary>
        public static void InitializeEggProtocol(bool force)
        {
            if (force || DBCache.Get(DBKey.SYDELIO_SETTINGS_ROAD) == null || DBCache.Get(DBKey.SYDELIO_SETTINGS_OFFROAD) == null)
            {
                sendInfoLogMessage($"Initializing SydeLio protocol settings, force={force}");
                SendMessageOnce(Request.EggProtocolSettingsInit);
            }
        }

        #endregion

        #region Pages, phone and misc

        /// <summary>
        /// The dashboard chosen in the app settings.
        /// </summary>
        public static Page GetDashboard()
        {
            switch ((DashboardVersions)MySettings.Default.DashboardVersion)
            {
                case DashboardVersions.V1:
                    return new DashboardPage();
                case DashboardVersions.V3:
                    return new DashboardGarvevoPage();
                default:
                    return new Dashboard2Page();
            }
        }

        public static async Task<string> GetPhoneInfoAsync()
        {
            var location = await new Permissions.LocationWhenInUse().CheckStatusAsync();
            return $"Phone: {DeviceInfo.Model}, {DeviceInfo.Platform} {DeviceInfo.VersionString}, Location permission: {location}";
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }
            try
            {
                var address = new System.Net.Mail.MailAddress(email.Trim());
                return address.Address == email.Trim() && address.Host.Contains(".");
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Great-circle distance in meters between two points given as (longitude, latitude) in
        /// degrees.
        /// </summary>
        public static double DistanceBetweenLonLatPoints(Vector2 from, Vector2 to)
        {
            double lat1 = from.Y * Math.PI / 180, lat2 = to.Y * Math.PI / 180;
            double dLat = lat2 - lat1;
            double dLon = (to.X - from.X) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EARTH_RADIUS_M * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// A color of the app's resources as #AARRGGBB; an unknown key gives the empty string.
        /// </summary>
        public static string GetResourceColor(string key)
        {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color)
            {
                return color.ToHex();
            }
            return "";
        }

        #endregion
    }
}
