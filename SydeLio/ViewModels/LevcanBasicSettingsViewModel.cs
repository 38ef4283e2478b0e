/*
 * Holds three road and three off-road power modes decoded from a received settings frame, and
 * writes the edited values back into that frame. FromBinaryData must run before GetBinaryFrame. It
 * keeps a 48-byte copy of the frame as a template, and GetBinaryFrame overwrites only the mode
 * fields in that copy, so all other bytes go back unchanged. Both methods walk the same field
 * table in Frame.LevcanBasicSettingsFrame: mode object 0 pairs with the fields ending in 1, object
 * 1 with 2, and object 2 with 3. Adding or moving a field means changing both methods together.
 */
using System;
using System.Linq;

namespace SydeLio.ViewModels
{
    using MessageExtractors;
    using Utils.Frames;

    public class LevcanBasicSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Each mode object is created up front so bindings have a target before any frame arrives;
        /// FromBinaryData fills these objects in place rather than replacing them.
        /// </summary>
        public LevcanPowerModeViewModel RoadPowerMode0 { get; set; } = new LevcanPowerModeViewModel();
        public LevcanPowerModeViewModel RoadPowerMode1 { get; set; } = new LevcanPowerModeViewModel();
        public LevcanPowerModeViewModel RoadPowerMode2 { get; set; } = new LevcanPowerModeViewModel();

        public LevcanPowerModeViewModel OffRoadPowerMode0 { get; set; } = new LevcanPowerModeViewModel();
        public LevcanPowerModeViewModel OffRoadPowerMode1 { get; set; } = new LevcanPowerModeViewModel();
        public LevcanPowerModeViewModel OffRoadPowerMode2 { get; set; } = new LevcanPowerModeViewModel();

        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Template built by FromBinaryData, then overwritten and returned by GetBinaryFrame; it
        /// stays null until the first FromBinaryData call.
        /// </summary>
        private byte[] _receivedFrame;

        public void FromBinaryData(byte[] bytes)
        {
            // Drops the first two bytes and keeps the next 48, so the field Offsets used in
            // GetBinaryFrame count from the third input byte. For an input shorter than 50 bytes,
            // Take keeps only what is there, and the template is shorter.
            _receivedFrame = bytes.Skip(2).Take(48).ToArray();

            // Given the full input and the value 2, the same count of bytes skipped for the
            // template above.
            var messageExtractor = new BaseExtractor(bytes, 2);

            // Phase current and power are read as 16-bit values and speed percent as one byte; the
            // byte passes through SpeedPercent's setter, which clamps it to 0..200.
            RoadPowerMode0.PhaseCurrentA = messageExtractor.
                ExtractUInt16(Frame.LevcanBasicSettingsFrame.RoadPhaseCurrent1);
            RoadPowerMode0.PowerhW = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.RoadPowerhW1);
            RoadPowerMode0.SpeedPercent = messageExtractor.ExtractByte(Frame.LevcanBasicSettingsFrame.RoadSpeedPercent1);

