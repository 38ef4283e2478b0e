// device stand-in for the e-bike display: its bootloader's secure DFU objects. Control point requests
// (select, create, set PRN, CRC, execute) are answered "60 op result [...]"; packet writes fill the
// selected object. Offsets and CRC-32 count what was received, so a corrupted transfer shows up as a
// CRC that differs from the app's.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BikeDisplay
{
    public class DfuTarget
    {
        public const int CommandMaxSize = 512, DataMaxSize = 4096;
        const byte Response = 0x60, Success = 0x01, OpCodeNotSupported = 0x02, InsufficientResources = 0x04,
            UnsupportedType = 0x07, OperationNotPermitted = 0x08;

        readonly List<byte> command = new List<byte>(), firmware = new List<byte>();
        int commandSize, objectStart, objectSize, executedOffset;
        uint firmwareCrc;
        byte selected;

        /// <summary>Flips a bit of every packet received (fault injection: every CRC check then fails).</summary>
        public bool CorruptData { get; set; }
        public bool CommandExecuted { get; private set; }
        /// <summary>Executed data objects.</summary>
        public int ExecutedObjects { get; private set; }
        /// <summary>The firmware committed by execute so far.</summary>
        public byte[] Firmware { get { lock (firmware) return firmware.Take(executedOffset).ToArray(); } }
        /// <summary>An init packet and at least one data object were executed and nothing is pending.</summary>
        public bool Completed { get { lock (firmware) return CommandExecuted && ExecutedObjects > 0 && firmware.Count == executedOffset; } }

        public byte[] Control(byte[] request)
        {
            if (request.Length == 0)
                return null;
            lock (firmware)
            {
                byte op = request[0];
                switch (op)
                {
                    case 0x02 when request.Length >= 3:
                        return Reply(op, Success);
                    case 0x06 when request.Length >= 2:
                        if (request[1] != 1 && request[1] != 2)
                            return Reply(op, UnsupportedType);
                        selected = request[1];
                        return Reply(op, Success, selected == 1 ? CommandMaxSize : DataMaxSize, Offset(), (int)ObjectCrc());
                    case 0x01 when request.Length >= 6:
                        return Reply(op, Create(request[1], BitConverter.ToInt32(request, 2)));
                    case 0x03:
                        return Reply(op, Success, Offset(), (int)ObjectCrc());
                    case 0x04:
                        return Reply(op, Execute());
                    default:
                        return Reply(op, OpCodeNotSupported);
                }
            }
        }

        public void Packet(byte[] data)
        {
            lock (firmware)
            {
                var bytes = data.ToArray();
                if (CorruptData && bytes.Length > 0)
                    bytes[0] ^= 0x01;
                if (selected == 1)
                    command.AddRange(bytes.Take(commandSize - command.Count));
                else if (selected == 2)
                {
                    var fitting = bytes.Take(objectStart + objectSize - firmware.Count).ToArray();
                    firmwareCrc = Crc.Crc32(firmwareCrc, fitting, 0, fitting.Length);
                    firmware.AddRange(fitting);
                }
            }
        }

        byte Create(byte type, int size)
        {
            if (type == 1)
            {
                if (size <= 0 || size > CommandMaxSize)
                    return InsufficientResources;
                command.Clear();
                commandSize = size;
                CommandExecuted = false;
            }
            else if (type == 2)
            {
                if (size <= 0 || size > DataMaxSize)
                    return InsufficientResources;
                if (!CommandExecuted)
                    return OperationNotPermitted;
                // A new object drops whatever of an unexecuted one had arrived.
                if (firmware.Count > executedOffset)
                {
                    firmware.RemoveRange(executedOffset, firmware.Count - executedOffset);
                    firmwareCrc = Crc.Crc32(0, firmware, 0, firmware.Count);
                }
                objectStart = executedOffset;
                objectSize = size;
            }
            else
                return UnsupportedType;
            selected = type;
            return Success;
        }

        byte Execute()
        {
            if (selected == 1 && commandSize > 0 && command.Count == commandSize)
            {
                CommandExecuted = true;
                return Success;
            }
            if (selected == 2 && objectSize > 0 && firmware.Count == objectStart + objectSize)
            {
                executedOffset = firmware.Count;
                objectSize = 0;
                ExecutedObjects++;
                return Success;
            }
            return OperationNotPermitted;
        }

        int Offset() => selected == 1 ? command.Count : firmware.Count;

        uint ObjectCrc() => selected == 1 ? Crc.Crc32(0, command, 0, command.Count) : firmwareCrc;

        static byte[] Reply(byte op, byte result, params int[] values)
        {
            var reply = new List<byte> { Response, op, result };
            if (result == Success)
                foreach (var value in values)
                    reply.AddRange(BitConverter.GetBytes(value));
            return reply.ToArray();
        }
    }
}
