/*
 * Colours a light sensor reading in millivolts green when it lies in the accepted range and red
 * otherwise. Only one-way binding is supported.
 */
using SydeLio.ModelsApi;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SydeLio.Converters
{
    public class HighLightColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int mv = (int)value;
            // The range is inclusive at both ends, so a reading above 2550 is red whatever the
            // threshold.
            return mv >= FactoryTestingParameters.Instance.LightSensorHighestMvThreshold && mv <= 2550 ? Color.Green : Color.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
