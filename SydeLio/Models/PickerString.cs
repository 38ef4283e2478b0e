/*
 * Pairs a display name with a string value; the constructor takes the name first.
 */
namespace SydeLio.Models
{
    public class PickerString
    {
        public string Value { get; set; }
        public string Name { get; set; }
        public PickerString(string name, string value)
        {
            Value = value;
            Name = name;
        }
    }
}
