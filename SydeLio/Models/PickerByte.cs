/*
 * Pairs a byte value with a picker display name, given either as fixed text or as a function
 * called on every read of Name.
 */
using System;

namespace SydeLio.Models
{
    public class PickerByte
    {
        public byte Value { get; set; }
        private string name;
        public string Name
        {
            get
            {
                // A null fixed name falls back to the generator, which returns an empty string
                // unless one was supplied.
                return name ?? _generator.Invoke();
            }
        }
        private Func<string> _generator = () => { return ""; };
        public PickerByte(byte value, string name)
        {
            Value = value;
            this.name = name;
        }
        public PickerByte(byte value, Func<string> generator)
        {
            Value = value;
            _generator = generator;
        }
    }
}
