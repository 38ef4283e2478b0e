using System.Threading.Tasks;
using Android;
using Android.OS;
using SydeLio.Droid.Dependencies;
using SydeLio.IPermissions;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(PermissionNotifications_Android))]
namespace SydeLio.Droid.Dependencies
{
    /// <summary>
    /// Notifications need a runtime permission from Android 13; before it they are allowed.
    /// </summary>
    public class PermissionNotifications_Android : IPermissionNotifications
    {
        private static readonly string[] Required = { Manifest.Permission.PostNotifications };

        private static bool Needed => Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu;

        public Task<PermissionStatus> CheckStatusAsync() =>
            Task.FromResult(Needed ? AndroidPermissions.Check(Required) : PermissionStatus.Granted);

        public Task<PermissionStatus> RequestAsync() =>
            Needed ? AndroidPermissions.RequestAsync(Required) : Task.FromResult(PermissionStatus.Granted);
    }
}
