using System;

namespace SydeLio.Models
{
    /// <summary>
    /// One ASI controller register: its definition from the object dictionary and its signed
    /// 16-bit value. ScaledValue is Value times Scale; an enum register's value is the index of
    /// its text in Enums; a bit-field register has one label per bit, bit 0 first.
    /// </summary>
    public class AsiParameterModel
    {
        public string Name { get; set; }
        public string Description { get; set; } = "";
        public ushort Address { get; set; }
        public short Value { get; set; }
        public int AccessLevel { get; set; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
        public string Unit { get; set; } = "";
        public float Scale { get; set; } = 1;
        public string[] BitField { get; set; } = Array.Empty<string>();
        public string[] Enums { get; set; } = Array.Empty<string>();

        public bool HasBitField => BitField?.Length > 0;
        public bool IsEnum => Enums?.Length > 0;
        public bool IsScaled => Scale != 1;
        public bool HasUnit => !string.IsNullOrEmpty(Unit);
        public string UnitString => Unit ?? "";

        public float ScaledValue
        {
            get => Value * Scale;
            set => Value = (short)Math.Round(value / Scale);
        }

        public string SelectedEnum
        {
            get => IsEnum && Value >= 0 && Value < Enums.Length ? Enums[Value] : null;
            set
            {
                int index = IsEnum ? Array.IndexOf(Enums, value) : -1;
                if (index >= 0)
                    Value = (short)index;
            }
        }

        public string ValueBitField => $"0x{(ushort)Value:X4}";
        public string ValueBitFieldBinary => Convert.ToString((ushort)Value, 2).PadLeft(Math.Max(BitField?.Length ?? 0, 1), '0');

        public string DisplayedValue
        {
            get
            {
                if (HasBitField) return ValueBitField;
                if (IsEnum) return SelectedEnum ?? $"{Value}";
                return IsScaled ? $"{ScaledValue} {UnitString}".Trim() : $"{Value} {UnitString}".Trim();
            }
        }

        public AsiParameterModel()
        {
        }

        public AsiParameterModel(AsiParameterModel other)
        {
            Name = other.Name;
            Description = other.Description;
            Address = other.Address;
            Value = other.Value;
            AccessLevel = other.AccessLevel;
            CanRead = other.CanRead;
            CanWrite = other.CanWrite;
            Unit = other.Unit;
            Scale = other.Scale;
            BitField = other.BitField;
            Enums = other.Enums;
        }
    }
}
