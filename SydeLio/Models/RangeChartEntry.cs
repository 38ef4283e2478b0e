/*
 * Turns one stored range statistic into a Microcharts entry whose value is the range, labeled by
 * assist level in SI units and colored by mode.
 */
namespace SydeLio.Models
{
    using SydeLio.ModelsDB;
    using SydeLio.Utils;
    using Microcharts;
    using SkiaSharp;
    using System;

    public class RangeChartEntry : ChartEntry
    {
        public RangeChartEntry(RangeStatsDB rangeStat) : base((float)rangeStat.Range)
        {
            Label = $"{SydeLio.Utils.StaticUtils.GetAssistLevel(rangeStat.AssistLevel,Constants.Units.UnitType.SI)}";
            // Values above 10, near zero or negative get no decimals: 25.6 shows "26", while 7.34
            // shows "7.3".
            ValueLabel = rangeStat.Range > 10 || rangeStat.Range < 0.00001 ? $"{rangeStat.Range:F0}" : $"{rangeStat.Range:F1}";

            Color = GetColor(rangeStat);
        }

        SKColor GetColor(RangeStatsDB range)
        {
            SKColor color = SKColor.Parse("#25c743");
            // Mode 1 gets the second color; every other mode keeps the first.
            if(range.Mode == 1)
            {
                color = SKColor.Parse("#ff7b00");
            }
            return color;
        }
    }
}
