/*
 * Holds the app's permission logic: two properties that gate features by Android major version,
 * and async helpers that check a permission and, when asked, request it. Generic
 * Xamarin.Essentials permissions go through CheckAndRequestPermissionAsync. Bluetooth,
 * notifications and app tracking use platform implementations from DependencyService, and on
 * platforms where those don't apply the helpers report Granted without prompting.
 * TryEnableLocationPermission chains the steps: explanatory popup, when-in-use request, always
 * request, then a tracking start message.
 */
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Extensions;
using SydeLio.Languages;
using SydeLio.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.IPermissions
{
    public static class Permission
    {
        /// <summary>
        /// True only when the ExtenrnalDb flag or debug mode is on and the device runs Android
        /// major version 5 through 10 inclusive; Android 11 gives false even with the flag set.
        /// </summary>
        public static bool CanWriteExternalDB
        {
            get
            {
                // Android 5 - 10
                return (BuildConfig.Flags.ExtenrnalDb || App.isDebugMode)
                    && (Device.RuntimePlatform == Device.Android)
                    && (DeviceInfo.Version.Major >= 5)
                    && (DeviceInfo.Version.Major <= 10);
            }
        }
        /// <summary>
        /// The negated greater-than check is an upper bound of 11, so only Android 6 through 11
        /// give true; Android 12 and other platforms give false.
        /// </summary>
        public static bool RequiresLocationForBle
        {
            get
            {
                // Android 6 - 11
                return (Device.RuntimePlatform == Device.Android)
                    && (DeviceInfo.Version.Major >= 6)
                    && !(DeviceInfo.Version.Major > 11);
            }
        }
        /// <summary>
        /// The status is always checked first. The user is only prompted when request is true and
        /// the status isn't already Granted, so with request false no dialog appears.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission, bool request = false)
           where T : Xamarin.Essentials.Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();

            Log.Debug($"Check permission status {permission}={status}");
            if (request && (status != PermissionStatus.Granted))
            {
                status = await permission.RequestAsync();

                Log.Debug($"Request permission {permission}={status}");
            }

            return status;
        }

        /// <summary>
        /// The result goes to executeAction, not the return value. Only iOS 14.5 or later consults
        /// the platform implementation; elsewhere Granted is passed at once. When a request is
        /// made, executeAction runs from the platform callback, which can be after this task
        /// completes.
        /// </summary>
        public static async Task RequestAppTrackingTransparency(Action<PermissionStatus> executeAction)
        {
            Log.Debug($"RequestAppTrackingTransparency {DeviceInfo.Platform} {DeviceInfo.VersionString}");
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version >= new Version(14, 5))
            {
                var permission = DependencyService.Get<IAppTrackingTransparencyPermission>();
                var status = await permission.CheckStatusAsync();

                Log.Debug($"AppTrackingTransparency permission status {status}");
                if (status != PermissionStatus.Granted)
                {
                    // Note async callback for IOS
                    permission.RequestAsync((s) => executeAction(s));
                }
                else
                {
                    // Simulate callback
                    executeAction(status);
                }

            }
            else
            {
                // Simulate callback
                executeAction(PermissionStatus.Granted);
            }
        }

        /// <summary>
        /// On Android the IPermissionBluetooth implementation is checked, and requested only if
        /// request is true and the check wasn't Granted. Other platforms return Granted.
        /// </summary>
        public static async Task<PermissionStatus> CheckOrRequestBluetooth(bool request = false)
        {
            Log.Debug($"RequestBluetooth {DeviceInfo.Platform} {DeviceInfo.VersionString}");
            var status = PermissionStatus.Granted;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var permission = DependencyService.Get<IPermissionBluetooth>();
                status = await permission.CheckStatusAsync();
                Log.Debug($"Bluetooth permission status {status}");

                if (request && (status != PermissionStatus.Granted))
                {
                    status = await permission.RequestAsync();
                }
            }
            return status;
        }

        /// <summary>
        /// Same pattern as CheckOrRequestBluetooth, using IPermissionNotifications.
        /// </summary>
        public static async Task<PermissionStatus> CheckOrRequestNotifications(bool request = false)
        {
            Log.Debug($"RequestNotification {DeviceInfo.Platform} {DeviceInfo.VersionString}");
            var status = PermissionStatus.Granted;
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var permission = DependencyService.Get<IPermissionNotifications>();
                status = await permission.CheckStatusAsync();

                Log.Debug($"Notification permission status {status}");
                if (request && (status != PermissionStatus.Granted))
                {
                    status = await permission.RequestAsync();
                }
            }
            return status;
        }

        /// <summary>
        /// A false result means the user chose Cancel, and callers then skip the system request.
        /// </summary>
        public static async Task<bool> DisplayProminentLocationPopup()
        {
            if (!await UserDialogs.Instance.ConfirmAsync(
                AppResources.ProminentLocationPopupText,
                AppResources.ProminentLocationPopupTitle,
                AppResources.PopupOkAction,
                AppResources.PopupCancelAction))
            {
                Log.Debug("User rejected the prominent popup for location");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Declining the popup returns false before any system prompt. Success depends only on the
        /// when-in-use result, and the later always request's outcome is ignored, so granting only
        /// when-in-use still returns true.
        /// </summary>
        public static async Task<bool> TryEnableLocationPermission()
        { 
            if (!await DisplayProminentLocationPopup())
            {
                return false;
            }


            var status = await CheckAndRequestPermissionAsync(new Xamarin.Essentials.Permissions.LocationWhenInUse(), request: true);
            if (status == PermissionStatus.Granted)
            {
                // https://github.com/xamarin/Xamarin.Forms/issues/13070
                await CheckAndRequestPermissionAsync(new Xamarin.Essentials.Permissions.LocationAlways(), request: true);

                // Broadcasts the StartLocationTracking string on the default messenger. It is sent
                // only when when-in-use was granted.
                WeakReferenceMessenger.Default.Send("StartLocationTracking");
            }
            return status == PermissionStatus.Granted;
        }
    }
}
