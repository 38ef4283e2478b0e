// device stand-in for the e-bike display: the display's firmware as a plain class. Write chunks go in,
// notification chunks come out; it holds the registers, answers reads, applies writes and forwards
// pass-through frames to the motor controller stand-in. No Bluetooth types here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BikeDisplay
{
    public partial class DisplaySimulator
    {
        public const byte ReadCommand = 0x22, WriteCommand = 0x2E, RestartCommand = 0x10, UartPassThrough = 0x34, CanPassThrough = 0x35;
        public const byte SettingsId = 0x29, OldSettingsId = 0x05, IdentityId = 0x12, StatsId = 0x0B, LiveV04Id = 0x3A, LiveV01Id = 0x01;

        /// <summary>Data length of each stored register (its read reply is 4 bytes longer).</summary>
        public static readonly IReadOnlyDictionary<byte, int> RegisterLengths = new Dictionary<byte, int>
        {
            { 0x02, 22 }, { 0x08, 18 }, { 0x09, 26 }, { 0x0F, 2 }, { 0x11, 106 }, { 0x19, 1 }, { 0x1A, 11 }, { 0x1B, 11 },
            { 0x1C, 15 }, { 0x1D, 5 }, { 0x1E, 2 }, { 0x1F, 12 }, { 0x27, 53 }, { 0x29, 30 }, { 0x34, 2 }, { 0x35, 64 },
            { 0x36, 64 }, { 0x38, 20 }, { 0x39, 20 }, { 0x3E, 2 }, { 0x44, 40 }, { 0x45, 79 }, { 0x46, 80 }, { 0x47, 20 },
            { 0x48, 48 }, { 0x50, 1 }, { 0x52, 5 }, { 0x53, 4 },
        };

        readonly object sync = new object();
        readonly List<byte> rx = new List<byte>();
        DateTime lastChunk;
        readonly Dictionary<byte, byte[]> registers = new Dictionary<byte, byte[]>();

        /// <summary>
        /// registers: the factory contents (ids of RegisterLengths, the Egg lists 0x42/0x43 and the statistics 0x0B);
        /// a missing register starts as zeros.
        /// </summary>
        public DisplaySimulator(byte[] mac, ushort firmwareVersion, IDictionary<byte, byte[]> initialRegisters = null)
        {
            Mac = mac.ToArray();
            FirmwareVersion = firmwareVersion;
            foreach (var register in RegisterLengths)
                registers[register.Key] = new byte[register.Value];
            if (initialRegisters != null)
                foreach (var register in initialRegisters)
                    registers[register.Key] = register.Value.ToArray();
            LoadStats(registers.TryGetValue(StatsId, out var stats) ? stats : new byte[50]);
            registers.Remove(StatsId);
            clockStart = DateTime.UtcNow;
        }

        public byte[] Mac { get; }
        public ushort FirmwareVersion { get; set; }
        /// <summary>Largest write the app makes at once (its BLE_MTU), and the size of the notifications sent back.</summary>
        public int ChunkSize { get; set; } = 20;
        /// <summary>Motor controllers behind the pass-through; which one answers follows the protocol in the settings (byte 8 of 0x29).</summary>
        public BafangUartController Bafang { get; set; }
        public AsiModbusController Asi { get; set; }
        public EggProtocolController Egg { get; set; }
        public CanBafangController CanBafang { get; set; }

        /// <summary>Status byte of the write acks (0 = done); a test sets it to make writes fail.</summary>
        public byte WriteStatus { get; set; }
        /// <summary>The next replies get a wrong last byte (a broken CRC or checksum).</summary>
        public int CorruptReplies { get; set; }
        public int DroppedFrames { get; private set; }

        /// <summary>Last app identity written (0x18) and its 2-bit app mode; the display checks nothing.</summary>
        public byte[] AppIdentity { get; private set; }
        public int? AppMode => AppIdentity?.Length > 6 ? AppIdentity[6] & 0x03 : (int?)null;
        public DateTime? DisplayTime { get; private set; }
        public bool Restricted { get; private set; }

        /// <summary>Raised after the ack of a restart request (10 01 normal, 10 03 bootloader); the argument is true for the bootloader.</summary>
        public event Action<bool> RestartRequested;
        /// <summary>Every complete frame with its reply (null when none was sent).</summary>
        public event Action<byte[], byte[]> FrameHandled;

        public byte[] GetRegister(byte id)
        {
            lock (sync)
                return ReadRegister(id);
        }

        public void SetRegister(byte id, byte[] data)
        {
            lock (sync)
                WriteRegister(id, data.ToArray());
        }

        /// <summary>Takes one write of the app; returns the notifications to send back, in order.</summary>
        public IList<byte[]> Receive(byte[] chunk)
        {
            var notifications = new List<byte[]>();
            var handled = new List<(byte[], byte[])>();
            lock (sync)
            {
                // Bytes of an unfinished frame are dropped when the link stays quiet too long, as a serial receiver does.
                var now = DateTime.UtcNow;
                if (now - lastChunk > TimeSpan.FromMilliseconds(300))
                    rx.Clear();
                lastChunk = now;
                rx.AddRange(chunk);
                // The app writes a frame in chunks of ChunkSize with nothing between them, so a shorter chunk ends a frame.
                bool endOfWrite = chunk.Length < ChunkSize;
                while (rx.Count > 0)
                {
                    int length = ExpectedLength();
                    int take;
                    if (length > 0 && rx.Count >= length)
                        take = length;
                    else if (endOfWrite || (length < 0 && Crc.CcittMatches(rx)))
                        take = rx.Count;
                    else
                        break;
                    var frame = rx.GetRange(0, take).ToArray();
                    rx.RemoveRange(0, take);
                    var reply = Handle(frame);
                    if (reply != null && CorruptReplies > 0)
                    {
                        CorruptReplies--;
                        reply[reply.Length - 1] ^= 0xFF;
                    }
                    handled.Add((frame, reply));
                    if (reply != null)
                        for (int i = 0; i < reply.Length; i += ChunkSize)
                            notifications.Add(reply.Skip(i).Take(ChunkSize).ToArray());
                }
                if (rx.Count > 4096)
                    rx.Clear();
            }
            foreach (var (frame, reply) in handled)
            {
                FrameHandled?.Invoke(frame, reply);
                if (frame[0] == RestartCommand && reply != null)
                    RestartRequested?.Invoke(frame[1] == 0x03);
            }
            return notifications;
        }

        /// <summary>Frame length known from its first bytes, or -1 when only the CRC can tell (writes, whose length depends on the id).</summary>
        int ExpectedLength()
        {
            switch (rx[0])
            {
                case ReadCommand:
                case RestartCommand:
                    return 4;
                case UartPassThrough:
                case CanPassThrough:
                    return rx.Count >= 2 ? 3 + rx[1] + 2 : -1;
                default:
                    return -1;
            }
        }

        byte[] Handle(byte[] frame)
        {
            if (!Crc.CcittMatches(frame))
            {
                DroppedFrames++;
                return null;
            }
            var body = frame.Take(frame.Length - 2).ToArray();
            switch (body[0])
            {
                case ReadCommand when body.Length == 2:
                    var data = ReadRegister(body[1]);
                    return data == null ? null : Crc.WithCcitt(new byte[] { 0x00, body[1] }.Concat(data).ToArray());
                case WriteCommand when body.Length >= 2:
                    WriteRegister(body[1], body.Skip(2).ToArray());
                    return Crc.WithCcitt(new byte[] { WriteStatus, body[1] });
                case RestartCommand when body.Length == 2 && (body[1] == 0x01 || body[1] == 0x03):
                    return Crc.WithCcitt(new byte[] { 0x00, body[1] });
                case UartPassThrough when body.Length >= 3:
                    return Controller()?.Handle(body.Skip(3).ToArray());
                case CanPassThrough when body.Length >= 3 && Settings[8] == 17:
                    return CanBafang?.Handle(body.Skip(3).ToArray());
                default:
                    // CAN pass-through with another protocol set: no CAN controller is attached, so the bus stays silent.
                    return null;
            }
        }

        /// <summary>The controller attached for the protocol set in the display settings.</summary>
        IMotorController Controller()
        {
            switch (Settings[8])
            {
                case 1: case 4: case 240:
                    return Bafang;
                case 9: case 10: case 11:
                    return Asi;
                case 12: case 13:
                    return Egg;
                default:
                    return null;
            }
        }

        byte[] Settings => registers[SettingsId];

        byte[] ReadRegister(byte id)
        {
            switch (id)
            {
                case IdentityId:
                    return Mac.Concat(new byte[] { (byte)((FirmwareVersion - 20000) / 100), (byte)(FirmwareVersion % 100), 1, 0 }).ToArray();
                case LiveV04Id:
                    return LiveV04();
                case LiveV01Id:
                    return LiveV01();
                case StatsId:
                    return Stats();
                case OldSettingsId:
                    return Settings.ToArray();
                default:
                    return registers.TryGetValue(id, out var data) ? data.ToArray() : null;
            }
        }

        void WriteRegister(byte id, byte[] data)
        {
            byte value = data.Length > 0 ? data[0] : (byte)0;
            switch (id)
            {
                case 0x04:
                    ApplyAppStatus(data);
                    break;
                case 0x0A:
                    if (data.Length >= 6)
                        DisplayTime = new DateTime(2000 + data[0], Math.Clamp((int)data[1], 1, 12), Math.Clamp((int)data[2], 1, 28), data[3] % 24, data[4] % 60, data[5] % 60);
                    break;
                case 0x10:
                    ResetBattery(value);
                    break;
                case 0x14:
                    ResetTrip();
                    break;
                case 0x18:
                    AppIdentity = data;
                    break;
                case 0x21:
                    SetMode(value);
                    break;
                case 0x22:
                    ChangeLevel(value);
                    break;
                case 0x24:
                    Light = value != 0;
                    break;
                case 0x25:
                    Lock = value != 0;
                    break;
                case 0x28:
                    Restricted = value == 0;
                    break;
                case 0x3F:
                    ResetOdo();
                    break;
                case OldSettingsId:
                    registers[SettingsId] = data;
                    break;
                case StatsId:
                    if (data.Length >= 50)
                    {
                        Advance();
                        LoadStats(data);
                    }
                    break;
                default:
                    registers[id] = data;
                    break;
            }
        }
    }
}
