/*
 * Maps a connection-quality string to a text colour: green for the good-quality string, red for
 * the unacceptable one, and black for anything else. ConvertBack is unsupported.
 */
using SydeLio.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SydeLio.Converters
{
    public class ConnectionColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // A value that is not a string throws InvalidCastException at this cast.
            string val = (string)value;
            if (val == BLEMessageLoggingViewModel.GoodQualityString)
                return Color.Green;
            else if (val == BLEMessageLoggingViewModel.UnacceptableQualityString)
                return Color.Red;
            return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
