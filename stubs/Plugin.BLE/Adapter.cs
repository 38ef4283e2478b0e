// Stand-in for Plugin.BLE's adapter and GATT objects: scans, connects, writes and notifies over the
// in-process peripherals registered with SimulatedRadio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Simulation;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current => SimulatedRadio.Ble;
    }

    class BluetoothLE : IBluetoothLE
    {
        internal readonly Adapter Impl = new Adapter();
        public BluetoothState State { get; private set; } = BluetoothState.On;
        public bool IsOn => State == BluetoothState.On;
        public IAdapter Adapter => Impl;
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        internal void SetState(BluetoothState state)
        {
            var old = State;
            if (old == state)
                return;
            if (state == BluetoothState.Off)
            {
                Impl.StopScanningForDevicesAsync();
                foreach (var device in Impl.ConnectedDevices.Cast<Device>())
                    Impl.Lose(device.Peripheral, "Bluetooth turned off");
            }
            State = state;
            StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, state));
        }
    }

    class Adapter : IAdapter
    {
        readonly Dictionary<SimulatedPeripheral, Device> devices = new Dictionary<SimulatedPeripheral, Device>();
        readonly List<IDevice> connected = new List<IDevice>();
        CancellationTokenSource scanCancel;

        public event EventHandler<DeviceEventArgs> DeviceAdvertised;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public bool IsScanning { get; private set; }
        public ScanMode ScanMode { get; set; } = ScanMode.Balanced;
        public int ScanTimeout { get; set; } = 10000;
        public IReadOnlyList<IDevice> ConnectedDevices { get { lock (connected) return connected.ToList(); } }

        Device DeviceFor(SimulatedPeripheral peripheral)
        {
            lock (devices)
            {
                if (!devices.TryGetValue(peripheral, out var device))
                    devices[peripheral] = device = new Device(peripheral);
                return device;
            }
        }

        public async Task StartScanningForDevicesAsync(Func<IDevice, bool> deviceFilter = null, CancellationToken cancellationToken = default)
        {
            if (IsScanning)
                return;
            IsScanning = true;
            scanCancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = scanCancel.Token;
            var end = DateTime.UtcNow.AddMilliseconds(SimulatedRadio.Scaled(ScanTimeout));
            try
            {
                // Every advertising peripheral is heard about once per advertising interval (1 s).
                while (!token.IsCancellationRequested && DateTime.UtcNow < end)
                {
                    foreach (var peripheral in SimulatedRadio.Peripherals.Where(p => p.Available && !p.IsConnected && SimulatedRadio.Ble.IsOn))
                    {
                        var device = DeviceFor(peripheral);
                        if (token.IsCancellationRequested)
                            break;
                        if (deviceFilter == null || deviceFilter(device))
                            DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = device });
                    }
                    var left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left > 0)
                        await Task.Delay(Math.Min(left, SimulatedRadio.Scaled(1000)), token).ContinueWith(t => { });
                }
            }
            finally
            {
                IsScanning = false;
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            scanCancel?.Cancel();
            return Task.CompletedTask;
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var peripheral = SimulatedRadio.Peripherals.FirstOrDefault(p => p.Id == deviceGuid);
            if (peripheral == null || !peripheral.Available || !SimulatedRadio.Ble.IsOn)
            {
                // Like a radio, it keeps trying until the caller gives up or the link times out.
                await Task.Delay(SimulatedRadio.Scaled(30000), cancellationToken).ContinueWith(t => { });
                throw new DeviceConnectionException(deviceGuid, peripheral?.Name, "Could not connect to the device");
            }
            var device = DeviceFor(peripheral);
            if (device.State == DeviceState.Connected)
                return device;
            device.State = DeviceState.Connecting;
            await Task.Yield();
            device.Open();
            lock (connected)
                connected.Add(device);
            peripheral.OnConnected();
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return device;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (Close(device as Device))
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        internal void Lose(SimulatedPeripheral peripheral, string errorMessage)
        {
            var device = DeviceFor(peripheral);
            if (Close(device))
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = errorMessage });
        }

        bool Close(Device device)
        {
            lock (connected)
            {
                if (device == null || !connected.Remove(device))
                    return false;
            }
            device.Close();
            device.Peripheral.OnDisconnected();
            return true;
        }
    }

    class Device : IDevice
    {
        internal readonly SimulatedPeripheral Peripheral;
        List<Service> services = new List<Service>();

        public Device(SimulatedPeripheral peripheral) { Peripheral = peripheral; }

        public Guid Id => Peripheral.Id;
        public string Name => Peripheral.Name;
        public int Rssi => Peripheral.Rssi;
        public DeviceState State { get; internal set; }
        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords => Peripheral.AdvertisementRecords.ToList();

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IReadOnlyList<IService>>(services.ToList());

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default) =>
            Task.FromResult<IService>(services.FirstOrDefault(s => s.Id == id));

        public Task<int> RequestMtuAsync(int requestValue, CancellationToken cancellationToken = default)
        {
            if (State != DeviceState.Connected)
                return Task.FromException<int>(new InvalidOperationException("Device is not connected"));
            return Task.FromResult(Math.Min(requestValue, Peripheral.Mtu));
        }

        // A new connection gets new GATT objects, as after a real service discovery.
        internal void Open()
        {
            services = Peripheral.Services.Select(s => new Service(this, s)).ToList();
            State = DeviceState.Connected;
            Peripheral.Link = this;
        }

        internal void Close()
        {
            foreach (var c in services.SelectMany(s => s.Characteristics))
                c.Updating = false;
            services = new List<Service>();
            State = DeviceState.Disconnected;
            Peripheral.Link = null;
        }

        internal bool Notify(Guid characteristicId, byte[] data) =>
            services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Id == characteristicId)?.Notify(data) ?? false;

        public override string ToString() => Name;
    }

    class Service : IService
    {
        readonly GattService gatt;
        internal readonly List<Characteristic> Characteristics;

        public Service(Device device, GattService gatt)
        {
            this.gatt = gatt;
            Characteristics = gatt.Characteristics.Select(c => new Characteristic(device, this, c)).ToList();
        }

        public Guid Id => gatt.Id;
        public string Name => gatt.Name ?? "Unknown Service";

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id) =>
            Task.FromResult<ICharacteristic>(Characteristics.FirstOrDefault(c => c.Id == id));

        public override string ToString() => $"{Name} {Id}";
    }

    class Characteristic : ICharacteristic
    {
        readonly Device device;
        readonly Service service;
        readonly GattCharacteristic gatt;
        readonly object notifying = new object();
        internal bool Updating;

        public Characteristic(Device device, Service service, GattCharacteristic gatt)
        {
            this.device = device;
            this.service = service;
            this.gatt = gatt;
        }

        public Guid Id => gatt.Id;
        public byte[] Value { get; private set; } = new byte[0];
        public bool CanWrite => gatt.CanWrite;
        public CharacteristicWriteType WriteType { get; set; }
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!CanWrite)
                    throw new InvalidOperationException("Characteristic does not support write");
                if (device.State != DeviceState.Connected)
                    throw new InvalidOperationException("Device is not connected");
                device.Peripheral.OnWrite(service.Id, Id, data.ToArray());
                return Task.FromResult(0);
            }
            catch (Exception e)
            {
                return Task.FromException<int>(e);
            }
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            if (!gatt.CanNotify)
                return Task.FromException(new InvalidOperationException("Characteristic does not support updates"));
            if (device.State != DeviceState.Connected)
                return Task.FromException(new InvalidOperationException("Device is not connected"));
            Updating = true;
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
        {
            Updating = false;
            return Task.CompletedTask;
        }

        internal bool Notify(byte[] data)
        {
            lock (notifying)
            {
                if (!Updating)
                    return false;
                Value = data.ToArray();
                ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                return true;
            }
        }

        public override string ToString() => Id.ToString();
    }
}
