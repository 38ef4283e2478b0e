/*
 * Shows a millisecond duration as minutes and seconds and parses that text back into milliseconds
 * for two-way binding.
 */
namespace SydeLio.Extensions
{
    public class TimeLongMillisecondsConverter: Xamarin.Forms.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.TimeSpan t = System.TimeSpan.FromMilliseconds((long)value);
            // Minutes are not wrapped into hours. Example: 3725000 ms is shown as 62:05.
            return string.Format("{0:00}:{1:00}", System.Math.Truncate(t.TotalMinutes), t.Seconds);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects "minutes:seconds" text; 62:05 gives (62*60+5)*1000 = 3725000.
            string[] parts = ((string)value).Split(':');
            return (long.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture) * 60L
                + long.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)) * 1000L;
        }
    }
}
