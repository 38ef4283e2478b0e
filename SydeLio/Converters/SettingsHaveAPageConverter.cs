using SydeLio.ModelsApi;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace SydeLio.Converters
{
    /// <summary>
    /// Greys out the setting names that DisplayedSettingBytes.GetNavPage opens no page for.
    /// </summary>
    public class SettingsHaveAPageConverter : IValueConverter
    {
        static readonly HashSet<string> NamesWithPage = new HashSet<string>
        {
            "NewDisplaySettings", DisplayedSettingBytes.AsssitLevelsMaps, DisplayedSettingBytes.AsiSettings, DisplayedSettingBytes.AsiLunaSettings,
            DisplayedSettingBytes.BafangAppBasic, DisplayedSettingBytes.BafangAppPedal, DisplayedSettingBytes.BafangAppThrottle,
            DisplayedSettingBytes.BafangDisplayAllPedal, DisplayedSettingBytes.BafangDisplayAllThrottle, DisplayedSettingBytes.BafangDisplayAllBasic,
            "BafangMotorBasicRead", "BafangMotorPedalRead", "BafangMotorThrottleRead", "BafangMotorTorque",
            DisplayedSettingBytes.LishuiSettings, "LishuiReadAll", DisplayedSettingBytes.KuntengSettings, "KuntengReadAll",
            DisplayedSettingBytes.Li2LiveRead, DisplayedSettingBytes.CANBafangMotorVersion,
            "BafangMotorVersion", "DisplayDebugData", "DisplayPersistentSettings", "LastDisplayIdentity",
            "LastDisplayVehicleStatus", "LastDisplayVehicleStatusV04", "AsiFirmwareVersion", "DisplayStats",
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string name && NamesWithPage.Contains(name) ? Color.Default : Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
