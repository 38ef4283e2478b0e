using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace SydeLio.IPermissions
{
    // Platform permissions Xamarin.Essentials has no type for; the platform project registers
    // the implementations with DependencyService.

    public interface IPermissionBluetooth
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }

    public interface IPermissionNotifications
    {
        Task<PermissionStatus> CheckStatusAsync();
        Task<PermissionStatus> RequestAsync();
    }

    /// <summary>
    /// iOS App Tracking Transparency; the answer comes back through the callback.
    /// </summary>
    public interface IAppTrackingTransparencyPermission
    {
        Task<PermissionStatus> CheckStatusAsync();
        void RequestAsync(Action<PermissionStatus> completion);
    }
}
