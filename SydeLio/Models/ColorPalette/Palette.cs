using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace SydeLio.Models.ColorPalette
{
    /// <summary>
    /// The named colours of Xamarin.Forms (the web colour names), opaque ones only.
    /// </summary>
    public static class Palette
    {
        public static List<ColorData> Colors { get; } = typeof(Color)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(Color))
            .Select(f => (Name: f.Name, Color: (Color)f.GetValue(null)))
            .Where(c => c.Color.A == 1)
            .Select(c => new ColorData(c.Name, ToHex(c.Color)))
            .ToList();

        /// <summary>
        /// The palette colour nearest in RGB to the given hex colour.
        /// </summary>
        public static ColorData ClosestColor(string hex)
        {
            var color = Color.FromHex(hex);
            return Colors.OrderBy(c => Distance(color, Color.FromHex(c.Hex))).First();
        }

        private static double Distance(Color a, Color b)
            => Math.Pow(a.R - b.R, 2) + Math.Pow(a.G - b.G, 2) + Math.Pow(a.B - b.B, 2);

        private static string ToHex(Color c)
            => $"#{(int)Math.Round(c.R * 255):X2}{(int)Math.Round(c.G * 255):X2}{(int)Math.Round(c.B * 255):X2}";
    }
}
