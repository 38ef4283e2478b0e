/*
 * Holds the signed-in user's name, email and permission names as bindable properties, starting as
 * a guest with no permissions. SetModel fills them from a UserData record, and Clear restores the
 * guest state. Both set the login flag and then notify AppState, so listeners see the finished
 * update. Each Can… flag is a computed lookup of a server permission name from AppUserPermissions
 * in the permission bag, and RawData exposes the stored record as JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.ModelsApi;
using SydeLio.Utils;
using SydeLio.ViewModels;
using Newtonsoft.Json;

namespace SydeLio.State
{
    public class AppUser : SimpleBaseViewModel
    {
        /// <summary>
        /// The last record passed to SetModel; null for a guest, and serialized by RawData.
        /// </summary>
        private UserData _model;

        private string username = "Guest";
        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        private string email = "";
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        /// <summary>
        /// Replaced as a whole by SetModel and Clear rather than edited in place, so the setter's
        /// change notifications fire.
        /// </summary>
        private ConcurrentBag<string> permissions = new ConcurrentBag<string>();
        public ConcurrentBag<string> Permissions
        {
            get => permissions;
            set
            {
                SetProperty(ref permissions, value);
                // PermissionsText is derived from Permissions and has no setter, so its change
                // must be raised here for bindings to refresh.
                OnPropertyChanged(nameof(PermissionsText));
            }
        }

        public string PermissionsText
        {
            get
            {
                // Copies the bag to a list and sorts it, since a ConcurrentBag has no fixed order.
                // For example, a bag holding b and a gives "a\nb". Duplicates are kept.
                var permissions = new List<string>(Permissions);
                permissions.Sort();
                return string.Join("\n", permissions);
            }
        }

        private bool isLoggedIn;
        public bool IsLoggedIn
        {
            get => isLoggedIn;
            set => SetProperty(ref isLoggedIn, value);
        }

        public string RawData
        {
            // This is decided by the user name, not by IsLoggedIn. Whenever Username is "Guest"
            // the result is empty; otherwise it is the stored record as JSON, or the text "null"
            // when no record is set.
            get => Username == "Guest" ? "" : JsonConvert.SerializeObject(_model);
        }

        /// <summary>
        /// Each flag is re-evaluated on every read through CheckPermission, so each read also
        /// writes a debug log line.
        /// </summary>
        public bool CanSeeDisplayTestingPage => CheckPermission(AppUserPermissions.CanSeeDisplayTestingPage);
        public bool CanSeeCustomerSupportPage => CheckPermission(AppUserPermissions.CanSeeCustomerSupportPage);
        public bool CanSeeLogPage => CheckPermission(AppUserPermissions.CanSeeLogPage);
        public bool CanSeeSydeLioProtocolSettingsPage => CheckPermission(AppUserPermissions.CanSeeSydeLioProtocolSettingsPage);
        public bool CanSeeFirmwareVersionsPage => CheckPermission(AppUserPermissions.CanSeeFirmwareVersionsPage);
        public bool CanSeeAllFirmwareReleases => CheckPermission(AppUserPermissions.CanSeeAllFirmwareReleases);
        public bool CanSeeProfilesDebugPages => CheckPermission(AppUserPermissions.CanSeeProfilesDebugPages);
        public bool CanSeeAsiParametersListPage => CheckPermission(AppUserPermissions.CanSeeAsiParametersListPage);
        public bool CanSeeAllProtocolPages => CheckPermission(AppUserPermissions.CanSeeSeeAllProtocolPages);
        public bool CanSeePermissionsList => CheckPermission(AppUserPermissions.CanSeePermissionsList);
        public bool CanSkipActivation => CheckPermission(AppUserPermissions.CanSkipActivation);
        public bool CanSeeBafangDealerPages => CheckPermission(AppUserPermissions.CanSeeBafangDealerPages);
        public bool CanDoUnlimitedSupportReports => CheckPermission(AppUserPermissions.CanDoUnlimitedSupportReports);
        public bool CanDoUnlimitedTestingBleStatsModels => CheckPermission(AppUserPermissions.CanDoUnlimitedTestingBleStatsModels);
        public bool CanSeeAllDevices => CheckPermission(AppUserPermissions.CanSeeAllDevices);
        public bool CanSeeNavigation => CheckPermission(AppUserPermissions.CanSeeNavigation);
        public bool CanImportRide => CheckPermission(AppUserPermissions.CanImportRide);
        public bool CanSeeSavedDevices => CheckPermission(AppUserPermissions.CanSeeSavedDevices);
        public bool CanSeeLockPassword => CheckPermission(AppUserPermissions.CanSeeLockPassword);
        public bool CanUpdateSettingBytes => CheckPermission(AppUserPermissions.CanUpdateSettingBytes);
        public bool CanSeeAsiAutotune => CheckPermission(AppUserPermissions.CanSeeAsiAutotune);
        public bool CanSeeAsiAdvncedBtn => CheckPermission(AppUserPermissions.CanSeeAsiAdvncedBtn);
        public bool CanAddSettingsProfile => CheckPermission(AppUserPermissions.CanAddSettingsProfile);
        public bool CanSeeCustomerSupportDisplayTestingBtn => CheckPermission(AppUserPermissions.CanSeeCustomerSupportDisplayTestingBtn);

        /// <summary>
        /// dataModel.permissions must not be null, since ConcurrentBag's constructor rejects a null
        /// collection. The user-changed notification comes last, so handlers see every field
        /// already set.
        /// </summary>
        public void SetModel(UserData dataModel)
        {
            _model = dataModel;
            Username = dataModel.username;
            Email = dataModel.email;
            Permissions = new ConcurrentBag<string>(dataModel.permissions);
            IsLoggedIn = true;
            AppState.Instance.InvokeUserChanged();
        }

        /// <summary>
        /// Mirrors SetModel, returning to the same guest defaults the fields start with.
        /// </summary>
        public void Clear()
        {
            _model = null;
            Username = "Guest";
            Email = "";
            Permissions = new ConcurrentBag<string>();
            IsLoggedIn = false;
            AppState.Instance.InvokeUserChanged();
        }

        public bool CheckPermission(string permissionName)
        {
            // Exact, case-sensitive match using LINQ Contains with the default string comparer,
            // scanning the bag; a name not in the bag returns false.
            var hasPermission = Permissions.Contains(permissionName);
            Log.Debug($"Checking permission {permissionName} is {hasPermission}");
            return hasPermission;
        }

        /// <summary>
        /// Server-side permission names. Most of them start with "sydelio_app.", but
        /// CanUpdateSettingBytes and CanAddSettingsProfile use "sydelio_api.".
        /// </summary>
        public class AppUserPermissions
        {
            /// <summary>
            /// Each value must equal a string in UserData.permissions exactly for the matching Can…
            /// flag to be true, because CheckPermission compares by plain equality.
            /// </summary>
            public static string CanSeeDisplayTestingPage = "sydelio_app.can_see_display_testing_page";
            public static string CanSeeCustomerSupportPage = "sydelio_app.can_see_customer_support_page";
            public static string CanSeeLogPage = "sydelio_app.can_see_log_page";
            public static string CanSeeSydeLioProtocolSettingsPage = "sydelio_app.can_see_sydelio_protocol_settings_page";
            public static string CanSeeFirmwareVersionsPage = "sydelio_app.can_see_firmware_versions_page";
            public static string CanSeeAllFirmwareReleases = "sydelio_app.can_see_all_firmware_releases";
            public static string CanSeeProfilesDebugPages = "sydelio_app.can_see_profiles_debug_pages";
            public static string CanSeeAsiParametersListPage = "sydelio_app.can_see_asi_parameters_list_page";
            /// <summary>
            /// Read by the CanSeeAllProtocolPages property, even though the field name differs.
            /// </summary>
            public static string CanSeeSeeAllProtocolPages = "sydelio_app.can_see_all_protocol_pages";
            public static string CanSeePermissionsList = "sydelio_app.can_see_permissions_list";
            public static string CanSkipActivation = "sydelio_app.can_skip_activation";
            public static string CanSeeBafangDealerPages = "sydelio_app.can_see_bafang_dealer_pages";
            public static string CanDoUnlimitedSupportReports = "sydelio_app.can_do_unlimited_support_reports";
            public static string CanDoUnlimitedTestingBleStatsModels = "sydelio_app.can_do_unlimited_testing_ble_stats_models";
            public static string CanSeeAllDevices = "sydelio_app.can_see_all_devices";

            public static string CanImportRide = "sydelio_app.can_import_ride";

            public static string CanSeeAsiAutotune = "sydelio_app.can_see_asi_autotune";
            public static string CanSeeSavedDevices = "sydelio_app.can_see_saved_devices";
            public static string CanSeeNavigation = "sydelio_app.can_see_navigation";
            public static string CanSeeLockPassword = "sydelio_app.can_see_lock_password";
            public static string CanSeeAsiAdvncedBtn = "sydelio_app.can_see_asi_advanced_btn";
            public static string CanUpdateSettingBytes = "sydelio_api.change_settingbytes";
            public static string CanAddSettingsProfile = "sydelio_api.add_settingsprofile";
            public static string CanSeeCustomerSupportDisplayTestingBtn = "sydelio_app.can_see_customer_support_display_testing_btn";
        }
    }
}
