/*
 * Maps a device module test status to a colour for binding: OK is green, Unknown and Fail are red.
 * ConvertBack is unsupported.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
using SydeLio.ModelsApi;
using SydeLio.Models;

namespace SydeLio.Converters
{
    public class DeviceModuleEnumColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((FactoryTestingDataModel.DeviceModuleStatus)value)
            {
                case FactoryTestingDataModel.DeviceModuleStatus.OK: return Color.Green;
                // Unknown falls through to Fail's red, so only a confirmed OK shows green; any
                // other enum value gets black.
                case FactoryTestingDataModel.DeviceModuleStatus.Unknown:
                case FactoryTestingDataModel.DeviceModuleStatus.Fail: return Color.Red;
                default: return Color.Black;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
