/*
 * Holds one power mode's phase current, power and speed percent for binding. Power is kept both as
 * a raw count of tenths and as text with one decimal; setting PowerhW rewrites the text, and
 * setting valid text rewrites the raw value.
 */
using System.Globalization;

namespace SydeLio.ViewModels
{
    public class LevcanPowerModeViewModel : BaseViewModel
    {
        public ushort PhaseCurrentA { get; set; }

        public ushort PowerhW
        {
            get => _powerhW;
            set
            {
                SetProperty(ref _powerhW, value);
                // Invariant culture keeps a point as the separator; for example, 1234 is shown as
                // "123.4".
                _powerString = ((value / 10.0d).ToString("F1", CultureInfo.InvariantCulture));
                OnPropertyChanged(nameof(PowerString));
            }
        }

        public string PowerString
        {
            get => _powerString;
            set
            {
                // Rejected text is not stored, but the change event still fires, so the view
                // rereads the property and reverts to the last accepted string.
                if (ValidatePowerString(value))
                {
                    _powerString = value;
                    // "" and "-" pass validation but fail this parse, so they are kept as text
                    // while the raw value stays as it was; "12.5" sets it to 125.
                    bool ret = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double val);
                    if (ret)
                        _powerhW = (ushort)(val*10);
                }
                OnPropertyChanged(nameof(PowerString));
            }
        }

        public int SpeedPercent
        {
            get => _speedPercent;
            set
            {
                // Clamped so the value fits the single byte it is written into; 250 becomes 200
                // and -5 becomes 0.
                if (value < 0)
                    value = 0;
                if (value > 200)
                    value = 200;
                _speedPercent = value;
                OnPropertyChanged(nameof(SpeedPercent));
            }
        }

        private ushort _powerhW;
        private int _speedPercent;

        private bool ValidatePowerString(string value)
        {
            if (value == "" || value == "-")
            {
                return true;
            }

            bool parsed = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double val);
            if (parsed == false)
            {
                return false;
            }
            // 6553.5 is 65535 tenths, the largest ushort.
            if (val > 6553.5 || val < 0)
            {
                return false;
            }

            // Allows at most one decimal: "12.55" gives 125.5, which minus its truncation 125
            // leaves 0.5, so the text is rejected.
            double temp = val * 10;
            short decimaltest = (short) temp;
            if (temp - decimaltest != 0)
            {
                return false;
            }

            return true;
        }

        private string _powerString = "0.0";
    }
}
