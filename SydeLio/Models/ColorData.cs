namespace SydeLio.Models
{
    /// <summary>
    /// A named colour; Hex is "#RRGGBB".
    /// </summary>
    public class ColorData
    {
        public string Name { get; }
        public string Hex { get; }

        public ColorData(string name, string hex)
        {
            Name = name;
            Hex = hex;
        }
    }
}
