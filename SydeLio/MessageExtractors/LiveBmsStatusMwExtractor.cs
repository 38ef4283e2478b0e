/*
 * Parses a battery-management status reply. The constructor splits the frame into command code,
 * length byte, data and received checksum. Extract then decodes voltage, current, capacities,
 * counters and a variable number of temperatures from Data. CalculateCrc replaces the base
 * checksum with the two's complement of a 16-bit byte sum, for comparison with CrcReceived.
 */
using System;
using System.Linq;
using System.Text;
using SydeLio.Models;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class LiveBmsStatusMwExtractor : BaseExtractor
    {
        public byte CommandCode { get; set; }

        public LiveBmsStatusMwExtractor(byte[] received, int dataOffset = 4) : base(received, dataOffset)
        {
            // The checksum sits in the third-last and second-last bytes. Byte 2 is the command
            // code and byte 3 the data length, and Data starts at DataOffset.
            CrcReceived = Received.GetSlice(Received.Length - 3, 2);
            CommandCode = Received[2];
            DataLength = Received[3];
            Data = Received.GetSlice(DataOffset, DataLength);
            IsLittleIndian = true;
        }

        public LiveBmsStatusMwModel Extract
        {
            get
            {
                LiveBmsStatusMwModel ret = new LiveBmsStatusMwModel()
                {
                    TotalVoltage = ExtractDoubleFromUInt16(Frame.BmsStatusMw.TotalVoltage),
                    Current = ExtractDoubleFromInt16(Frame.BmsStatusMw.Current),
                    RemainingCapacity = ExtractDoubleFromUInt16(Frame.BmsStatusMw.RemainingCapacity),
                    TypicalCapacity = ExtractDoubleFromUInt16(Frame.BmsStatusMw.TypicalCapacity),
                    CycleTimes = ExtractByte(Frame.BmsStatusMw.CycleTimes),
                    RSOC = ExtractByte(Frame.BmsStatusMw.RSOC),
                    BatterySeriesNumber = ExtractByte(Frame.BmsStatusMw.BatterySeriesNumber),
                    NTCNumber = ExtractByte(Frame.BmsStatusMw.NTCNumbers)
                };
                // NTCNumber readings sit two bytes apart from Temperature.Offset, so 3 sensors
                // read offsets +0, +2 and +4. Each ad hoc FrameItem keeps the item's bit length,
                // with scaling 1 and offset 0.
                for (int i = 0; i < ret.NTCNumber; i++)
                {
                    FrameItem item = new FrameItem(Frame.BmsStatusMw.Temperature.Offset + 2 * i, Frame.BmsStatusMw.Temperature.LengthBits, mask: 0, forcedValue: 255, scaling: 1, offset: 0);
                    ret.Temperatures.Add((int)ExtractUInt16(item));
                }
                return ret;
            }
        }

        public override byte[] CalculateCrc()
        {
            // The ushort sum of command code, length and data bytes wraps on overflow. Taking
            // 0xFFFF - sum + 1 gives its two's complement, so a sum of 0x0123 gives 0xFEDD and a
            // sum of 0 gives 0.
            ushort sum = (ushort)(CommandCode + DataLength);
            foreach (byte item in Data)
            {
                sum += item;
            }
            byte[] CRC = BitConverter.GetBytes((ushort)(0xFFFF - sum + 1));
            // Reversing on little-endian hosts makes the result high byte first, so 0xFEDD becomes
            // FE DD.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(CRC);
            return CRC;
        }
    }
}
