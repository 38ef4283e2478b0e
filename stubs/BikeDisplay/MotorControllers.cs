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
    /// 0x54 throttle, 0x55 torque settings, 0x56 torque live.
    /// </summary>
    public class BafangUartController : IMotorController
    {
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
                    var frame = new List<byte> { payload[1], (byte)data.Length };
                    frame.AddRange(data);
                    frame.Add(Crc.Sum8(frame, 0, frame.Count));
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
}
