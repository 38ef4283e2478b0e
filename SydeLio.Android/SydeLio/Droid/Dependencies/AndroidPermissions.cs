using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using Plugin.CurrentActivity;
using Xamarin.Essentials;

namespace SydeLio.Droid.Dependencies
{
    /// <summary>
    /// Runtime permissions for the DependencyService permission classes.
    /// </summary>
    static class AndroidPermissions
    {
        const int REQUEST_CODE = 1100;

        public static PermissionStatus Check(string[] permissions) =>
            permissions.All(p => CrossCurrentActivity.Current.AppContext.CheckSelfPermission(p) == Permission.Granted)
                ? PermissionStatus.Granted : PermissionStatus.Denied;

        public static Task<PermissionStatus> RequestAsync(string[] permissions)
        {
            if (Check(permissions) == PermissionStatus.Granted)
                return Task.FromResult(PermissionStatus.Granted);
            // The system asks the user; the answer comes back in MainActivity.OnRequestPermissionsResult.
            CrossCurrentActivity.Current.Activity?.RequestPermissions(permissions, REQUEST_CODE);
            return Task.FromResult(Check(permissions));
        }
    }
}
