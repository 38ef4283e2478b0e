using System.Reflection;
using Android.App;
using SQLite;
using SydeLio.Services;
using Xamarin.Forms;
using Xunit;

namespace SydeLio.Tests
{
    public sealed partial class AppFixture
    {
        /// <summary>Opens the search page (disconnecting the display stand-in if it is connected), scans and waits until it is listed; returns the page's view model and its row.</summary>
        public (SearchDeviceViewModel search, SearchDeviceItem row) ListDisplay(BikeDisplay.BikeDisplayStandIn display = null)
        {
            display ??= Display;
            if (!Home().Contains("== Search device =="))
                Do("menu Search");
            // a display left connected is disconnected from its row first, as the rider would
            if (display.IsConnected)
            {
                Do("tap Disconnect");
                Assert.True(WaitFor(() => !display.IsConnected), "the display stayed connected");
            }
            var search = ActivityThread.RunOnMainThread(() => (SearchDeviceViewModel)((NavigationPage)((FlyoutPage)Xamarin.Forms.Application.Current.MainPage).Detail).RootPage.BindingContext);
            // a scan already running ignores the pull; the page's own stop ends it
            ActivityThread.RunOnMainThread(() => search.StopBluetoothScanAsync());
            WaitFor(() => !Plugin.BLE.CrossBluetoothLE.Current.Adapter.IsScanning);
            Do("refresh");
            SearchDeviceItem row = null;
            for (int i = 0; i < 50 && row == null; i++, Thread.Sleep(100))
                row = ActivityThread.RunOnMainThread(() => search.Items.FirstOrDefault(r => r.Device.DeviceId == display.Id.ToString()));
            Assert.NotNull(row);
            return (search, row);
        }

        /// <summary>The app's own connection of one of its DB services.</summary>
        public static SQLiteConnection Sql(DBServiceBase db) =>
            (SQLiteConnection)typeof(DBServiceBase).GetProperty("Connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(db);

        /// <summary>Waits (at most 10 s) until the condition holds; returns whether it did.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (var until = DateTime.UtcNow.AddSeconds(10); !condition(); Thread.Sleep(100))
                if (DateTime.UtcNow > until)
                    return false;
            return true;
        }
    }
}
