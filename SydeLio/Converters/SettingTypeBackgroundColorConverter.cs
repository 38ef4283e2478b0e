using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace SydeLio.Converters
{
    /// <summary>
    /// Background of a profile's type label (SettingProfileListModel.Labels).
    /// </summary>
    public class SettingTypeBackgroundColorConverter : IValueConverter
    {
        static readonly Dictionary<string, Color> TypeColors = new Dictionary<string, Color>
        {
            { "Display", Color.FromHex("#00B2A4") },
            { "Levels", Color.FromHex("#F39C12") },
            { "ASI", Color.FromHex("#2196F3") },
            { "Bafang", Color.FromHex("#D73C2C") },
            { "CAN Bafang", Color.FromHex("#8E44AD") },
            { "Lishui", Color.FromHex("#3CAEA3") },
            { "Kunteng", Color.FromHex("#1030AA") },
            { "Li2", Color.FromHex("#7F8C8D") },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string type && TypeColors.TryGetValue(type, out var color) ? color : Color.LightGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
