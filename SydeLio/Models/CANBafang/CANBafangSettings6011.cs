/*
 * Maps a fixed 64-byte settings frame to named byte, ushort and byte-array properties, and maps
 * them back. The _definition table gives each field's byte offset and width, and both
 * FromBinaryFrame and ToBinaryFrame read it by list index, so the property order and the index
 * order must stay the same. ToBinaryFrame sets byte 62 to 0xff and puts a modulo-256 byte sum in
 * byte 63. Equals, GetHashCode and the equality operators compare every decoded field, which lets
 * two instances be checked for equal settings.
 */
using SydeLio.Utils.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace SydeLio.Models.CANBafang
{
    /// <summary>
    /// Implements IBinaryFrameModel, so callers can use it by its frame methods, DB_KEY and value
    /// equality, without knowing the field layout.
    /// </summary>
    public class CANBafangSettings6011 : IBinaryFrameModel
    {
        /// <summary>
        /// Each entry is (byte offset, byte width), and the entries sit end to end with no gaps:
        /// widths 1, 2 or 9 cover bytes 0 through 61. For example, entry 3 starts at offset 3 and
        /// takes 2 bytes, so entry 4 starts at 5. The list position is the only link to a property,
        /// so inserting an entry shifts every later index in both conversion methods.
        /// </summary>
        private List<BinaryFrameItem> _definition = new List<BinaryFrameItem>()
        {
            new BinaryFrameItem(0, 1),
            new BinaryFrameItem(1, 1),
            new BinaryFrameItem(2, 1),
            new BinaryFrameItem(3, 2),
            new BinaryFrameItem(5, 2),
            new BinaryFrameItem(7, 2),
            new BinaryFrameItem(9, 1),
            new BinaryFrameItem(10, 1),
            new BinaryFrameItem(11, 1),
            new BinaryFrameItem(12, 1),
            new BinaryFrameItem(13, 1),
            new BinaryFrameItem(14, 1),
            new BinaryFrameItem(15, 1),
            new BinaryFrameItem(16, 1),
            new BinaryFrameItem(17, 1),
            new BinaryFrameItem(18, 1),
            new BinaryFrameItem(19, 1),
            new BinaryFrameItem(20, 1),
            new BinaryFrameItem(21, 1),
            new BinaryFrameItem(22, 2),
            new BinaryFrameItem(24, 2),
            new BinaryFrameItem(26, 2),
            new BinaryFrameItem(28, 2),
            new BinaryFrameItem(30, 2),
            new BinaryFrameItem(32, 2),
            new BinaryFrameItem(34, 1),
            new BinaryFrameItem(35, 1),
            new BinaryFrameItem(36, 1),
            new BinaryFrameItem(37, 1),
            new BinaryFrameItem(38, 1),
            new BinaryFrameItem(39, 1),
            new BinaryFrameItem(40, 9),
            new BinaryFrameItem(49, 9),
            new BinaryFrameItem(58, 1),
            new BinaryFrameItem(59, 1),
            new BinaryFrameItem(60, 2)
        };

        /// <summary>
        /// Properties follow the same order as _definition. Entries of width 1 are bytes, read
        /// through GetU8 and U8Bytes, and entries of width 2 are ushorts, read through GetU16 and
        /// U16Bytes.
        /// </summary>
        public byte NominalVoltageV { get; set; }
        public byte MaxCurrentFullBatteryA { get; set; }
        public byte OvervoltageV { get; set; }
        public ushort UndervoltageV { get; set; }
        public ushort RecoveryVoltageV { get; set; }
        public ushort BatteryCapacitymAh { get; set; }
        public byte MaxCurrentLowBatteryA { get; set; }
        public byte BatteryThresholdDecreasingCurrentPerc { get; set; }
        public byte PowerCoefficientDecreasingCurrentPerc { get; set; }
        public byte BatteryMileageKm { get; set; }
        public byte SensorType { get; set; }
        public byte ReverseBrake { get; set; }
        public byte SpeedCodeDiscTeeth { get; set; }
        public byte SpeedSignalChannels { get; set; }
        public byte AntiHeelPair { get; set; }
        public byte MotorType { get; set; }
        public byte PolePairs { get; set; }
        public byte SpeedMagnets { get; set; }
        public byte TemperatureSensorSignal { get; set; }
        public ushort ReductionRatio { get; set; }
        public ushort MaxRailSpeedRPM { get; set; }
        public ushort DAxisInductanceuH { get; set; }
        public ushort QAxisInductanceuH { get; set; }
        public ushort PhaseLimitResistancemOhm { get; set; }
        public ushort RearEMFCoefficientmVRPM { get; set; }
        public byte StartVoltage { get; set; }
        public byte EndVoltage { get; set; }
        public byte IsSpeedLimited { get; set; }
        public byte DynamicCurrentPerc { get; set; }
        public byte CurrentLoadingTime { get; set; }
        public byte CurrentLoadSheddingTime { get; set; }
        /// <summary>
        /// Starts as nine zero bytes to match the two 9-byte entries at offsets 40 and 49. A fresh
        /// instance therefore has arrays the same length as a decoded one.
        /// </summary>
        public byte[] CurrentLimits { get; set; } = new byte[9];
        public byte[] SpeedLimits { get; set; } = new byte[9];
        public byte IsWithDisplay { get; set; }
        public byte IsHeadlightAlwaysOn { get; set; }
        public ushort BoostSpeed { get; set; }

        /// <summary>
        /// A fixed string that is the same for every instance, whatever values the properties hold.
        /// </summary>
        public string DB_KEY { get { return $"CANBafangSettings6011"; } }

        /// <summary>
        /// Decodes in place. Each property is overwritten from the slot at its index, and nothing
        /// is reset first. Byte 62 and the checksum in byte 63 are never read back or checked here.
        /// </summary>
        public void FromBinaryFrame(byte[] frame)
        {

            // A null frame or one shorter than 64 bytes leaves every property as it was, with no
            // error. A caller cannot tell this from a successful decode that happened to give the
            // same values.
            if (frame == null || frame.Length < 64) { return; }

            // Reads entries 0 to 2 as single bytes from offsets 0, 1 and 2. Entry 3 is the first
            // two-byte value and starts at offset 3.
            NominalVoltageV = _definition[0].GetU8(frame);
            MaxCurrentFullBatteryA = _definition[1].GetU8(frame);
            OvervoltageV = _definition[2].GetU8(frame);
            UndervoltageV = _definition[3].GetU16(frame);
            RecoveryVoltageV = _definition[4].GetU16(frame);
            BatteryCapacitymAh = _definition[5].GetU16(frame);
            MaxCurrentLowBatteryA = _definition[6].GetU8(frame);
            BatteryThresholdDecreasingCurrentPerc = _definition[7].GetU8(frame);
            PowerCoefficientDecreasingCurrentPerc = _definition[8].GetU8(frame);
            BatteryMileageKm = _definition[9].GetU8(frame);
            SensorType = _definition[10].GetU8(frame);
            ReverseBrake = _definition[11].GetU8(frame);
            SpeedCodeDiscTeeth = _definition[12].GetU8(frame);
            SpeedSignalChannels = _definition[13].GetU8(frame);
            AntiHeelPair = _definition[14].GetU8(frame);
            MotorType = _definition[15].GetU8(frame);
            PolePairs = _definition[16].GetU8(frame);
            SpeedMagnets = _definition[17].GetU8(frame);
            TemperatureSensorSignal = _definition[18].GetU8(frame);
            // Entries 19 to 24 are the run of two-byte fields at offsets 22 to 33, read as
            // ushorts.
            ReductionRatio = _definition[19].GetU16(frame);
            MaxRailSpeedRPM = _definition[20].GetU16(frame);
            DAxisInductanceuH = _definition[21].GetU16(frame);
            QAxisInductanceuH = _definition[22].GetU16(frame);
            PhaseLimitResistancemOhm = _definition[23].GetU16(frame);
            RearEMFCoefficientmVRPM = _definition[24].GetU16(frame);
            StartVoltage = _definition[25].GetU8(frame);
            EndVoltage = _definition[26].GetU8(frame);
            IsSpeedLimited = _definition[27].GetU8(frame);
            DynamicCurrentPerc = _definition[28].GetU8(frame);
            CurrentLoadingTime = _definition[29].GetU8(frame);
            CurrentLoadSheddingTime = _definition[30].GetU8(frame);
            // Entries 31 and 32 replace the arrays with whatever GetByteArray returns for the
            // 9-byte slots at offsets 40 and 49, rather than filling the existing arrays.
            CurrentLimits = _definition[31].GetByteArray(frame);
            SpeedLimits = _definition[32].GetByteArray(frame);
            IsWithDisplay = _definition[33].GetU8(frame);
            IsHeadlightAlwaysOn = _definition[34].GetU8(frame);

            // Entry 35 is the last field and covers bytes 60 and 61. The bytes after it are the
            // trailer that ToBinaryFrame writes.
            BoostSpeed = _definition[35].GetU16(frame);
        }

        /// <summary>
        /// Encodes into a new 64-byte buffer. Each value is turned into its bytes by the entry at
        /// the same index and copied to that entry's ByteOffset, then the two trailer bytes are set
        /// last.
        /// </summary>
        public byte[] ToBinaryFrame()
        {
            // New arrays are zero-filled in C#, so any slot a helper writes short stays zero. The
            // checksum is then taken over those zeros as well.
            byte[] result = new byte[64];

            // Entries are written in index order. Because the slots do not overlap, this order
            // does not change the result, but each property must be paired with its own index.
            _definition[0].U8Bytes(NominalVoltageV).CopyTo(result, _definition[0].ByteOffset);
            _definition[1].U8Bytes(MaxCurrentFullBatteryA).CopyTo(result, _definition[1].ByteOffset);
            _definition[2].U8Bytes(OvervoltageV).CopyTo(result, _definition[2].ByteOffset);
            _definition[3].U16Bytes(UndervoltageV).CopyTo(result, _definition[3].ByteOffset);
            _definition[4].U16Bytes(RecoveryVoltageV).CopyTo(result, _definition[4].ByteOffset);
            _definition[5].U16Bytes(BatteryCapacitymAh).CopyTo(result, _definition[5].ByteOffset);
            _definition[6].U8Bytes(MaxCurrentLowBatteryA).CopyTo(result, _definition[6].ByteOffset);
            _definition[7].U8Bytes(BatteryThresholdDecreasingCurrentPerc).CopyTo(result, _definition[7].ByteOffset);
            _definition[8].U8Bytes(PowerCoefficientDecreasingCurrentPerc).CopyTo(result, _definition[8].ByteOffset);
            _definition[9].U8Bytes(BatteryMileageKm).CopyTo(result, _definition[9].ByteOffset);
            _definition[10].U8Bytes(SensorType).CopyTo(result, _definition[10].ByteOffset);
            _definition[11].U8Bytes(ReverseBrake).CopyTo(result, _definition[11].ByteOffset);
            _definition[12].U8Bytes(SpeedCodeDiscTeeth).CopyTo(result, _definition[12].ByteOffset);
            _definition[13].U8Bytes(SpeedSignalChannels).CopyTo(result, _definition[13].ByteOffset);
            _definition[14].U8Bytes(AntiHeelPair).CopyTo(result, _definition[14].ByteOffset);
            _definition[15].U8Bytes(MotorType).CopyTo(result, _definition[15].ByteOffset);
            _definition[16].U8Bytes(PolePairs).CopyTo(result, _definition[16].ByteOffset);
            _definition[17].U8Bytes(SpeedMagnets).CopyTo(result, _definition[17].ByteOffset);
            _definition[18].U8Bytes(TemperatureSensorSignal).CopyTo(result, _definition[18].ByteOffset);
            _definition[19].U16Bytes(ReductionRatio).CopyTo(result, _definition[19].ByteOffset);
            _definition[20].U16Bytes(MaxRailSpeedRPM).CopyTo(result, _definition[20].ByteOffset);
            _definition[21].U16Bytes(DAxisInductanceuH).CopyTo(result, _definition[21].ByteOffset);
            _definition[22].U16Bytes(QAxisInductanceuH).CopyTo(result, _definition[22].ByteOffset);
            _definition[23].U16Bytes(PhaseLimitResistancemOhm).CopyTo(result, _definition[23].ByteOffset);
            _definition[24].U16Bytes(RearEMFCoefficientmVRPM).CopyTo(result, _definition[24].ByteOffset);
            _definition[25].U8Bytes(StartVoltage).CopyTo(result, _definition[25].ByteOffset);
            _definition[26].U8Bytes(EndVoltage).CopyTo(result, _definition[26].ByteOffset);
            _definition[27].U8Bytes(IsSpeedLimited).CopyTo(result, _definition[27].ByteOffset);
            _definition[28].U8Bytes(DynamicCurrentPerc).CopyTo(result, _definition[28].ByteOffset);
            _definition[29].U8Bytes(CurrentLoadingTime).CopyTo(result, _definition[29].ByteOffset);
            _definition[30].U8Bytes(CurrentLoadSheddingTime).CopyTo(result, _definition[30].ByteOffset);
            // Copies the arrays into the 9-byte slots at offsets 40 and 49. What happens when an
            // array's length is not nine depends on ByteArrayBytes and CopyTo: a longer result
            // would spill into the next slot or past the buffer end.
            _definition[31].ByteArrayBytes(CurrentLimits).CopyTo(result, _definition[31].ByteOffset);
            _definition[32].ByteArrayBytes(SpeedLimits).CopyTo(result, _definition[32].ByteOffset);
            _definition[33].U8Bytes(IsWithDisplay).CopyTo(result, _definition[33].ByteOffset);
            _definition[34].U8Bytes(IsHeadlightAlwaysOn).CopyTo(result, _definition[34].ByteOffset);
            _definition[35].U16Bytes(BoostSpeed).CopyTo(result, _definition[35].ByteOffset);

            // Written after all fields, so no field copy can overwrite it. It is also in place
            // before the checksum line, so it is included in the sum if GetSlice covers byte 62.
            result[62] = 0xff;
            // Adds the bytes returned by GetSlice(0, 63) as ints and keeps the low 8 bits. For
            // example, bytes summing to 300 give 300 % 256 = 44, which is stored in byte 63. This
            // line must stay after every other write, or the checksum would not match the final
            // contents.
            result[63] = (byte)(result.GetSlice(0, 63).Sum(b => b) % 256);

            return result;
        }

        /// <summary>
        /// Value equality over every decoded property. The two arrays are compared element by
        /// element, not by reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as CANBafangSettings6011;

            // Anything that is null or not a CANBafangSettings6011 is unequal, including
            // subclasses seen only through other types.
            if (item == null)
            {
                return false;
            }

            // Compares the scalar properties first and the two arrays last, so the && chain stops
            // at the first difference before doing the sequence comparison.
            return this.NominalVoltageV == item.NominalVoltageV &&
                this.MaxCurrentFullBatteryA == item.MaxCurrentFullBatteryA &&
                this.OvervoltageV == item.OvervoltageV &&
                this.UndervoltageV == item.UndervoltageV &&
                this.RecoveryVoltageV == item.RecoveryVoltageV &&
                this.BatteryCapacitymAh == item.BatteryCapacitymAh &&
                this.MaxCurrentLowBatteryA == item.MaxCurrentLowBatteryA &&
                this.BatteryThresholdDecreasingCurrentPerc == item.BatteryThresholdDecreasingCurrentPerc &&
                this.PowerCoefficientDecreasingCurrentPerc == item.PowerCoefficientDecreasingCurrentPerc &&
                this.BatteryMileageKm == item.BatteryMileageKm &&
                this.SensorType == item.SensorType &&
                this.ReverseBrake == item.ReverseBrake &&
                this.SpeedCodeDiscTeeth == item.SpeedCodeDiscTeeth &&
                this.SpeedSignalChannels == item.SpeedSignalChannels &&
                this.AntiHeelPair == item.AntiHeelPair &&
                this.MotorType == item.MotorType &&
                this.PolePairs == item.PolePairs &&
                this.SpeedMagnets == item.SpeedMagnets &&
                this.TemperatureSensorSignal == item.TemperatureSensorSignal &&
                this.ReductionRatio == item.ReductionRatio &&
                this.MaxRailSpeedRPM == item.MaxRailSpeedRPM &&
                this.DAxisInductanceuH == item.DAxisInductanceuH &&
                this.QAxisInductanceuH == item.QAxisInductanceuH &&
                this.PhaseLimitResistancemOhm == item.PhaseLimitResistancemOhm &&
                this.RearEMFCoefficientmVRPM == item.RearEMFCoefficientmVRPM &&
                this.StartVoltage == item.StartVoltage &&
                this.EndVoltage == item.EndVoltage &&
                this.IsSpeedLimited == item.IsSpeedLimited &&
                this.DynamicCurrentPerc == item.DynamicCurrentPerc &&
                this.CurrentLoadingTime == item.CurrentLoadingTime &&
                this.CurrentLoadSheddingTime == item.CurrentLoadSheddingTime &&
                this.BoostSpeed == item.BoostSpeed &&
                this.IsWithDisplay == item.IsWithDisplay &&
                this.IsHeadlightAlwaysOn == item.IsHeadlightAlwaysOn &&
                this.CurrentLimits.SequenceEqual(item.CurrentLimits) &&
                this.SpeedLimits.SequenceEqual(item.SpeedLimits)
                ;
        }

        /// <summary>
        /// Hashes the same properties that Equals compares, so two instances that Equals calls
        /// equal get the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new System.HashCode();

            hashCode.Add(this.NominalVoltageV);
            hashCode.Add(this.MaxCurrentFullBatteryA);
            hashCode.Add(this.OvervoltageV);
            hashCode.Add(this.UndervoltageV);
            hashCode.Add(this.RecoveryVoltageV);
            hashCode.Add(this.BatteryCapacitymAh);
            hashCode.Add(this.MaxCurrentLowBatteryA);
            hashCode.Add(this.BatteryThresholdDecreasingCurrentPerc);
            hashCode.Add(this.PowerCoefficientDecreasingCurrentPerc);
            hashCode.Add(this.BatteryMileageKm);
            hashCode.Add(this.SensorType);
            hashCode.Add(this.ReverseBrake);
            hashCode.Add(this.SpeedCodeDiscTeeth);
            hashCode.Add(this.SpeedSignalChannels);
            hashCode.Add(this.AntiHeelPair);
            hashCode.Add(this.MotorType);
            hashCode.Add(this.PolePairs);
            hashCode.Add(this.SpeedMagnets);
            hashCode.Add(this.TemperatureSensorSignal);
            hashCode.Add(this.ReductionRatio);
            hashCode.Add(this.MaxRailSpeedRPM);
            hashCode.Add(this.DAxisInductanceuH);
            hashCode.Add(this.QAxisInductanceuH);
            hashCode.Add(this.PhaseLimitResistancemOhm);
            hashCode.Add(this.RearEMFCoefficientmVRPM);
            hashCode.Add(this.StartVoltage);
            hashCode.Add(this.EndVoltage);
            hashCode.Add(this.IsSpeedLimited);
            hashCode.Add(this.DynamicCurrentPerc);
            hashCode.Add(this.CurrentLoadingTime);
            hashCode.Add(this.CurrentLoadSheddingTime);
            hashCode.Add(this.BoostSpeed);
            hashCode.Add(this.IsWithDisplay);
            hashCode.Add(this.IsHeadlightAlwaysOn);
            // A null array is hashed as empty, so a null array and a zero-length array give the
            // same hash contribution. Each byte is added on its own, so arrays with the same
            // contents hash alike.
            foreach (var b in this.CurrentLimits ?? new byte[0]) { hashCode.Add(b); }
            foreach (var b in this.SpeedLimits ?? new byte[0]) { hashCode.Add(b); }

            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Overloads == to mean value equality, so code that compares two settings objects with ==
        /// checks their contents, not their references.
        /// </summary>
        public static bool operator ==(CANBafangSettings6011 left, CANBafangSettings6011 right)
        {
            // Both null counts as equal. A null left with a non-null right is unequal, and Equals
            // is never called on a null left.
            if (left is null)
            {
                return right is null;
            }

            // With a non-null left, a null right falls through to Equals, which returns false for
            // it.
            return left.Equals(right);
        }

        public static bool operator !=(CANBafangSettings6011 left, CANBafangSettings6011 right)
        {
            // Defined as the negation of ==, so the null handling and value comparison above hold
            // for != as well.
            return !(left == right);
        }
    }
}
