/*
 * Pairs an int value with a picker display name. Name returns the stored text, or the generator's
 * result when that text is null, and it can be reassigned later.
 */
using System;

namespace SydeLio.Models
{
    public class PickerInt
    {
        public int Value { get; set; }
        private string name;
        public string Name
        {
            get
            {
                return name ?? _generator.Invoke();
            }
            set
            {
                name = value;
            }
        }
        private Func<string> _generator = () => { return ""; };
        public PickerInt(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public PickerInt(int value, Func<string> generator)
        {
            Value = value;
            _generator = generator;
        }
    }
}
