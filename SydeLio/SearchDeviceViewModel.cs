/*
 * Manages the device search list: it scans over BLE for devices whose name is in the allowed lists
 * and whose advertisement passes isDeviceInAcceptedServices, merges them with stored data
 * (auto-connect device, authenticated devices, the connected device) in Items, and turns a tap
 * into pre-connect checks, authentication and a broadcast "Connect" message. Before scanning,
 * UpdateInstructions walks a chain of permission and adapter checks, and each failing check sets
 * the InstructionsItem shown to the user. A firmware update spans two scans: _doUpdate makes the
 * next newly advertised updater open the firmware list page, and after a successful DFU
 * _doConnectAfterUpdate makes the next scan reconnect the selected device. IsBusy keeps scans from
 * overlapping and is cleared on each normal exit of the scan method. Other parts of the app are
 * reached through WeakReferenceMessenger string messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using SydeLio.DFU;
using SydeLio.Languages;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using SydeLio.ViewModels;
using SydeLio.Views;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Extensions;
using Plugin.Geolocator;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio
{
    public class SearchDeviceViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Stays true until the first scan in which AddAutoConnect succeeds; that scan stops right
        /// after adding the auto-connect item, while later scans go on to scan normally.
        /// </summary>
        private bool IsFirstConnect = true;
        /// <summary>
        /// Static, so it is shared by all instances; it is rebuilt from BuildDef at the start of
        /// each scan, which overwrites any change made in between.
        /// </summary>
        public static List<string> AllowedDevicesName { get; set; }
            = new List<string>(BuildDef.AllowedDevicesName);

        /// <summary>
        /// The 128-bit service UUIDs that isDeviceInAcceptedServices accepts; like the name list,
        /// it is rebuilt at each scan start.
        /// </summary>
        public static List<Guid> AcceptedSerives { get; set; }
            = new List<Guid>(BtDeviceNames.AcceptedServices);

        private const string TAG = "SearchDeviceViewModel";
        /// <summary>
        /// Set after the display was told to restart into its bootloader; the next scan then opens
        /// the firmware page for the first newly listed updater-named device. The scan method
        /// clears it when it ends.
        /// </summary>
        public bool _doUpdate = false;
        /// <summary>
        /// Set by OnSucessDfu; the next scan connects the newly listed device whose id matches
        /// MySettings.Default.SelectedDevice. Cleared when the scan ends.
        /// </summary>
        public bool _doConnectAfterUpdate = false;

        /// <summary>
        /// The last item assigned to SelectedItem, kept after the setter clears _selectedItem; used
        /// to undo the highlight and by AuthCallback to connect once authentication finishes.
        /// </summary>
        public SearchDeviceItem _previouslySelectedItem;


        /// <summary>
        /// Set at each scan start so that the first re-advertisement of an already listed device
        /// logs its list and DB state once per scan.
        /// </summary>
        private static bool _advertisedNewScan = false;



        /// <summary>
        /// ClearItems replaces this collection instead of emptying it, so views must follow the
        /// property change, not only collection changes.
        /// </summary>
        public ObservableCollection<SearchDeviceItem> Items { get; set; }

        /// <summary>
        /// Each get builds a new Command whose lambda awaits the matching Execute method; the same
        /// pattern is used by the commands below.
        /// </summary>
        public Command ScanBleDevicesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ExecuteScanBleDevicesCommand();
                });
            }
        }


        public Command TapInstructionsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ExecuteRequestPermissionsCommand();
                });
            }
        }

        public Command<SearchDeviceItem> ConnectCommand
        {
            get
            {
                return new Command<SearchDeviceItem>(async (item) =>
                {
                    await ExecuteConnectCommand(item);
                });
            }
        }

        public Command<SearchDeviceItem> DisconnectCommand
        {
            get
            {
                // ExecuteDisconnectCommand is async void, so the command starts it without waiting
                // for it.
                return new Command<SearchDeviceItem>((item) => ExecuteDisconnectCommand(item));
            }
        }

        public Command<SearchDeviceItem> RenameDisplayCommand
        {
            get
            {
                return new Command<SearchDeviceItem>(async (item) =>
                {
                    await ExecuteRenameDisplayCommand(item);
                });
            }
        }

        public Command<SearchDeviceItem> UpdateDisplayCommand
        {
            get
            {
                return new Command<SearchDeviceItem>(async (item) =>
                {
                    await ExecuteUpdateDisplayCommand(item);
                });
            }
        }


        public INavigation Navigation { get; set; }






        /// <summary>
        /// Derived from the global Util.ConnectedSydeLio, not from ConnectedItem, which can still
        /// be set after a disconnect.
        /// </summary>
        public bool Connected => Util.ConnectedSydeLio != null;

        /// <summary>
        /// Set by AddConnectedDevice to the instance held in Items; SetDisconnected updates its
        /// display fields but leaves the reference in place.
        /// </summary>
        public SearchDeviceItem ConnectedItem { get; set; }

        /// <summary>
        /// Assigns a new empty collection and raises the change so bound lists rebind; callerName
        /// is used only in the log line.
        /// </summary>
        public void ClearItems(string callerName)
        {
            Log.Debug("ClearItems "+callerName);
            Items = new ObservableCollection<SearchDeviceItem>();
            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// Random per instance and written into log lines so messages from different view model
        /// instances can be told apart.
        /// </summary>
        Guid TAG_ID = Guid.NewGuid();

        public SearchDeviceViewModel(INavigation _navigation)
        {
            Log.Debug($@"Created SearchViewModel {TAG_ID}");
            Navigation = _navigation;

            

            Items = new ObservableCollection<SearchDeviceItem>();
            IsFirstConnect = true;
        }





        private SearchDeviceItem _selectedItem;
        /// <summary>
        /// Works as a trigger rather than a stored selection: assigning an item highlights it and
        /// starts UserConnect, then the field is reset to null and the change is raised, so the
        /// list shows no selection and the getter returns null afterwards. Assigning null only
        /// restores the previous item's highlight.
        /// </summary>
        public SearchDeviceItem SelectedItem
        {
            get => _selectedItem;
            set
            {

                if (_previouslySelectedItem != null)
                {
                    // Restores the normal background of the item highlighted by the previous
                    // assignment.
                    _previouslySelectedItem.ItemBackgroundColor = Util.GetResourceColor("SearchDeviceListItemColorLight");
                }

                _selectedItem = value;
                _previouslySelectedItem = value;

                if (_selectedItem != null)
                {

                    _selectedItem.ItemBackgroundColor = Util.GetResourceColor("SearchDeviceListItemSelectedColorLight");
                    // A setter cannot await, so UserConnect runs on while the setter returns; its
                    // checks and dialogs finish later.
                    UserConnect(_selectedItem);
                }
                Log.Debug("SearchDeviceItem SelectedItem " + _selectedItem?.LogName + " - " + value?.LogName);

                _selectedItem = null; // Clear selection
                OnPropertyChanged(nameof(SelectedItem));
                return;
            }
        }

         private SerchInstructionModel _InstructionsItem = Utils.Defaults.Default.SearchRefreshInstruction;
          public SerchInstructionModel InstructionsItem
          {
              get => _InstructionsItem;
              set => SetProperty(ref _InstructionsItem, value);
          }
        
        private bool _IsBusy;
        public bool IsBusy
        {
            get => _IsBusy;
            set => SetProperty(ref _IsBusy, value);
        }


        /// <summary>
        /// Starts a scan without awaiting it when the list is empty; the IsBusy check at the top of
        /// the scan keeps repeated calls from overlapping.
        /// </summary>
        public void RefreshIfEmpty()
        {
            if (Items.Count == 0)
            {
                Log.Debug($@"{TAG} Search Device list empty, scan {TAG_ID}");
                _ = ExecuteScanBleDevicesCommand();
            }
        }



        /// <summary>
        /// Runs the check chain with permission requests enabled and checks notifications without
        /// requesting. If either is not satisfied, the user may jump to the system settings page;
        /// otherwise nothing more happens.
        /// </summary>
        private async Task ExecuteRequestPermissionsCommand()
        {
            Log.Debug("ExecuteRequestPermissionsCommand");
            bool status = await UpdateInstructions(true);
            PermissionStatus NotificationPermissionStatus = await IPermissions.Permission.CheckOrRequestNotifications(false);
            if (!status || NotificationPermissionStatus != PermissionStatus.Granted)
            {
                var confirmeOpt = await UserDialogs.Instance.ConfirmAsync(
                    LocalizationResourceManager.Instance["PopupPermissionsDenied"],
                    LocalizationResourceManager.Instance["PopupWarningTitle"],
                    LocalizationResourceManager.Instance["PopupGoToSystemSettings"],
                    LocalizationResourceManager.Instance["PopupCancelAction"]
                );
                if (confirmeOpt)
                    AppInfo.ShowSettingsUI();
                return;
            }
        }

        /// <summary>
        /// Clears the item's auto-connect flag before disconnecting, marks the connected item as
        /// disconnected, and deletes the stored auto-connect device so the next start does not
        /// reconnect it.
        /// </summary>
        private async void ExecuteDisconnectCommand(SearchDeviceItem item)
        {
            if (item != null)
                item.IsAutoConnect = false;
            await Disconnect();
            if (ConnectedItem != null)
                ConnectedItem.StatusValue = AppResources.StatusDisconnected;
            StoredSettings.RemoveAutoConnect();
        }




        /// <summary>
        /// Routes through the SelectedItem setter so a command tap and a list selection share the
        /// same highlight and connect path; a null item is ignored.
        /// </summary>
        private async Task ExecuteConnectCommand(SearchDeviceItem item)
        {
            if (item != null)
                SelectedItem = item;
        }

        /// <summary>
        /// Prompts for a new name of up to 50 characters. Cancel leaves the name unchanged, and
        /// only a null text is rejected, so an empty name is accepted.
        /// </summary>
        private async Task ExecuteRenameDisplayCommand(SearchDeviceItem item)
        {
            Util.sendInfoLogMessage(@"SearchDevicePage - MenuRenameTapped");
            if ((item == null) || (item.Device == null))
            {
                Log.Debug("No item");
                return;
            }


            var prompt = new PromptConfig
            {
                Title = LocalizationResourceManager.Instance["PopupRenameTitle"],
                Message = LocalizationResourceManager.Instance["PopupRenameMsg"],
                MaxLength = 50,
                InputType = InputType.Default,
                CancelText = LocalizationResourceManager.Instance["PopupCancelAction"],
                OkText = LocalizationResourceManager.Instance["PopupOkAction"]
            };

            var result = await UserDialogs.Instance.PromptAsync(prompt);

            if (result.Ok && result.Text != null)
            {
                item.DeviceGivenName = result.Text;
                // Persists the name, reloads the cached name map so OnDeviceAdvertised and
                // UpdateDevicesDataFromDB pick it up, and saves the auto-connect entry again with
                // the renamed device.
                App.DB_Settings.SetDeviceName(item.Device);
                MySettings.Default.DevicesName = App.DB_Settings?.GetDevicesNames();
                StoredSettings.SaveAutoConnect(item.Device);
            }
        }



        private async Task ExecuteUpdateDisplayCommand(SearchDeviceItem item)
        {
            Util.sendInfoLogMessage($@"SearchDevicePage - UpdateDisplayTapped - {item} {item?.Device?.DeviceName} {item?.Device?.DeviceId} ");

            if ((item == null) || (item.Device == null))
            {
                Log.Debug($"No item");
                return;
            }

            // Either the device already advertises under an updater name and the firmware page
            // opens directly, or a connected display is restarted into its bootloader and found
            // again by a rescan.
            if (BuildDef.AllowedUpdatersName.Contains(item.Device.DeviceName))
            {
                ExecuteUpdateDisplay(item);
            }
            else
            {
                var connectedEgg = Util.ConnectedSydeLio;
                if (null == connectedEgg)
                {
                    Util.ToastAlert(AppResources.AppNotConnected);
                    return;
                }

                Log.Debug("Sending restart in bootloader");
                WeakReferenceMessenger.Default.Send(
                    new RequestsBufferEventMessage(
                        "CommRestartDisplayBootloader",
                        Request.RestartDisplayBootloader));

                // Waits 500 ms after queuing the restart request before dropping the link, so the
                // request is not cut off by the disconnect.
                await Task.Delay(500);

                // disconnect
                Log.Debug("Disconnecting");
                await CrossBluetoothLE.Current.Adapter?.DisconnectDeviceAsync(connectedEgg);

                // Lets subscribers of the messenger react to the dropped connection.
                WeakReferenceMessenger.Default.Send("DisconnectMessage");

                await Task.Delay(500);
                // Must be set before ReScan so that OnDeviceAdvertised sees it when the updater
                // appears; the scan clears it again when it ends.
                _doUpdate = true;
                ReScan();
            }
        }

        /// <summary>
        /// Registered by ExecuteUpdateDisplay; sets the reconnect flag and rescans so the updated
        /// device is connected when it shows up again.
        /// </summary>
        private void OnSucessDfu(TimeSpan elapsed)
        {
            Log.Debug("On success dfu callback");
            _doConnectAfterUpdate = true;
            ReScan();
        }

        private async Task ExecuteUpdateDisplay(SearchDeviceItem item)
        {
            Log.Debug("ExecuteUpdateDisplay");
            // Removing before adding keeps exactly one copy of this handler on the static event,
            // even when the firmware page is opened many times.
            DFUEvents.OnSuccess -= OnSucessDfu;
            DFUEvents.OnSuccess += OnSucessDfu;
            FirmwareReleaseListPage listPage = new FirmwareReleaseListPage(item.Device);
            await Navigation.PushAsync(listPage);
        }



        /// <summary>
        /// Empties the list and starts a scan without awaiting it; if a scan is already running,
        /// the scan method returns at once and the list stays empty until the next scan.
        /// </summary>
        private async Task ReScan()
        {
            Log.Debug("ReScan");
            ClearItems("ReScan");
            ExecuteScanBleDevicesCommand();
        }

        /// <summary>
        /// Checks in order: storage permission, an optional location popup on Android, Bluetooth
        /// permission, adapter on, location services on, then notifications. It returns false at
        /// the first blocking step, and that step's helper has already cleared Items and set
        /// InstructionsItem. With requestPermissions false, it only checks. A notification denial
        /// does not block; it only selects another instruction.
        /// </summary>
        internal async Task<bool> UpdateInstructions(bool requestPermissions = false)
        {
            var storageStatus = await HasStoragePermissions(requestPermissions);
            if (storageStatus == PermissionStatus.Denied)
                return false;
            
            
            
            // Only on Android, and only while Bluetooth permission is not yet granted, is the
            // explanatory location popup needed; that status is checked here without requesting.
            bool needsLocation = Device.RuntimePlatform == Device.Android;
            if (needsLocation)
                needsLocation = (await IPermissions.Permission.CheckOrRequestBluetooth(false))
                    != PermissionStatus.Granted;

            // With requests enabled, the popup runs before the system permission request; if the
            // user declines it, the chain ends with false and InstructionsItem keeps its current
            // value.
            if (needsLocation & requestPermissions)
            {
                if (!await IPermissions.Permission.DisplayProminentLocationPopup())
                {
                    return false;
                }
            }

            var bluetoothStatus = await HasBluetoothPermissions(requestPermissions);
            if (bluetoothStatus == PermissionStatus.Denied)
                return false;

            if (!IsBluetoothOn())
                return false;

            if (!IsGpsOn())
                return false;

             // Scanning is allowed either way; only the instruction text changes between the
             // notification hint and the normal refresh hint.
             if (await IPermissions.Permission.CheckOrRequestNotifications(requestPermissions) != PermissionStatus.Granted)
             {
                InstructionsItem = Utils.Defaults.Default.SearchNotificationsPermissionsInstruction;
             }
             else
             {
                   InstructionsItem = Utils.Defaults.Default.SearchRefreshInstruction;
             }

            return true;
        }

        /// <summary>
        /// Removes the advertisement handler before stopping, so no further device is added after
        /// the stop. IsBusy is cleared even when no scan was running, which lets a new scan start.
        /// </summary>
        public async Task StopBluetoothScanAsync()
        {
            var adapter = CrossBluetoothLE.Current.Adapter;
            if (adapter != null && adapter.IsScanning)
            {
                adapter.DeviceAdvertised -= OnDeviceAdvertised;
                await adapter.StopScanningForDevicesAsync();
            }
            IsBusy = false; // Ensure busy flag is reset
        }

        /// <summary>
        /// Runs only when no update is pending, the startup connection mode is 1 and the saved
        /// device has auto-connect on. It marks a listed item with the same id or appends a new
        /// item. When called right after ClearItems the list is empty, so the item is appended.
        /// Returns true so the scan can stop early on its first run.
        /// </summary>
        internal bool AddAutoConnect()
        {
            Log.Debug("Add auto connect");
            if (!_doUpdate &&
                StoredSettings.StartupConnection == 1 &&
                MySettings.Default.SelectedDevice != null &&
                MySettings.Default.SelectedDevice.AutoConnect)
            {
                var autoConnectDevice = new SearchDeviceItem(MySettings.Default.SelectedDevice, true);
                var firstDevice = Items.FirstOrDefault(d => d.Device.DeviceId == autoConnectDevice.Device.DeviceId);

                if (firstDevice != null)
                {
                    Items[Items.IndexOf(firstDevice)].IsAutoConnect = true;
                }
                else
                {
                    Items.Add(autoConnectDevice);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Skipped when saved devices are hidden or when startup mode 1 (auto-connect) is active.
        /// Each authenticated record replaces the Device of a listed item with the same id or is
        /// appended; a null result from the DB adds nothing.
        /// </summary>
        internal void AddAuthDevices()
        {

            Log.Debug($@"Add auth devices stored show={StoredSettings.ShowSavedDevices}");
            if (!StoredSettings.ShowSavedDevices || StoredSettings.StartupConnection == 1)
                return;

            var authDevices = App.DB_Settings?.GetDeviceAuthenticated();

            if (null == authDevices)
            {
                return;
            }
            Log.Debug($@"Auth device found={authDevices.Count}");
            foreach (DeviceAuthenticatedDB authDevice in authDevices)
            {
                Log.Debug($@"Auth device: {authDevice}");

                var savedDevice = new SearchDeviceItem(authDevice);

                var firstDevice = Items.FirstOrDefault(d => d.Device.DeviceId == authDevice.DeviceId);
                if (firstDevice != null)
                {
                    Items[Items.IndexOf(firstDevice)].Device = savedDevice.Device;
                }
                else
                {
                    Items.Add(savedDevice);
                }
            }
        }

        /// <summary>
        /// Replaces each listed item's Device with a new DeviceDB built from the cached entry with
        /// the same id; items without an entry keep their data, and an empty list returns at once.
        /// </summary>
        public void UpdateDevicesDataFromDB()
        {
            if (Items.Count == 0)
                return;

            Log.Debug($@"UpdateDevicesDataFromDB Items={Items.Count} DB={MySettings.Default.DevicesName?.Count}");
            foreach (var deviceAdvertised in Items)
            {
                var deviceInDb = MySettings.Default.DevicesName.GetValueOrDefault(deviceAdvertised.Device.DeviceId);
                if (deviceInDb != null)
                {
                    Log.Debug($@"Updating device from db before={deviceAdvertised.Device}");
                    Log.Debug($@"Updating device from db  after={deviceInDb}");
                    deviceAdvertised.Device = new DeviceDB(deviceInDb);
                }
            }
        }

        /// <summary>
        /// Makes sure the connected device appears once and is marked connected, and points
        /// ConnectedItem at the instance in Items so later status updates reach the row that is
        /// shown.
        /// </summary>
        public void AddConnectedDevice()
        {
            if (null == Util.ConnectedSydeLio)
                return;
            var deviceConnected = new SearchDeviceItem(Util.ConnectedSydeLio)
            {
                IsConnected = true,
            };

            Log.Debug($@"{TAG} AddConnectedDevice {deviceConnected.Device} {TAG_ID}");

            var devicefCount = Items.FirstOrDefault(d => d.Device.DeviceId == deviceConnected.Device.DeviceId);
            if (devicefCount != null)
            {
                var connectedItem = Items[Items.IndexOf(devicefCount)];
                connectedItem.IsConnected = true;
                ConnectedItem = connectedItem;
            }
            else
            {
                ConnectedItem = deviceConnected;
                Items.Add(deviceConnected);
            }
        }

        /// <summary>
        /// Handles each advertisement reported during a scan. It drops names outside both allowed
        /// lists, copies stored user data from the cached DB entry, updates the listed item or
        /// appends a new one, and acts on the pending update or reconnect flags.
        /// </summary>
        private async void OnDeviceAdvertised(object s, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs a)
        {
            var deviceFound = a.Device;
            var deviceAdvertised = new DeviceDB(deviceFound);

            Util.sendInfoLogMessage($@"Advertised {deviceFound.Name} - {deviceFound.Id} - {deviceFound.Rssi}");

            if (!(AllowedDevicesName.Contains(deviceFound.Name) ||
                BuildDef.AllowedUpdatersName.Contains(deviceFound.Name)))
            {
                Log.Debug($@"Device advertised not allowed {deviceFound.Name} - {deviceFound.Id} - {deviceFound.Rssi}");
                return;
            }

            var foundAdvertiesedDevice = Items.FirstOrDefault(d => d.Device.DeviceId == deviceAdvertised.DeviceId);
            // Given name, authentication and trial/auth insertion counts come from the DB entry.
            // For names that are not updaters, the DB is written back when the advertised name,
            // firmware version or MAC differ; updater-named advertisements never write to the DB.
            var deviceInDb = MySettings.Default.DevicesName?.GetValueOrDefault(deviceAdvertised.DeviceId);
            if (deviceInDb != null)
            {
                deviceAdvertised.GivenName = deviceInDb.GivenName;
                deviceAdvertised.IsAuthenticated = deviceInDb.IsAuthenticated;
                deviceAdvertised.TrialInsertion = deviceInDb.TrialInsertion;
                deviceAdvertised.AuthInsertion = deviceInDb.AuthInsertion;

                if (!deviceAdvertised.DeviceName.IsUpdater())
                {
                    if (deviceAdvertised.DeviceName != deviceInDb.DeviceName
                        || deviceAdvertised.FwVersion != deviceInDb.FwVersion
                        || deviceAdvertised.MacStr != deviceInDb.MacStr)
                    {
                        deviceInDb.DeviceName = deviceAdvertised.DeviceName;
                        deviceInDb.FwVersion = deviceAdvertised.FwVersion;
                        deviceInDb.Mac = deviceAdvertised.Mac;
                        App.DB_Settings.UpdateDeviceFromAdvertise(deviceAdvertised);
                    }
                }
            }


            // An already listed device is refreshed in place, and for non-updaters its Device is
            // then replaced by a copy of the DB entry, which has just been brought up to date.
            if (foundAdvertiesedDevice != null)
            {
                var searchDevice = Items[Items.IndexOf(foundAdvertiesedDevice)];
                searchDevice.UpdateFromAdvertising(deviceAdvertised);

                // Logs the list and DB state for only the first re-advertisement after a scan
                // starts.
                if (_advertisedNewScan)
                {
                    Log.Debug($@"Advertised inlist={searchDevice.Device}");
                    Log.Debug($@"Advertised  inDb={deviceInDb}");
                    _advertisedNewScan = false;
                }
                if (null != deviceInDb && !deviceAdvertised.DeviceName.IsUpdater())
                    searchDevice.Device = new DeviceDB(deviceInDb);
            }
            else
            {
                // New devices are appended. The pending flags are checked only here, so
                // re-advertisements of devices already in the list never trigger an update or a
                // reconnect.
                SearchDeviceItem searchDevice = new SearchDeviceItem(deviceAdvertised);
                Items.Add(searchDevice);
                // For an update, the first new updater-named device stops the scan and opens the
                // firmware list. For a reconnect, only the device whose id matches SelectedDevice
                // stops the scan and connects; other new devices are just listed.
                if (_doUpdate && BuildDef.AllowedUpdatersName.Contains(deviceFound.Name))
                {
                    _doUpdate = false;
                    await StopBluetoothScanAsync();
                    ExecuteUpdateDisplay(searchDevice);
                }
                else if (_doConnectAfterUpdate)
                {
                    if (deviceAdvertised.DeviceId == MySettings.Default.SelectedDevice?.DeviceId)
                    {
                        _doConnectAfterUpdate = false;
                        await StopBluetoothScanAsync();
                        Connect(searchDevice);
                    }
                }
            }
        }

  
        /// <summary>
        /// Refuses when busy or when a device is connected (with a toast), refreshes the allowed
        /// lists, and runs the check chain without requests. It then rebuilds the list, may stop
        /// early for auto-connect, and runs a 10 s low-latency scan filtered by
        /// isDeviceInAcceptedServices. The await returns when the scan times out or is stopped, and
        /// the handler and flags are cleared afterwards.
        /// </summary>
        async Task ExecuteScanBleDevicesCommand()
        {
            Log.Debug($@"{TAG} ExecuteScanBleDevicesCommand IsBusy={IsBusy} {TAG_ID}");
            if (IsBusy)
                return;
            IsBusy = true;
            AllowedDevicesName = new(BuildDef.AllowedDevicesName);
            AcceptedSerives = new(BtDeviceNames.AcceptedServices);

            if (Connected)
            {
                Util.Toast(string.Format(LocalizationResourceManager.Instance["ToastAlreadyConnected"], ConnectedItem?.DeviceNameWithMac));
                IsBusy = false;
                return;
            }

            if (!await UpdateInstructions())
            {
                IsBusy = false;
                return;
            }

            var bleAdapter = CrossBluetoothLE.Current.Adapter;

            try
            {
                ClearItems("ExecuteScanBleDevicesCommand");

                // AddAutoConnect adds the item on every scan, but only the first successful call
                // ends the scan here; on later scans the item stays listed and scanning continues.
                if (AddAutoConnect() && IsFirstConnect)
                {
                    IsFirstConnect = false;
                    IsBusy = false;
                    return;
                }

                AddConnectedDevice();

                bleAdapter.ScanMode = ScanMode.LowLatency;
                // ScanTimeout is in milliseconds, so each scan runs for at most 10 seconds unless
                // it is stopped earlier.
                bleAdapter.ScanTimeout = 10000;


                // Removing before adding keeps a single subscription if a previous scan left the
                // handler attached.
                bleAdapter.DeviceAdvertised -= OnDeviceAdvertised;
                bleAdapter.DeviceAdvertised += OnDeviceAdvertised;


                Log.Debug("Starting a scan.");


                _advertisedNewScan = true;
                await bleAdapter.StartScanningForDevicesAsync(isDeviceInAcceptedServices);
            }
            catch (Exception ex)
            {
                // Errors from the scan are only logged; the cleanup below still runs and clears
                // IsBusy.
                Util.sendInfoLogMessage(ex.ToString());
            }

            if (null != bleAdapter)
            {
                Log.Debug($@"Cancelling events handlers");

                bleAdapter.DeviceAdvertised -= OnDeviceAdvertised;
            }
            IsBusy = false;
            // Clearing both flags means a pending update or reconnect lasts for one scan only; if
            // the device does not appear within the timeout, that step is dropped.
            _doUpdate = false;
            _doConnectAfterUpdate = false;

            Log.Debug($@"End ble scan, isbusy={IsBusy}");
        }

        /// <summary>
        /// Builds a Guid from the advertisement bytes by keeping their hex text in its given order
        /// and inserting dashes at 8-4-4-4-12, so the hex string 00112233445566778899aabbccddeeff
        /// becomes 00112233-4455-6677-8899-aabbccddeeff. Text shorter than 32 hex characters gives
        /// Guid.Empty, and only the first 32 characters are used.
        /// </summary>
        private Guid GetGuidFromUuidData(byte[] data) {
			string str = data.ToHexString().ToLower().Replace("-", "");
			if (str.Length < 32) {
                Log.Debug($@"WARNING: uuid string less than 32 chars: {str}");
				return Guid.Empty;
			}
			return new Guid($@"{str.Substring(0, 8)}-{str.Substring(8, 4)}-{str.Substring(12, 4)}-{str.Substring(16, 4)}-{str.Substring(20, 12)}");
		}


        /// <summary>
        /// Scan filter: it accepts a device when its first complete 128-bit UUID record, read as
        /// one Guid, is in AcceptedSerives. Failing that, updater names and BMS names are accepted
        /// when their 16-bit UUID record equals the fixed value for that kind. Android reads the
        /// incomplete 16-bit record type and other platforms the complete one, and only the first
        /// record of each type is checked.
        /// </summary>
        bool isDeviceInAcceptedServices(IDevice device) {
            var record = device.AdvertisementRecords.FirstOrDefault(r => r.Type == AdvertisementRecordType.UuidsComplete128Bit);
            var res = null != record && AcceptedSerives.Contains(GetGuidFromUuidData(record.Data));
            if (!res && device.Name.IsUuid16Updater())
            {
                var recordType = DeviceInfo.Platform == DevicePlatform.Android ?
                    AdvertisementRecordType.UuidsIncomple16Bit :
                    AdvertisementRecordType.UuidsComplete16Bit;
                record = device.AdvertisementRecords.FirstOrDefault(r => r.Type == recordType);
                if (null != record && record.Data.EqualsTo(BtDeviceNames.NrfUuuid16bit))
                {
                    res = true;
                }

            }
            if (!res && BtDeviceNames.IsBms(device.Name))
            {
                var recordType = DeviceInfo.Platform == DevicePlatform.Android ?
                    AdvertisementRecordType.UuidsIncomple16Bit :
                    AdvertisementRecordType.UuidsComplete16Bit;
                record = device.AdvertisementRecords.FirstOrDefault(r => r.Type == recordType);
                if (null != record && record.Data.EqualsTo(BtDeviceNames.BmsUuuid16bit))
                {
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Besides returning the adapter state, it clears the list and shows the Bluetooth-off
        /// instruction when the adapter is off.
        /// </summary>
        internal bool IsBluetoothOn()
        {
            bool? result = null;
            if (CrossBluetoothLE.Current.IsOn)
            {
                result = true;
            }
            else
            {
                ClearItems("IsBluetoothOn");
                InstructionsItem = Utils.Defaults.Default.SearchBluetoothOffInstruction;
            }
            return result == true;
        }

        /// <summary>
        /// The location service state matters only on platforms that need location for BLE;
        /// elsewhere the check passes. When it fails, the list is cleared and the location-off
        /// instruction is shown.
        /// </summary>
        internal bool IsGpsOn()
        {
            bool? result = true;
            if (IPermissions.Permission.RequiresLocationForBle)
            {
                result = CrossGeolocator.Current.IsGeolocationEnabled;
            }
            if(result != true)
            {
                ClearItems("IsGpsOn");
                InstructionsItem = Utils.Defaults.Default.SearchGpsOffInstruction;
            }

            return result == true;
        }



        /// <summary>
        /// Reports Granted without asking when the app does not write its DB to external storage.
        /// Any other status clears the list and sets the denial instruction, but UpdateInstructions
        /// stops only on Denied, so a later step may replace that instruction.
        /// </summary>
        internal async Task<PermissionStatus> HasStoragePermissions(bool request = false)
        {
            PermissionStatus storageStatus = PermissionStatus.Granted;

            if (IPermissions.Permission.CanWriteExternalDB)
            {
                storageStatus = await IPermissions.Permission.CheckAndRequestPermissionAsync(new Permissions.StorageWrite(), request);
            }

            if (storageStatus != PermissionStatus.Granted)
            {
                ClearItems("HasStoragePermissions");
                InstructionsItem = Utils.Defaults.Default.SearchStoragePermissionDeniedInstruction;
            }
            else
            {
                WeakReferenceMessenger.Default.Send("PermissionStorageGranted");
                
            }
            return storageStatus;
        }

        /// <summary>
        /// Granted broadcasts a message to subscribers; any other status clears the list and shows
        /// the location or Bluetooth denial instruction, depending on whether the platform ties BLE
        /// to location.
        /// </summary>
        internal async Task<PermissionStatus> HasBluetoothPermissions(bool request = false)
        {
            PermissionStatus estatus = await IPermissions.Permission.CheckOrRequestBluetooth(request);

            if (estatus == PermissionStatus.Granted)
            {
                WeakReferenceMessenger.Default.Send("PermissionBluetoothGranted");
            }
            else
            {
                ClearItems("HasBluetoothPermissions");
                InstructionsItem = (IPermissions.Permission.RequiresLocationForBle ?
                    Utils.Defaults.Default.SearchLocationPermissionDeniedInstruction :
                    Utils.Defaults.Default.SearchBluetoothPermissionDeniedInstruction);
            }
            return estatus;
        }


        /// <summary>
        /// Clears the selection, warns when nothing is connected but carries on, stops any scan,
        /// broadcasts DisconnectMessage and resets the BLE logger. It does not call the adapter
        /// itself.
        /// </summary>
        public async Task Disconnect()
        {
            Log.Debug("Disconnecting from " + Util.ConnectedSydeLio?.Name);

            SelectedItem = null;

            if (!Connected)
            {
                Util.Toast(LocalizationResourceManager.Instance["ToastNotConnected"], 2500, false);
            }

            await StopBluetoothScanAsync();
            WeakReferenceMessenger.Default.Send("DisconnectMessage");
            Services.MessageService.BLELogger.Reset();

        }

        /// <summary>
        /// Updates only the display state of ConnectedItem (not connected, RSSI 0, status text);
        /// the reference itself is kept.
        /// </summary>
        public void SetDisconnected(string statusMessage)
        {
            Log.Debug("Disconnecting with status= " + statusMessage);

            SelectedItem = null;

            if (null != ConnectedItem)
            {
                ConnectedItem.IsConnected = false;
                ConnectedItem.SignalRssi = 0;
                ConnectedItem.StatusValue = statusMessage;
            }
        }

        /// <summary>
        /// Connect is called with its default auth of None, so it runs the authentication check
        /// again after the pre-checks.
        /// </summary>
        public async Task UserConnect(SearchDeviceItem item)
        {
            if (!await PreConnectChecks(item))
            {
                return;
            }
            await Connect(item);
        }

        /// <summary>
        /// Returns true only when Connect should follow. In order: stop scanning, require Bluetooth
        /// on, open the dashboard when the tapped device is already connected, refuse when another
        /// one is connected, send updater names to the firmware page, confirm old firmware on
        /// non-BMS devices, then check authentication.
        /// </summary>
        private async Task<bool> PreConnectChecks(SearchDeviceItem device)
        {
            // Stop bluetooth scan if needed
            await StopBluetoothScanAsync();

            var selectedDevice = device.Device ;

            if (!App.Ble.IsOn)
            {
                Util.Toast(LocalizationResourceManager.Instance["SearchBluetoothOffDescription"], 2500, false);
                return false;
            }
            if (Connected)
            {
                if (ConnectedItem?.Device.DeviceId == selectedDevice.DeviceId)
                {
                    Log.Debug("Connected and equal");
                    WeakReferenceMessenger.Default.Send("PushDashboardView");
                    return false;
                }
            }

            if (Connected)
            {
                Log.Debug("Already connected to " + ConnectedItem?.DeviceNameWithMac + ", cant connect to " + selectedDevice.DeviceId);
                Util.Toast(string.Format(LocalizationResourceManager.Instance["ToastAlreadyConnected"], ConnectedItem?.DeviceNameWithMac));
                return false;
            }

            if (BuildDef.AllowedUpdatersName.Contains(selectedDevice.DeviceName))
            {
                SelectedItem = null;
                ExecuteUpdateDisplay(device);
                return false;
            }

            // check for updateDevice
            var minVer = FirmwareVersionUtils.GetMinimumVersion(selectedDevice.DeviceName);
            if (!BtDeviceNames.IsBms(selectedDevice.DeviceName) &&
                device.FwVersion < minVer.Version)
            {
                var confirmeOpt = await UserDialogs.Instance.ConfirmAsync(
                    string.Format(LocalizationResourceManager.Instance["MinimumVersionAlert"],
                    selectedDevice.DeviceName ?? "", device.VersionValue ?? "", $"{minVer}"),
                    AppResources.PopupAlertTitle,
                    AppResources.PopupOkAction,
                    AppResources.PopupCancelAction
                    );
                if (!confirmeOpt)
                {
                    SelectedItem = null;
                    return false;
                }

            }

            var auth = await AuthHelper.AuthenticationCheck(selectedDevice);

            // With ForceAuth set, the check result is replaced by None, which sends every connect
            // through the authentication dialog below.
            auth = BuildConfig.Flags.ForceAuth ? Enums.Authentication.None : auth;
            
            MySettings.Default.AppMode = auth;

            // None, Error and TrialExpired open the authentication dialog with AuthCallback. If
            // the dialog returns None or Reserved the connect stops; any other result lets Connect
            // proceed.
            if (auth == Enums.Authentication.None ||
                auth == Enums.Authentication.Error ||
                auth == Enums.Authentication.TrialExpired)
            {
                auth = await AuthHelper.AuthDialog(selectedDevice, Navigation, auth, AuthCallback);
                if (auth == Enums.Authentication.None || auth == Enums.Authentication.Reserved)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called by the authentication dialog flow. It closes the modal on the main thread without
        /// waiting, shows a toast for None, WrongCode and OK, and for Error or OK stores the state
        /// on the last selected device (the second argument is true unless OK), reloads the name
        /// cache, waits 500 ms and connects. Other results clear the selection.
        /// </summary>
        private async void AuthCallback(Enums.Authentication status)
        {
            Util.sendInfoLogMessage($@"{TAG} AuthCallback status={status} {_previouslySelectedItem}");
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopModalAsync(animated: true);
            });
            switch (status)
            {
                case Enums.Authentication.None:
                    Util.ToastAlert(LocalizationResourceManager.Instance["RegistrationRequired"]);
                    break;
                case Enums.Authentication.WrongCode:
                    Util.ToastAlert(LocalizationResourceManager.Instance["PromptRegistrationWithCodeFail"]);
                    break;
                case Enums.Authentication.OK:
                    Util.Toast(LocalizationResourceManager.Instance["ToastRegistrationSuccess"], 2500, false);
                    break;
            }

            if (status == Enums.Authentication.Error || status == Enums.Authentication.OK)
            {
                MySettings.Default.AppMode = status;
                App.DB_Settings.AuthenticateDevice(_previouslySelectedItem.Device, status != Enums.Authentication.OK);
                MySettings.Default.DevicesName = App.DB_Settings?.GetDevicesNames();
                if (_previouslySelectedItem != null)
                {
                    await Task.Delay(500);
                    
                    await Connect(_previouslySelectedItem);
                }

            }
            else
            {
                SelectedItem = null;
            }
        }

 

        /// <summary>
        /// Stops scanning and stores the device as SelectedDevice, then resolves auth when none was
        /// passed. None stops, TrialExpired shows an alert and stops, and Error asks the user to
        /// continue in trial. Otherwise it resets the BLE logger and broadcasts "Connect"; no
        /// connection is opened in this method.
        /// </summary>
        public async Task Connect(SearchDeviceItem device, Enums.Authentication auth = Enums.Authentication.None)
        {
            Log.Debug($@"{TAG} Connecting to {device?.Device}");
            // Stop bluetooth scan if needed
            await StopBluetoothScanAsync();

            
            var selectedDevice = device.Device;
            // Stored before any auth check, so an aborted attempt still leaves it set; the
            // reconnect after an update matches advertised ids against it.
            MySettings.Default.SelectedDevice = selectedDevice;
            

            if (auth==Enums.Authentication.None)
            {
                
                auth = await AuthHelper.AuthenticationCheck(selectedDevice);
                MySettings.Default.AppMode = auth;
                
            }
            Log.Debug($@"Connect auth={auth}");

            if (auth == Enums.Authentication.None)
            {
                SelectedItem = null;
                return;
            }

            if (auth == Enums.Authentication.TrialExpired)
            {
                Util.sendInfoLogMessage(@"Device trial expired");
                await UserDialogs.Instance.AlertAsync(
                    LocalizationResourceManager.Instance["PromptTrialExpired"],
                    LocalizationResourceManager.Instance["PopupWarningTitle"],
                    LocalizationResourceManager.Instance["PopupOkAction"]
                    );
                SelectedItem = null;
                return;
            }

            if (auth == Enums.Authentication.Error)
            {
                Util.sendInfoLogMessage(@"Device connecting in trial");
                if (!await UserDialogs.Instance.ConfirmAsync(
                    LocalizationResourceManager.Instance["PromptTrialWarning"],
                    LocalizationResourceManager.Instance["PopupWarningTitle"],
                    LocalizationResourceManager.Instance["PopupOkAction"],
                    LocalizationResourceManager.Instance["PopupCancelAction"]
                    ))
                {
                    SelectedItem = null;
                    return;
                }
            }

            Log.Debug($@"Send Connect {TAG_ID}");
            Services.MessageService.BLELogger.Reset();

            WeakReferenceMessenger.Default.Send("Connect");
        }
    }
}
