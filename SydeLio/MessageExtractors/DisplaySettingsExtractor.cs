/*
 * Decodes the display settings frame into one model holding the frame id byte, single-byte
 * options, and 16-bit wheel circumference and per-battery voltage and capacity values. The model
 * is built only when IsValid passes. IsValid accepts any frame of exactly 32 bytes without a CRC
 * comparison; for other lengths it falls back to the inherited CRC-16 check.
 */
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class DisplaySettingsExtractor : BaseExtractor
    {
        public DisplaySettingsExtractor(byte[] received, int dataOffset = 2) : base(received, dataOffset)
        {
        }

        public override byte[] CalculateCrc()
        {
            return base.CalculateCrc();
        }

        public byte GetFrameDataId
        {
            get
            {
                // Without a second byte, the id defaults to 0x29, matching the Id29 field set used
                // below.
                byte frame = 0x29;
                if (Received != null && Received.Length >= 2)
                {
                    frame = Received[1];
                }
                return frame;
            }
        }
        /// <summary>
        /// This property hides the base one rather than overriding it, so code holding the object
        /// as BaseExtractor gets only the plain CRC check.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Received != null && Received.Length == 32) return true;
                return base.IsValid;
            }
        }
        public DisplaySettingsFrameModel DisplaySettings
        {
            get
            {
                // Callers get null, not an empty model, for an invalid frame.
                if (!IsValid) return null;

                // Some field names differ from the frame items they read: RoadRestrict reads
                // RoadRestrictV5, PowerOff reads ShutdownTime and AssistLevels reads
                // AssistLevelType. IsLittleIndian is never set by this constructor, so every
                // 16-bit field is converted in the platform's byte order with no reversal.
                return new DisplaySettingsFrameModel
                {
                    FrameDataId = GetFrameDataId,
                    Immobilizer = ExtractByte(Frame.DisplaySettingsId29.Immobilizer),
                    RoadRestrict = ExtractByte(Frame.DisplaySettingsId29.RoadRestrictV5),
                    PreferredUnits = ExtractByte(Frame.DisplaySettingsId29.PreferredUnits),
                    StartupKeepLightOn = ExtractByte(Frame.DisplaySettingsId29.StartupKeepLightOn),
                    BafangSwitchModeType = ExtractByte(Frame.DisplaySettingsId29.BafangSwitchModeType),
                    ResetTrip = ExtractByte(Frame.DisplaySettingsId29.ResetTrip),
                    StartupWithRoadMode = ExtractByte(Frame.DisplaySettingsId29.StartupWithRoadMode),
                    ModeBtnPressFunction = ExtractByte(Frame.DisplaySettingsId29.ModeBtnPressFunction),
                    PowerOff = ExtractByte(Frame.DisplaySettingsId29.ShutdownTime),

                    BatteryUsed = ExtractByte(Frame.DisplaySettingsId29.BatteryUsed),

                    ModeLabels = ExtractByte(Frame.DisplaySettingsId29.ModeLabels),
                    AssistLevels = ExtractByte(Frame.DisplaySettingsId29.AssistLevelType),
                    SecondaryUnit = ExtractByte(Frame.DisplaySettingsId29.SecondaryUnit),
                    DisplayMainScreenLayout = ExtractByte(Frame.DisplaySettingsId29.DisplayMainScreenLayout),
                    WheelCircumference = ExtractUInt16(Frame.DisplaySettingsId29.WheelCircumference),

                    MaxSpeedRoadMode = ExtractByte(Frame.DisplaySettingsId29.MaxSpeedRoadMode),
                    MaxSpeedOffRoadMode = ExtractByte(Frame.DisplaySettingsId29.MaxSpeedOffroadMode),
                    ProtocolType = ExtractByte(Frame.DisplaySettingsId29.ProtocolType),

                    LowLevelBattery1 = ExtractUInt16(Frame.DisplaySettingsId29.Battery1VoltageLevelLow),
                    HighLevelBattery1 = ExtractUInt16(Frame.DisplaySettingsId29.Battery1VoltageLevelHigh),
                    CapacityBattery1 = ExtractUInt16(Frame.DisplaySettingsId29.Battery1NominalCapacity),

                    LowLevelBattery2 = ExtractUInt16(Frame.DisplaySettingsId29.Battery2VoltageLevelLow),
                    HighLevelBattery2 = ExtractUInt16(Frame.DisplaySettingsId29.Battery2VoltageLevelHigh),
                    CapacityBattery2 = ExtractUInt16(Frame.DisplaySettingsId29.Battery2NominalCapacity),

                    LowLevelBattery3 = ExtractUInt16(Frame.DisplaySettingsId29.Battery3VoltageLevelLow),
                    HighLevelBattery3 = ExtractUInt16(Frame.DisplaySettingsId29.Battery3VoltageLevelHigh),
                    CapacityBattery3 = ExtractUInt16(Frame.DisplaySettingsId29.Battery3NominalCapacity),
                };
            }
        }
    }
}
