// Device side of the Plugin.BLE stand-in (not part of the real package): the phone's radio (SimulatedRadio)
// and the peripherals in this process that it can find, connect to, write to and hear from.
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Simulation
{
    public class GattCharacteristic
    {
        public GattCharacteristic(Guid id, bool canWrite, bool canNotify)
        {
            Id = id;
            CanWrite = canWrite;
            CanNotify = canNotify;
        }
        public Guid Id { get; }
        public bool CanWrite { get; }
        public bool CanNotify { get; }
    }

    public class GattService
    {
        public GattService(Guid id, string name, params GattCharacteristic[] characteristics)
        {
            Id = id;
            Name = name;
            Characteristics = characteristics;
        }
        public Guid Id { get; }
        public string Name { get; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    /// <summary>
    /// A BLE peripheral living in this process. While Available and not connected it advertises Name,
    /// Rssi and AdvertisementRecords to scans; a connection exposes Services. The app's writes arrive in
    /// OnWrite; Notify sends bytes back on a characteristic the app listens to.
    /// </summary>
    public abstract class SimulatedPeripheral
    {
        protected SimulatedPeripheral(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Rssi { get; set; } = -60;
        /// <summary>Largest MTU the peripheral agrees to in RequestMtuAsync.</summary>
        public int Mtu { get; set; } = 247;
        /// <summary>Powered and in range: it advertises and accepts connections.</summary>
        public bool Available { get; set; } = true;
        public List<AdvertisementRecord> AdvertisementRecords { get; } = new List<AdvertisementRecord>();
        public List<GattService> Services { get; } = new List<GattService>();

        internal Device Link;
        public bool IsConnected => Link != null;

        public virtual void OnConnected() { }
        public virtual void OnDisconnected() { }
        /// <summary>The app wrote data to a characteristic (on the app's thread, before WriteAsync completes).</summary>
        public abstract void OnWrite(Guid serviceId, Guid characteristicId, byte[] data);

        /// <summary>
        /// Sends data to the app on a characteristic: its Value is set and ValueUpdated raised, one
        /// notification at a time. False when not connected or the app has not started updates.
        /// </summary>
        public bool Notify(Guid characteristicId, byte[] data) => Link?.Notify(characteristicId, data) ?? false;

        /// <summary>Breaks the link as a radio failure would: the adapter raises DeviceConnectionLost.</summary>
        public void DropLink(string errorMessage = "Connection lost") => SimulatedRadio.Adapter.Lose(this, errorMessage);
    }

    public static class SimulatedRadio
    {
        static readonly List<SimulatedPeripheral> peripherals = new List<SimulatedPeripheral>();
        internal static readonly BluetoothLE Ble = new BluetoothLE();
        internal static Adapter Adapter => Ble.Impl;

        /// <summary>Multiplies the adapter's waits (scan length, advertising interval, connect timeout); tests lower it.</summary>
        public static double TimeScale { get; set; } = 1;

        public static IReadOnlyList<SimulatedPeripheral> Peripherals { get { lock (peripherals) return peripherals.ToList(); } }

        public static void Register(SimulatedPeripheral peripheral)
        {
            lock (peripherals)
            {
                if (!peripherals.Contains(peripheral))
                    peripherals.Add(peripheral);
            }
        }

        /// <summary>Removes the peripheral; a live link to it is lost.</summary>
        public static void Unregister(SimulatedPeripheral peripheral)
        {
            lock (peripherals)
                peripherals.Remove(peripheral);
            peripheral.DropLink("Device gone");
        }

        /// <summary>Switches the phone's Bluetooth on or off (StateChanged); off loses every link.</summary>
        public static void SetState(BluetoothState state) => Ble.SetState(state);

        internal static int Scaled(int ms) => (int)Math.Max(1, ms * TimeScale);
    }
}
