/*
 * Reads single-register replies. The whole received frame is used as data, so register positions
 * count from the first byte, header included. The last two bytes are the received CRC. Each
 * Extract property formats one register with its unit, or returns a placeholder such as "Unknown"
 * or "0 A" when IsValid is false.
 */
using SydeLio.Utils;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Frames;

using static SydeLio.Utils.Extensions.Extension;

namespace SydeLio.MessageExtractors
{
    public class AsiOneParameterExtractor : BaseExtractor
    {
        public AsiOneParameterExtractor(byte[] received, int dataOffset = 0)
            : base(received, dataOffset)
        {
            CrcReceived = Received.GetSlice(Received.Length - 2);
            // Data is the full frame rather than a slice, so each Frame...Register offset is an
            // index into the raw bytes.
            Data = Received;
            IsLittleIndian = true;
        }

        public string ExtractVersion
        {
            get
            {
                string res = "Unknown";
                if (IsValid)
                    res = $"v{ExtractDoubleFromInt16(Frame.AsiVersionRead.Register)}";

                return res;
            }
        }

        public string ExtractMaxCurrent
        {
            get
            {
                string res = "0 A";
                if (IsValid)
                    res = $"{ExtractInt16(Frame.AsiMaxCurrentRead.Register)} A";

                return res;
            }
        }

        public string ExtractMaxVoltage
        {
            get
            {
                string res = "0 V";
                if (IsValid)
                    res = $"{ExtractInt16(Frame.AsiMaxVoltageRead.Register)} V";

                return res;
            }
        }

        public string ExtractRatedSystemVoltage
        {
            get
            {
                string res = "0 V";
                if (IsValid)
                    res = $"{ExtractInt16(Frame.AsiRatedSystemVoltageRead.Register)} V";

                return res;
            }
        }


        public string ExtractRatedRpm
        {
            get
            {
                string res = "0 RPM";
                if (IsValid)
                    res = $"{ExtractInt16(Frame.AsiRatedRpmRead.Register)} RPM";

                return res;
            }
        }

        /// <summary>
        /// Depending on the rated RPM register
        /// </summary>
        public AsiLockedStatus IsAsiLocked
        {
            // There are three outcomes: an invalid reply gives Unknown, a rated RPM of zero gives
            // Locked, and any other value gives Unlocked.
            get
            {
                Log.Debug($"IsValid={IsValid}, {CrcCalculated.HexStr()} - {CrcReceived.HexStr()}");
                if (!IsValid)
                    return AsiLockedStatus.Unknown;

                if (ExtractInt16(Frame.AsiRatedRpmRead.Register) == 0)
                    return AsiLockedStatus.Locked;
                else
                    return AsiLockedStatus.Unlocked;
            }
        }

        public bool IsValidResponse
        {
            // A valid CRC is not enough here: the reply must also be exactly 8 bytes long.
            get => (Received.Length == 8 && IsValid);
        }

        /// <summary>
        /// This override replaces the base CRC calculation with FrameHelper.GetAsiCRC16 over the
        /// received bytes, called with the argument 2.
        /// </summary>
        public override byte[] CalculateCrc() => FrameHelper.GetAsiCRC16(Received, 2);
    }
}
