/*
 * Presents one device in a search list by wrapping a DeviceDB built from a scanned BLE device, an
 * authenticated record or a stored entry. Firmware version and given name are copied both ways
 * between this item and the wrapped Device, so each side fills in what the other lacks. Signal,
 * status and version texts are derived from localized resources, and every status assignment
 * recomputes TypeColor. Device must be assigned before the other setters run, because most of them
 * and the visibility getters read it. Later advertising updates refresh the RSSI, any nonzero
 * version and the name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using SydeLio.ViewModels;
using Plugin.BLE.Abstractions.Contracts;

namespace SydeLio
{
    public class SearchDeviceItem : SimpleBaseViewModel
    {
        /// <summary>
        /// Starts with the Default entry of the shared search-list colour table until a status
        /// update picks another.
        /// </summary>
        private TypeColorModel _typeColor = Defs.SearchListTypeColors.GetValueOrDefault(SearchListColorTypes.Default);

        /// <summary>
        /// These values are upper bounds on the RSSI magnitude. GetSignalLevel compares Math.Abs of
        /// the reading against them in order, and 0 means there is no reading.
        /// </summary>
        private enum SignalLevels
        {
            NotInRange = 0,
            Excellent = 70,
            Good = 85,
            Fair = 100,
            Poor = 120
        }

        private enum Statuses
        {
            Connected,
            Disconnected,
            ConnectionLost
        }

        /// <summary>
        /// Public field behind Device. Writing it directly skips the firmware version
        /// reconciliation and the status refresh that the property setter performs.
        /// </summary>
        public DeviceDB _device;
        private string _deviceGivenName = "";
        private int _signalRssi;
        private ushort _fwVersion;

        private bool _isConnected;
        private string _statusValue = "";

        private bool _isAutoConnect;
        private string _itemBackgroundColor = Util.GetResourceColor("TripListItemColorLight");

        public string AutoConnectStr => IsAutoConnect ? LocalizationResourceManager.Instance["StartupConnection"] : "";

        /// <summary>
        /// The ?? fallback hands bindings an empty string whenever the looked-up text is null.
        /// </summary>
        public string SignalLevelValue => GetSignalLevel(SignalRssi) ?? "";

        /// <summary>
        /// Shows the raw reading, so an RSSI of -72 renders as "Signal (-72 db)".
        /// </summary>
        public string SignalLevelLabel => $"Signal ({SignalRssi} db)";

        public string VersionValue => $"{new VersionModel(FwVersion)}";

        public string DeviceNameWithMac => Device?.NameWithMac ?? "";

        public string LogName => DeviceGivenName + " - " + DeviceNameWithMac;

        public string StatusLabel => LocalizationResourceManager.Instance["Status"];

        public string VersionLabel => LocalizationResourceManager.Instance["Version"];

        public TypeColorModel TypeColor { get => _typeColor; set => SetProperty(ref _typeColor, value); }


        public DeviceDB Device
        {
            get => _device;
            set
            {
                // A null device is ignored, and the previous one stays in place.
                if (value == null) return;

                // Whichever side holds 0 takes the other's nonzero version. For example, an
                // incoming record with 0 while the item knows 0x0102 is given 0x0102. When both
                // are nonzero, neither branch runs, and the item and the new Device each keep
                // their own value.
                if (value.FwVersion == 0 && FwVersion != 0)
                {
                    Utils.Log.Debug($"SetDevice FW versions: {value.FwVersion} - {FwVersion}");
                    value.FwVersion = FwVersion;
                }
                else if (FwVersion == 0 && value.FwVersion != 0)
                {
                    Utils.Log.Debug($"SetDevice FW versions: {value.FwVersion} - {FwVersion}");
                    // This runs before the new device is stored. The FwVersion setter therefore
                    // writes to the previous Device, if there is one, not to value.
                    FwVersion = value.FwVersion;
                }
                SetProperty(ref _device, value);

                // Status is recomputed only after _device holds the new record, because GetSatus
                // reads its authentication and trial fields.
                StatusValue = GetSatus();
                // The DeviceGivenName setter ignores null or empty names, so a device without a
                // GivenName leaves the cached name unchanged.
                DeviceGivenName = Device.GivenName;
            }
        }

        public int SignalRssi
        {
            get => _signalRssi;
            set
            {
                // Only the two derived signal texts are notified. No change event is raised for
                // SignalRssi itself, and TypeColor is not recomputed here.
                if (value != _signalRssi)
                {
                    _signalRssi = value;
                    OnPropertyChanged(nameof(SignalLevelValue));
                    OnPropertyChanged(nameof(SignalLevelLabel));
                }
            }
        }

        public ushort FwVersion
        {
            get => _fwVersion;
            set
            {
                SetProperty(ref _fwVersion, value);
                // Zero is never pushed to the Device, so an unknown version cannot erase a stored
                // one.
                if (Device != null && value > 0)
                {
                    Device.FwVersion = value;
                }

                OnPropertyChanged(nameof(VersionValue));
            }
        }

        public string DeviceGivenName
        {
            // Falls back to the device's DeviceName while no given name is cached. It reads
            // Device, so a device must already be assigned.
            get => _deviceGivenName != "" ? _deviceGivenName : Device.DeviceName;
            set
            {
                // Null or empty input is dropped, which keeps both the cached name and
                // Device.GivenName as they were.
                if (value != null && value != "")
                {
                    SetProperty(ref _deviceGivenName, value);
                    Device.GivenName = value;
                }
            }
        }

        public string StatusValue
        {
            get => _statusValue;
            set
            {
                SetProperty(ref _statusValue, value);
                // Runs on every assignment, even when the text is unchanged, so the in-range
                // colour check also sees the current RSSI.
                UpdateTypeColor();
            }
        }

        /// <summary>
        /// Hidden when BtDeviceNames.IsBms or IsUpdater matches the device name. Nothing raises its
        /// change event automatically, so the constructor and UpdateDeviceName raise it.
        /// </summary>
        public bool IsVersionVisible => !BtDeviceNames.IsBms(Device.DeviceName) && !BtDeviceNames.IsUpdater(Device.DeviceName);

        public bool IsStatusVisible => !BtDeviceNames.IsUpdater(Device.DeviceName);


        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                SetProperty(ref _isConnected, value);
                StatusValue = GetSatus(); //Make update the label cen_list_status_value
            }
        }

        public string ItemBackgroundColor { get => _itemBackgroundColor; set => SetProperty(ref _itemBackgroundColor, value);}

        public bool IsAutoConnect
        {
            get => _isAutoConnect;
            set
            {
                SetProperty(ref _isAutoConnect, value);
                OnPropertyChanged(nameof(AutoConnectStr));
            }
        }

        /// <summary>
        /// Both convenience constructors wrap their source in a new DeviceDB and chain to the main
        /// constructor with isAutoConnect left false.
        /// </summary>
        public SearchDeviceItem(IDevice device) : this(new DeviceDB(device))
        {
        }

        public SearchDeviceItem(DeviceAuthenticatedDB device) : this(new DeviceDB(device))
        {
        }

        public SearchDeviceItem(DeviceDB device, bool isAutoConnect = false)
        {
            // Device is assigned first because the setters below, GetSatus and the visibility
            // getters all read it. A null device would be ignored here, and the next line would
            // then throw.
            Device = device;
            SignalRssi = device.Rssi;
            FwVersion = device.FwVersion;
            // This is a non-short-circuit OR on bools: auto-connect is on when either the stored
            // flag or the argument is true.
            IsAutoConnect = device.AutoConnect | isAutoConnect;
            // Repeats the status set from the Device setter now that SignalRssi is known. A
            // nonzero reading can now select the in-range colour, which the earlier call made with
            // RSSI 0 could not.
            StatusValue = GetSatus();
            OnPropertyChanged(nameof(IsVersionVisible));
            OnPropertyChanged(nameof(IsStatusVisible));
            OnPropertyChanged(nameof(DeviceNameWithMac));
        }

        public void UpdateDeviceName(string name)
        {
            // Does nothing without a device. Otherwise it writes the name into the record and
            // re-notifies every getter that reads DeviceName.
            if (Device == null) return;
            Device.DeviceName = name;
            OnPropertyChanged(nameof(DeviceNameWithMac));
            OnPropertyChanged(nameof(DeviceGivenName));
            OnPropertyChanged(nameof(IsVersionVisible));
            OnPropertyChanged(nameof(IsStatusVisible));
        }

        public void UpdateFromAdvertising(DeviceDB device)
        {
            SignalRssi = device.Rssi;
            // An advertisement carrying version 0 leaves the known version in place. RSSI and name
            // are always overwritten.
            if (device.FwVersion != 0)
            {
                FwVersion = device.FwVersion;
            }

            UpdateDeviceName(device.DeviceName);
        }

        private string GetSignalLevel(int signalLevel)
        {
            // Exactly 0 means not in range. Any other reading is checked by magnitude against 70,
            // 85 and 100 with strict less-than. For example, -72 gives 72, which fails the
            // Excellent test and passes Good; a magnitude of 100 or more is Poor.
            if (signalLevel == (int)SignalLevels.NotInRange)
            {
                return LocalizationResourceManager.Instance["SignalNotInRange"];
            }

            if (Math.Abs(signalLevel) < (int)SignalLevels.Excellent)
            {
                return LocalizationResourceManager.Instance["SignalExcellent"];
            }

            if (Math.Abs(signalLevel) < (int)SignalLevels.Good)
            {
                return LocalizationResourceManager.Instance["SignalGood"];
            }

            if (Math.Abs(signalLevel) < (int)SignalLevels.Fair)
            {
                return LocalizationResourceManager.Instance["SignalFair"];
            }

            return LocalizationResourceManager.Instance["SignalPoor"];
        }

        private string GetSatus()
        {
            // Checks apply in this order: connected, then authenticated, then no trial start
            // recorded, then the trial window.
            if (IsConnected)
            {
                return LocalizationResourceManager.Instance["StatusConnected"];
            }

            if (Device.IsAuthenticated)
            {
                return LocalizationResourceManager.Instance["StatusActivated"];
            }

            if (!Device.TrialInsertion.HasValue)
            {
                return LocalizationResourceManager.Instance["StatusNotActivated"];
            }

            // The status is in trial while TrialInsertion plus TRIAL_DAYS days is still later than
            // the current UTC time, compared by ticks. From that moment on it reads as expired.
            return Device.TrialInsertion.Value.AddDays(MySettings.TRIAL_DAYS).Ticks > DateTime.UtcNow.Ticks ? LocalizationResourceManager.Instance["StatusInTrial"] : LocalizationResourceManager.Instance["StatusTrialExpired"];
        }

        private void UpdateTypeColor()
        {
            // StatusValue is compared against the Languages.AppResources strings. Connection lost
            // and disconnected share one colour, and when no branch matches, TypeColor keeps its
            // previous value.
            if (StatusValue == Languages.AppResources.StatusConnected)
            {
                TypeColor = Defs.SearchListTypeColors.GetValueOrDefault(SearchListColorTypes.Connected);
            }
            else if (StatusValue == Languages.AppResources.StatusConnectionLost || StatusValue == Languages.AppResources.StatusDisconnected)
            {
                TypeColor = Defs.SearchListTypeColors.GetValueOrDefault(SearchListColorTypes.Disconnected);
            }
            else if (SignalRssi != 0)
            {
                TypeColor = Defs.SearchListTypeColors.GetValueOrDefault(SearchListColorTypes.InRage);
            }
        }
    }
}
