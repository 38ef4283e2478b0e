/*
 * Decodes one Bafang motor frame: an optional extra leading byte, a size byte just before the
 * data, and a one-byte additive checksum at the end. A frame is valid when the checksum matches
 * exactly or differs by a known per-frame-id amount, and it must not be all zeros. The model
 * properties read fixed positions relative to DataOffset. When the shared static fakeValues flag
 * is set, they return preset defaults instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
namespace SydeLio.MessageExtractors
{
    public class BafangMotorExtractor : BaseExtractor
    {
        /// <summary>
        /// Static, so setting it switches every instance to the BafangDefinitions defaults at once.
        /// </summary>
        public static bool fakeValues = false;
        public int DataSize { get; set; }
        /// <summary>
        /// A frame starting with 0x16 has one extra leading byte. That byte moves the frame id to
        /// index 1, moves the size byte and the data start one place later, and makes the checksum
        /// sum start at index 1.
        /// </summary>
        private static bool IsWriteFrame(byte[] received) => received != null && received.Length > 0 && received[0] == 0x16;

        public bool IsEmptyFrame => Received == null || Received.Length < 1;
        public byte FrameId
        {
            get
            {
                if (IsEmptyFrame) return 0;
                var addOffset = IsWriteFrame(Received) ? 1 : 0;
                return Received[addOffset];
            }
        }
        /// <summary>
        /// CRC length 1 and a data offset of 3 or 2 are passed to the base constructor, which sets
        /// them before assigning Received, so Data and CrcReceived are sliced with these values.
        /// </summary>
        public BafangMotorExtractor(byte[] received) : base(1, received, IsWriteFrame(received) ? 3 : 2)
        {
            DataSize = 0;
            // The size byte sits right before the data: index 1 for a normal frame and index 2 for
            // a write frame. Frames too short to hold it keep DataSize 0.
            if (Received != null && Received.Length >= DataOffset)
            {
                DataSize = Received[DataOffset - 1];
            }

            CrcCalculated = CalculateCrc();
        }

        /// <summary>
        /// Sums the bytes from startIndex up to, but not including, the last endOmit bytes and
        /// keeps the low eight bits; a write frame always starts at index 1. For example, {0x11,
        /// 0x20, 0x03, 0x34} sums to 0x34, which equals the last byte. An empty array yields 0.
        /// </summary>
        public static byte GetCalculatedCRC(byte[] frame, int startIndex = 0, int endOmit = 1)
        {
            var sum = 0;
            if (IsWriteFrame(frame))
            {
                startIndex = 1;
            }
            for (int i = startIndex; i < frame.Length - endOmit; i++)
            {
                sum += frame[i];
            }
            return (byte)(sum % 0x100);
        }
        public override byte[] CalculateCrc()
        {
            return new[] { GetCalculatedCRC(Received) };

        }
        /// <summary>
        /// Returns the wrapping difference between the computed and received checksums. For
        /// example, computed 0x10 and received 0x12 give (byte)-2 = 0xFE. An empty frame gives 0.
        /// </summary>
        public byte CalculateDiffCrc()
        {
            if (IsEmptyFrame) return 0;
            var calculatedcrc = GetCalculatedCRC(Received);
            var checksum = Received.Last();
            var crcDiff = (byte)(calculatedcrc - checksum);
            return crcDiff;
        }
        public bool IsDiffCrcMatching
        {
            get
            {
                if (IsEmptyFrame) return false;
                var frameId = FrameId;
                // A frame id without a table entry expects a difference of 0, which is the same as
                // an exact checksum match.
                var receivedcrcDiff = BafangDefinitions.BafangDiffCrc.GetValueOrDefault(frameId, 0);
                var crcDiff = CalculateDiffCrc();
                return receivedcrcDiff == crcDiff;
            }
        }
        /// <summary>
        /// An empty array also counts as all zeros, so it is never valid.
        /// </summary>
        public override bool IsValid => (base.IsValid || IsDiffCrcMatching) && !Received.All(b => b == 0);

        public BafangMotorBasicModel Basic
        {
            get
            {
                if (fakeValues) return BafangDefinitions.MotorBasicRoadDefault;
                IList<byte> limitedCurrent = new List<byte>();
                IList<byte> limitedSpeed = new List<byte>();
                // Data bytes 2 to 11 fill AssistLimitedCurrent and bytes 12 to 21 fill
                // AssistLimitedSpeed. The getter reads up to DataOffset + 23, so a shorter frame
                // throws IndexOutOfRangeException.
                for (int i = 0; i < 10; i++)
                {
                    limitedCurrent.Add(Received[DataOffset + 2 + i]);
                    limitedSpeed.Add(Received[DataOffset + 12 + i]);
                }
                return new BafangMotorBasicModel
                {
                    LowBatteryProtect = Received[DataOffset],
                    LimitedCurrent = Received[DataOffset + 1],
                    AssistLimitedCurrent = limitedCurrent,
                    AssistLimitedSpeed = limitedSpeed,
                    WheelDiameter = Received[DataOffset + 22],
                    SpeedMeterModel = (byte)(Received[DataOffset + 23] & 0xC0),
                    SpeedMeterSignal = (byte)(Received[DataOffset + 23] & 0x3F)
                };
            }
        }
        public BafangMotorPedalModel Pedal
        {
            get
            {
                if (fakeValues) return BafangDefinitions.MotorPedalRoadDefault;
                return new BafangMotorPedalModel
                {
                    PedalType = Received[DataOffset],
                    DesignatedAssist = Received[DataOffset + 1],
                    SpeedLimit = Received[DataOffset + 2],
                    StartCurrent = Received[DataOffset + 3],
                    SlowStartMode = Received[DataOffset + 4],
                    StartupDegree = Received[DataOffset + 5],
                    WorkMode = Received[DataOffset + 6],
                    TimeOfStop = Received[DataOffset + 7],
                    CurrentDecay = Received[DataOffset + 8],
                    StopDecay = Received[DataOffset + 9],
                    KeepCurrent = Received[DataOffset + 10],
                };
            }
        }
        public BafangMotorThrottleModel Throttle
        {
            get
            {
                if (fakeValues) return BafangDefinitions.MotorThrottleRoadDefault;
                return new BafangMotorThrottleModel
                {
                    ThrottleStartVoltage = Received[DataOffset],
                    ThrottleEndVoltage = Received[DataOffset + 1],
                    ThrottleMode = Received[DataOffset + 2],
                    DesignatedAssist = Received[DataOffset + 3],
                    SpeedLimit = Received[DataOffset + 4],
                    StartCurrent = Received[DataOffset + 5],
                };
            }
        }

        public BafangMotorVersionModel Version
        {
            get
            {
                if (fakeValues) return BafangDefinitions.MotorVersionDefault;
                var bafangMotorVersionModel = new BafangMotorVersionModel();
                if (!IsValid) return bafangMotorVersionModel;

                bafangMotorVersionModel.Manufacturer = Encoding.Default.GetString(ExtractBytes(Frame.BafangMotorVersion.Manufacturer));
                bafangMotorVersionModel.Model = Encoding.Default.GetString(ExtractBytes(Frame.BafangMotorVersion.Model));
                // Each version byte is taken as a character, so bytes '1' and '2' give "1.2".
                bafangMotorVersionModel.HwVersion = $"{(char)ExtractBytes(Frame.BafangMotorVersion.HwVersion)[0]}.{(char)ExtractBytes(Frame.BafangMotorVersion.HwVersion)[1]}";
                bafangMotorVersionModel.FwVersion = $"{(char)ExtractBytes(Frame.BafangMotorVersion.FwVersion)[0]}.{(char)ExtractBytes(Frame.BafangMotorVersion.FwVersion)[1]}.{(char)ExtractBytes(Frame.BafangMotorVersion.FwVersion)[2]}.{(char)ExtractBytes(Frame.BafangMotorVersion.FwVersion)[3]}";
                bafangMotorVersionModel.Voltage = ExtractByte(Frame.BafangMotorVersion.Voltage);
                bafangMotorVersionModel.MaxCurrent = ExtractByte(Frame.BafangMotorVersion.MaxCurrent);

                return bafangMotorVersionModel;
            }
        }

        public BafangMotorTorqueSettingsModel TorqueSettings
        {
            get
            {
                if (fakeValues) return BafangDefinitions.BafangMotorTorqueSettingsModelDefault;
                // Takes exactly DataSize bytes from the data start, as given by the frame's size
                // byte.
                var settings = Received.GetSlice(DataOffset, DataSize);
                return new BafangMotorTorqueSettingsModel(settings);
            }
        }

        public BafangMotorTorqueLiveModel TorqueLive
        {
            get
            {
                if (fakeValues) return BafangDefinitions.BafangMotorTorqueLiveModelDefault;
                var livedata = Received.GetSlice(DataOffset, DataSize);
                return new BafangMotorTorqueLiveModel(livedata);
            }
        }
    }
}
