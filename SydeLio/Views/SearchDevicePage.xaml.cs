using System;
using SydeLio.Languages;
using SydeLio.Utils;
using SydeLio.Views;
using FontAwesome;
using Xamarin.Forms;
using CommunityToolkit.Mvvm.Messaging;

namespace SydeLio.Views
{
    public partial class SearchDevicePage : ContentPage
    {
        private static string TAG = "SearchDevicePage";
        
        // To fix navigation back to Connect page when the Connect page
        // started with System.Timers.Timer.Elapsed event
        private static bool FirstTimeAppearing = true;
        
        private SearchDeviceViewModel viewModel;

        // Debug
        private Guid TAG_ID = Guid.NewGuid();

        public SearchDevicePage()
        {
            InitializeComponent();

            BindingContext = viewModel = new SearchDeviceViewModel(Navigation);

            MessagingCenterHelper.Subscribe(TAG, this.SubscribeToMessages);

            Util.sendInfoLogMessage($"Created {TAG} {TAG_ID}");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Log.Debug($"{TAG} OnAppearing {TAG_ID}");
            // The static flag is read before it is cleared, so only the first appearance of any
            // instance of this page passes true; later pages and re-appearances pass false.
            var status = await viewModel.UpdateInstructions(FirstTimeAppearing);
            FirstTimeAppearing = false;
            // A false result stops here, so the connected device is not added while instructions
            // report a problem such as missing permissions.
            if (!status)
            {
                Log.Debug($"{TAG} request permissions status {status}");
                return;
            }

            Log.Debug($"App connection status = {Util.IsConnected}");

            if (Util.IsConnected)
            {
                // This only executes when app started
                // navigates to SearchDevicePage and there
                // is a connection
                viewModel.AddConnectedDevice();
            }
        }
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            // Scanning is stopped whenever the page is hidden, so a pull-down scan does not keep
            // running behind another page.
            await viewModel.StopBluetoothScanAsync();
        }

        private void SubscribeToMessages()
        {
            // The handler is registered on the shared default messenger and keeps running until
            // "UnsubscribeInBackground" arrives, so every message below can reach a page that is
            // no longer shown.
            WeakReferenceMessenger.Default.Register<string>(this, async (r, m) =>
            {
                // This first switch only logs; "UnsubscribeInBackground" is deliberately left out
                // of it and handled in the second switch.
                switch (m)
                {
                    case "DeviceConnected":
                    case "AutoConnectChanged":
                    case "AutoConnectFinished":
                    case "BluetoothOn":
                    case "BluetoothOff":
                    case "BleDisconnected":
                    case "BleConnectionLost":
                    case "ConnectionFailed":
                    case "AddPagesWithSettings":
                        Log.Debug($"{TAG} Received {m} message {TAG_ID}");
                        break;
                }
                switch (m)
                {
                    case "DeviceConnected":
                        viewModel.AddConnectedDevice();
                        break;

                    case "AutoConnectChanged":
                        // Update FW Version for auto-connect device
                        OnAutoConnectChanged();
                        break;

                    case "AutoConnectFinished":
                        viewModel.RefreshIfEmpty();
                        break;

                    case "BluetoothOn":
                        // This message will be executing after Activity.OnResume
                        // where we are requesting permissions
                        viewModel.RefreshIfEmpty();
                        break;

                    case "BluetoothOff":
                        await viewModel.UpdateInstructions(false);
                        break;

                    case "BleDisconnected":
                        viewModel.SetDisconnected(AppResources.StatusDisconnected);
                        break;

                    case "BleConnectionLost":
                        viewModel.SetDisconnected(AppResources.StatusConnectionLost);
                        break;

                    case "ConnectionFailed":
                        // Remove the highlight or it will be redisplayed - on MainPage on connect failed
                        // in nested navigation its one issue - cant reset correctly
                        viewModel.SelectedItem = null;
                        // ConnectedItem may be null when the failure happened before any item was
                        // marked connected.
                        if (viewModel.ConnectedItem != null)
                        {
                            viewModel.ConnectedItem.IsConnected = false;
                        }
                        break;

                    case "AddPagesWithSettings":
                        // Update all items data - searching devices already inserted into DevicesData.Items
                        // but we may not have shown them yet
                        viewModel.UpdateDevicesDataFromDB();
                        viewModel.AddAuthDevices();
                        break;

                    case "UnsubscribeInBackground":
                        UnsubscribeToMessages();
                        break;
                }
            });
        }

        private void OnAutoConnectChanged()
        {
            Log.Debug("Auto connect changed message");

            // Without a selected device no item can be matched, so the auto-connect flags are left
            // untouched.
            if (MySettings.Default.SelectedDevice == null)
            {
                return;
            }

            foreach (var item in viewModel.Items)
            {
                // An item is flagged only when startup connection mode is 1, its DeviceId matches
                // the selected device and that device has AutoConnect set; every other item is
                // cleared, so at most the matching item stays flagged.
                item.IsAutoConnect = StoredSettings.StartupConnection == 1
                    && item.Device.DeviceId == MySettings.Default.SelectedDevice.DeviceId
                    && MySettings.Default.SelectedDevice.AutoConnect;

                if (item.IsAutoConnect)
                {
                    Log.Debug("AutoConnectChanged " + item.Device.FwVersionStr
                    + " - " + MySettings.Default.SelectedDevice.FwVersionStr);

                    // Update FW Version
                    item.FwVersion = MySettings.Default.SelectedDevice.FwVersion;
                }
            }
        }

        private void UnsubscribeToMessages()
        {
            // Uses the same TAG as the Subscribe call in the constructor so the helper can pair
            // them.
            MessagingCenterHelper.Unsubscribe(TAG, this);

            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
    }
}
