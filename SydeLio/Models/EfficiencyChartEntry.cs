/*
 * Builds one Microcharts entry for an EfficiencyModel, with a label, rounded value text and a
 * colour chosen by efficiency band.
 */
using Microcharts;
using SkiaSharp;

namespace SydeLio.Models
{
    public class EfficiencyChartEntry : ChartEntry
    {
        public EfficiencyChartEntry(EfficiencyModel efficiency, bool useAsLabels) : base((float)efficiency.Value)
        {
            if (useAsLabels)
            {
                // The label is either the distance unit name, empty if null, or the entry's
                // DistanceUnit number.
                Label = UnitsModel.Distance ?? "";
            }
            else
            {
                Label = $"{efficiency.DistanceUnit}";
            }

            // Values below 0.001, negatives included, show "0"; others round to whole numbers,
            // e.g. 12.6 shows "13".
            ValueLabel = efficiency.Value < 0.001 ? "0" : $"{efficiency.Value:F0}";

            // The bar and its value text share the band colour.
            ValueLabelColor = Color = GetColor(efficiency.Value);
        }

        private SKColor GetColor(double value)
        {
            // This starting colour remains only when no band matches, which happens for NaN
            // because every comparison with it is false.
            var returnValue = SKColor.Parse("#6c6c6c");

            if (value < 10)
            {
                returnValue = SKColor.Parse("#25c743");
            }
            else if (value < 20)
            {
                returnValue = SKColor.Parse("#ffee58");
            }
            else if (value < 30)
            {
                returnValue = SKColor.Parse("#ff7b00");
            }
            else if (value >= 30)
            {
                returnValue = SKColor.Parse("#de0a1c");
            }

            return returnValue;
        }
    }
}
