using Android.Views;
using Plugin.CurrentActivity;
using SydeLio.Droid.Dependencies;
using Xamarin.Forms;

[assembly: Dependency(typeof(StatusBarStyleManager_Android))]
namespace SydeLio.Droid.Dependencies
{
    /// <summary>
    /// Status bar to match the page: dark bar with light icons, or light bar with dark icons.
    /// </summary>
    public class StatusBarStyleManager_Android : IStatusBarStyleManager
    {
        public void SetDarkTheme()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var window = GetCurrentWindow();
                window.DecorView.SystemUiVisibility = StatusBarVisibility.Visible;
                window.SetStatusBarColor(Android.Graphics.Color.Black);
            });
        }

        public void SetLightTheme()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var window = GetCurrentWindow();
                window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                window.SetStatusBarColor(Android.Graphics.Color.White);
            });
        }

        private static Window GetCurrentWindow()
        {
            var window = CrossCurrentActivity.Current.Activity.Window;
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            return window;
        }
    }
}
