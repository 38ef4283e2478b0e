// device stand-in for the e-bike display: the display as a peripheral of the Plugin.BLE stand-in. It
// advertises (name, 128-bit service UUID, MAC and firmware version), serves the display GATT service and
// passes the app's writes to DisplaySimulator; after a restart to the bootloader it comes back as the
// updater (secure DFU service) under MAC+1 until the update session ends.
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Simulation;

namespace BikeDisplay
{
    public class BikeDisplayStandIn : SimulatedPeripheral
    {
        public static readonly Guid DisplayService = new Guid("e7be0001-daae-bbb7-e711-a8dbea57019a");
        public static readonly Guid DisplayWrite = new Guid("e7be0e02-daae-bbb7-e711-a8dbea57019a");
        public static readonly Guid DisplayNotify = new Guid("e7be0e03-daae-bbb7-e711-a8dbea57019a");
        public static readonly Guid DfuService = new Guid("0000fe59-0000-1000-8000-00805f9b34fb");
        public static readonly Guid DfuControlPoint = new Guid("8ec90001-f315-4f60-9fb8-838830daea50");
        public static readonly Guid DfuPacket = new Guid("8ec90002-f315-4f60-9fb8-838830daea50");

        public static readonly byte[] DefaultMac = { 0xC0, 0xFF, 0xEE, 0x00, 0x00, 0x01 };
        /// <summary>v2.7.81: at or above every firmware gate of the app (0x29 settings, 0x3A live data, app events).</summary>
        public const ushort DefaultFirmwareVersion = 20781;

        bool restartPending, restartToBootloader;

        public BikeDisplayStandIn(DisplaySimulator display, string displayName, string updaterName) : base(IdFor(display.Mac), displayName)
        {
            Display = display;
            DisplayName = displayName;
            UpdaterName = updaterName;
            Display.RestartRequested += OnRestartRequested;
            ShowAsDisplay();
        }

        /// <summary>
        /// Creates the display with the app's factory defaults and registers it with the simulated radio, so that a
        /// scan finds it. Used by the launcher and by tests.
        /// </summary>
        public static BikeDisplayStandIn Register(byte[] mac = null, ushort firmwareVersion = DefaultFirmwareVersion)
        {
            var display = new BikeDisplayStandIn(AppDefaults.CreateDisplay(mac ?? DefaultMac, firmwareVersion), AppDefaults.DisplayName, AppDefaults.UpdaterName);
            SimulatedRadio.Register(display);
            return display;
        }

        public DisplaySimulator Display { get; }
        public string DisplayName { get; }
        public string UpdaterName { get; }
        /// <summary>The bootloader while in updater mode, else null.</summary>
        public DfuTarget Updater { get; private set; }
        public bool InUpdaterMode => Updater != null;
        /// <summary>Fault injection for the next update: the bootloader receives every packet with a flipped bit.</summary>
        public bool CorruptFirmwareData { get; set; }
        public int FirmwareUpdates { get; private set; }
        public byte[] LastFirmware { get; private set; }

        public void Unregister() => SimulatedRadio.Unregister(this);

        /// <summary>The next count replies go out with a broken CRC (the app sees a wrong-CRC frame).</summary>
        public void CorruptNextReplies(int count = 1) => Display.CorruptReplies += count;

        public override void OnConnected()
        {
            if (!InUpdaterMode)
                Display.OnConnected();
        }

        public override void OnDisconnected()
        {
            if (restartPending)
            {
                restartPending = false;
                if (restartToBootloader)
                    ShowAsUpdater();
            }
            else if (InUpdaterMode)
            {
                // The bootloader starts the application once the update session is over.
                if (Updater.Completed)
                {
                    FirmwareUpdates++;
                    LastFirmware = Updater.Firmware;
                }
                ShowAsDisplay();
            }
        }

        public override void OnWrite(Guid serviceId, Guid characteristicId, byte[] data)
        {
            if (InUpdaterMode)
            {
                if (characteristicId == DfuControlPoint)
                {
                    var reply = Updater.Control(data);
                    if (reply != null)
                        Notify(DfuControlPoint, reply);
                }
                else if (characteristicId == DfuPacket)
                    Updater.Packet(data);
                return;
            }
            if (characteristicId != DisplayWrite)
                return;
            foreach (var chunk in Display.Receive(data))
                Notify(DisplayNotify, chunk);
        }

        void OnRestartRequested(bool bootloader)
        {
            restartPending = true;
            restartToBootloader = bootloader;
            // The display restarts a moment after its ack; the app usually disconnects first.
            Task.Delay(TimeSpan.FromMilliseconds(2000 * SimulatedRadio.TimeScale)).ContinueWith(t =>
            {
                if (restartPending && IsConnected)
                    DropLink("Display restarting");
            });
        }

        void ShowAsDisplay()
        {
            Available = false;
            Updater = null;
            Id = IdFor(Display.Mac);
            Name = DisplayName;
            AdvertisementRecords.Clear();
            AdvertisementRecords.Add(new AdvertisementRecord(AdvertisementRecordType.CompleteLocalName, Encoding.UTF8.GetBytes(DisplayName)));
            // Service UUID in display order, as Plugin.BLE hands it over on Android.
            AdvertisementRecords.Add(new AdvertisementRecord(AdvertisementRecordType.UuidsComplete128Bit, GuidBytes(DisplayService)));
            AdvertisementRecords.Add(new AdvertisementRecord(AdvertisementRecordType.ManufacturerSpecificData,
                Display.Mac.Concat(BitConverter.GetBytes(Display.FirmwareVersion)).ToArray()));
            Services.Clear();
            Services.Add(new GattService(DisplayService, "SydeLio display",
                new GattCharacteristic(DisplayWrite, canWrite: true, canNotify: false),
                new GattCharacteristic(DisplayNotify, canWrite: false, canNotify: true)));
            Available = true;
        }

        void ShowAsUpdater()
        {
            Available = false;
            Updater = new DfuTarget { CorruptData = CorruptFirmwareData };
            var mac = Display.Mac.ToArray();
            mac[5]++;
            Id = IdFor(mac);
            Name = UpdaterName;
            AdvertisementRecords.Clear();
            AdvertisementRecords.Add(new AdvertisementRecord(AdvertisementRecordType.CompleteLocalName, Encoding.UTF8.GetBytes(UpdaterName)));
            AdvertisementRecords.Add(new AdvertisementRecord(AdvertisementRecordType.UuidsIncomple16Bit, new byte[] { 0xFE, 0x59 }));
            AdvertisementRecords.Add(new AdvertisementRecord(AdvertisementRecordType.UuidsComplete16Bit, new byte[] { 0xFE, 0x59 }));
            Services.Clear();
            Services.Add(new GattService(DfuService, "Secure DFU",
                new GattCharacteristic(DfuControlPoint, canWrite: true, canNotify: true),
                new GattCharacteristic(DfuPacket, canWrite: true, canNotify: false)));
            Available = true;
        }

        /// <summary>Plugin.BLE's Android device id: zeros followed by the MAC.</summary>
        static Guid IdFor(byte[] mac) => new Guid("00000000-0000-0000-0000-" + string.Concat(mac.Select(b => b.ToString("x2"))));

        static byte[] GuidBytes(Guid guid) => Enumerable.Range(0, 16).Select(i => Convert.ToByte(guid.ToString("N").Substring(2 * i, 2), 16)).ToArray();
    }
}