            RoadPowerMode1.PhaseCurrentA = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.RoadPhaseCurrent2);
            RoadPowerMode1.PowerhW = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.RoadPowerhW2);
            RoadPowerMode1.SpeedPercent = messageExtractor.ExtractByte(Frame.LevcanBasicSettingsFrame.RoadSpeedPercent2);

            RoadPowerMode2.PhaseCurrentA = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.RoadPhaseCurrent3);
            RoadPowerMode2.PowerhW = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.RoadPowerhW3);
            RoadPowerMode2.SpeedPercent = messageExtractor.ExtractByte(Frame.LevcanBasicSettingsFrame.RoadSpeedPercent3);

            OffRoadPowerMode0.PhaseCurrentA = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.OffRoadPhaseCurrent1);
            OffRoadPowerMode0.PowerhW = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.OffRoadPowerhW1);
            OffRoadPowerMode0.SpeedPercent = messageExtractor.ExtractByte(Frame.LevcanBasicSettingsFrame.OffRoadSpeedPercent1);

            OffRoadPowerMode1.PhaseCurrentA = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.OffRoadPhaseCurrent2);
            OffRoadPowerMode1.PowerhW = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.OffRoadPowerhW2);
            OffRoadPowerMode1.SpeedPercent = messageExtractor.ExtractByte(Frame.LevcanBasicSettingsFrame.OffRoadSpeedPercent2);

            OffRoadPowerMode2.PhaseCurrentA = messageExtractor.ExtractUInt16((Frame.LevcanBasicSettingsFrame.OffRoadPhaseCurrent3));
            OffRoadPowerMode2.PowerhW = messageExtractor.ExtractUInt16(Frame.LevcanBasicSettingsFrame.OffRoadPowerhW3);
            OffRoadPowerMode2.SpeedPercent = messageExtractor.ExtractByte(Frame.LevcanBasicSettingsFrame.OffRoadSpeedPercent3);

            // refresh all to ui
            OnPropertyChanged(nameof(RoadPowerMode0));
            OnPropertyChanged(nameof(RoadPowerMode1));
            OnPropertyChanged(nameof(RoadPowerMode2));

            // These parent-level notifications matter because PhaseCurrentA raises no change event
            // of its own; re-announcing each whole mode object lets the view reread it.
            OnPropertyChanged(nameof(OffRoadPowerMode0));
            OnPropertyChanged(nameof(OffRoadPowerMode1));
            OnPropertyChanged(nameof(OffRoadPowerMode2));
        }

        /// <summary>
        /// Writes the six modes into the stored template and returns that same array rather than a
        /// copy, so a later call changes bytes a caller may already hold. FromBinaryData must have
        /// run first, because this method writes into the array it kept.
        /// </summary>
        public byte[] GetBinaryFrame()
        {
            // BitConverter.GetBytes on a ushort yields two bytes in the machine's byte order. On a
            // little-endian machine, 300 (0x012C) lands as 0x2C then 0x01 starting at the field
            // Offset.
            Array.Copy(BitConverter.GetBytes(RoadPowerMode0.PhaseCurrentA), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.RoadPhaseCurrent1.Offset, 2);

            Array.Copy(BitConverter.GetBytes(RoadPowerMode0.PowerhW), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.RoadPowerhW1.Offset, 2);

            // The cast to byte loses nothing because SpeedPercent is clamped to 0..200 whenever it
            // is set.
            _receivedFrame[Frame.LevcanBasicSettingsFrame.RoadSpeedPercent1.Offset] = (byte)RoadPowerMode0.SpeedPercent;

            Array.Copy(BitConverter.GetBytes(RoadPowerMode1.PhaseCurrentA), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.RoadPhaseCurrent2.Offset, 2);

            Array.Copy(BitConverter.GetBytes(RoadPowerMode1.PowerhW), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.RoadPowerhW2.Offset, 2);

            _receivedFrame[Frame.LevcanBasicSettingsFrame.RoadSpeedPercent2.Offset] = (byte)RoadPowerMode1.SpeedPercent;

            Array.Copy(BitConverter.GetBytes(RoadPowerMode2.PhaseCurrentA), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.RoadPhaseCurrent3.Offset, 2);

            Array.Copy(BitConverter.GetBytes(RoadPowerMode2.PowerhW), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.RoadPowerhW3.Offset, 2);

            _receivedFrame[Frame.LevcanBasicSettingsFrame.RoadSpeedPercent3.Offset] = (byte)RoadPowerMode2.SpeedPercent;


            // off road
            Array.Copy(BitConverter.GetBytes(OffRoadPowerMode0.PhaseCurrentA), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.OffRoadPhaseCurrent1.Offset, 2);

            Array.Copy(BitConverter.GetBytes(OffRoadPowerMode0.PowerhW), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.OffRoadPowerhW1.Offset, 2);

            _receivedFrame[Frame.LevcanBasicSettingsFrame.OffRoadSpeedPercent1.Offset] = (byte)OffRoadPowerMode0.SpeedPercent;

            Array.Copy(BitConverter.GetBytes(OffRoadPowerMode1.PhaseCurrentA), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.OffRoadPhaseCurrent2.Offset, 2);

            Array.Copy(BitConverter.GetBytes(OffRoadPowerMode1.PowerhW), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.OffRoadPowerhW2.Offset, 2);

            _receivedFrame[Frame.LevcanBasicSettingsFrame.OffRoadSpeedPercent2.Offset] = (byte)OffRoadPowerMode1.SpeedPercent;

            Array.Copy(BitConverter.GetBytes(OffRoadPowerMode2.PhaseCurrentA), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.OffRoadPhaseCurrent3.Offset, 2);

            Array.Copy(BitConverter.GetBytes(OffRoadPowerMode2.PowerhW), 0, _receivedFrame, Frame.LevcanBasicSettingsFrame.OffRoadPowerhW3.Offset, 2);

            _receivedFrame[Frame.LevcanBasicSettingsFrame.OffRoadSpeedPercent3.Offset] = (byte)OffRoadPowerMode2.SpeedPercent;

            return _receivedFrame;
        }
    }
}
