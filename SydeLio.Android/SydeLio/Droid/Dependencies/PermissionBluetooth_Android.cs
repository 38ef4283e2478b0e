using System.Threading.Tasks;
using Android;
using Android.OS;
using SydeLio.Droid.Dependencies;
using SydeLio.IPermissions;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(PermissionBluetooth_Android))]
namespace SydeLio.Droid.Dependencies
{
    /// <summary>
    /// Scanning and connecting: Android 12 has its own Bluetooth permissions, before it a scan
    /// needs the fine location.
    /// </summary>
    public class PermissionBluetooth_Android : IPermissionBluetooth
    {
        private static string[] Required => Build.VERSION.SdkInt >= BuildVersionCodes.S
            ? new[] { Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothConnect }
            : new[] { Manifest.Permission.AccessFineLocation };

        public Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(AndroidPermissions.Check(Required));

        public Task<PermissionStatus> RequestAsync() => AndroidPermissions.RequestAsync(Required);
    }
}
