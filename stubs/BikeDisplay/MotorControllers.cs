// device stand-in for the e-bike display: the motor controllers behind its pass-through (0x34). They get the
// raw UART payload and answer with raw controller bytes, which the display sends back unwrapped.
using System.Collections.Generic;
using System.Linq;

namespace BikeDisplay
{
    public interface IMotorController
    {
        /// <summary>Raw reply to a pass-through payload, or null when the controller stays silent.</summary>
        byte[] Handle(byte[] payload);
    }

    /// <summary>
    /// Bafang UART: a read "11 id [args]" is answered "id len data sum", a write "16 id len data sum"
    /// (sum without the 16) is stored and acked "id len sum". Blocks: 0x51 version, 0x52 basic, 0x53 pedal,
    /// 0x54 throttle, 0x55 torque settings, 0x56 torque live, 0x21 pedal cadence, 0x22 torque maximum. The speed
    /// read 0x20 is answered "data sum" (sum with the id), without id and length.
    /// </summary>
    public class BafangUartController : IMotorController
    {
        public const byte SpeedId = 0x20;
        public Dictionary<byte, byte[]> Blocks { get; } = new Dictionary<byte, byte[]>();

        public BafangUartController(IDictionary<byte, byte[]> blocks)
        {
            foreach (var block in blocks)
                Blocks[block.Key] = block.Value.ToArray();
        }

        public byte[] Handle(byte[] payload)
        {
            var reply = new List<byte>();
            lock (Blocks)
            {
                if (payload.Length >= 2 && payload[0] == 0x11)
                {
                    if (!Blocks.TryGetValue(payload[1], out var data))
                        return null;
                    var frame = payload[1] == SpeedId ? new List<byte>() : new List<byte> { payload[1], (byte)data.Length };
                    frame.AddRange(data);
                    frame.Add((byte)(Crc.Sum8(frame, 0, frame.Count) + (payload[1] == SpeedId ? SpeedId : 0)));
                    return frame.ToArray();
                }
                // One payload may carry several write frames one after the other; each valid one is acked.
                int at = 0;
                while (at + 4 <= payload.Length && payload[at] == 0x16)
                {
                    int length = payload[at + 2];
                    if (at + 4 + length > payload.Length)
                        break;
                    if (Crc.Sum8(payload, at + 1, 2 + length) == payload[at + 3 + length] && Blocks.ContainsKey(payload[at + 1]))
                    {
                        Blocks[payload[at + 1]] = payload.Skip(at + 3).Take(length).ToArray();
                        reply.AddRange(new[] { payload[at + 1], payload[at + 2], Crc.Sum8(payload, at + 1, 2) });
                    }
                    at += 4 + length;
                }
            }
            return reply.Count > 0 ? reply.ToArray() : null;
        }
    }

    /// <summary>
    /// ASI controller over Modbus RTU: function 03 reads and 0x10 (16) writes holding registers; frames end in the
    /// Modbus CRC, low byte first. A frame with a wrong CRC gets no answer.
    /// </summary>
    public class AsiModbusController : IMotorController
    {
        public ushort[] Registers { get; } = new ushort[0x1000];

        public AsiModbusController(IDictionary<ushort, ushort> registers)
        {
            foreach (var register in registers)
                Registers[register.Key] = register.Value;
        }

        public byte[] Handle(byte[] payload)
        {
            if (payload.Length < 8 || Crc.Modbus(payload, payload.Length - 2) != (payload[payload.Length - 2] | payload[payload.Length - 1] << 8))
                return null;
            int address = payload[2] << 8 | payload[3], count = payload[4] << 8 | payload[5];
            if (count == 0 || address + count > Registers.Length)
                return null;
            var reply = new List<byte>();
            lock (Registers)
            {
                if (payload[1] == 0x03 && payload.Length == 8)
                {
                    reply.AddRange(new[] { payload[0], payload[1], (byte)(2 * count) });
                    for (int i = 0; i < count; i++)
                        reply.AddRange(new[] { (byte)(Registers[address + i] >> 8), (byte)Registers[address + i] });
                }
                else if (payload[1] == 0x10 && payload.Length == 9 + 2 * count && payload[6] == 2 * count)
                {
                    for (int i = 0; i < count; i++)
                        Registers[address + i] = (ushort)(payload[7 + 2 * i] << 8 | payload[8 + 2 * i]);
                    reply.AddRange(payload.Take(6));
                }
                else
                    return null;
            }
            var crc = Crc.Modbus(reply, reply.Count);
            reply.Add((byte)crc);
            reply.Add((byte)(crc >> 8));
            return reply.ToArray();
        }
    }

    /// <summary>
    /// Egg protocol controller: a read "55 02 count addressHigh addressLow..." ending in CRC-16 (CCITT, high byte
    /// first) is answered "55 02 count addressHigh (addressLow valueHigh valueLow)..." with the same CRC.
    /// </summary>
    public class EggProtocolController : IMotorController
    {
        public Dictionary<ushort, ushort> Registers { get; } = new Dictionary<ushort, ushort>();

        /// <summary>values: a list as the app lays it out (count, address high, then address low and value per entry).</summary>
        public EggProtocolController(byte[] values)
        {
            for (int i = 0; i < values[0]; i++)
                Registers[(ushort)(values[1] << 8 | values[2 + 3 * i])] = (ushort)(values[3 + 3 * i] << 8 | values[4 + 3 * i]);
        }

        public byte[] Handle(byte[] payload)
        {
            if (payload.Length < 6 || payload[0] != 0x55 || payload[1] != 0x02 || payload.Length != 6 + payload[2] || !Crc.CcittMatches(payload))
                return null;
            var reply = new List<byte> { 0x55, 0x02, payload[2], payload[3] };
            lock (Registers)
            {
                for (int i = 0; i < payload[2]; i++)
                {
                    Registers.TryGetValue((ushort)(payload[3] << 8 | payload[4 + i]), out var value);
                    reply.AddRange(new[] { payload[4 + i], (byte)(value >> 8), (byte)value });
                }
            }
            return Crc.WithCcitt(reply.ToArray());
        }
    }

    /// <summary>
    /// Bafang CAN controller behind the CAN pass-through (0x35): "11 60 11 05 00" reads the 64-byte settings object
    /// 6011, "11 60 10 05 40 data" writes it (no answer).
    /// </summary>
    public class CanBafangController : IMotorController
    {
        public byte[] Settings6011 { get; set; }

        public CanBafangController(byte[] settings6011) => Settings6011 = settings6011.ToArray();

        public byte[] Handle(byte[] payload)
        {
            if (payload.Length < 5 || payload[0] != 0x11 || payload[1] != 0x60 || payload[3] != 0x05)
                return null;
            lock (this)
            {
                if (payload[2] == 0x11 && payload.Length == 5)
                    return Settings6011.ToArray();
                if (payload[2] == 0x10 && payload[4] == Settings6011.Length && payload.Length == 5 + payload[4])
                    Settings6011 = payload.Skip(5).ToArray();
            }
            return null;
        }
    }
}
