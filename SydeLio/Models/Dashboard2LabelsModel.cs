/*
 * Turns one DashboardModel snapshot into the ready-to-show strings of a dashboard screen. The
 * constructor does all the work in one pass. It formats each reading with a fixed width and
 * invariant-culture decimals, chooses instant or average efficiency by speed, picks localized
 * labels, and asks GetRoadBtnText for the mode button text, which also writes a setting.
 * GetValueWithKillo, GetValueWithDecimal and GetDashed are shared formatting helpers, and
 * GetDashed falls back to a placeholder for unusable values. When Util.IsBMS is false, the two
 * battery fields and their labels are reused to show GPS speed and accuracy.
 */
using System;
using System.Globalization;
using SydeLio.Languages;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;

namespace SydeLio.Models
{
    /// <summary>
    /// The constructor fills every *Value property, but of the labels it sets only
    /// BatteryPercentage, RunningTime, RoadBtnText, Efficiency and, in the GPS case, the two
    /// battery labels; SpeedLabel, WattLabel, VoltageLabel, DistanceLabel, RangeLabel and
    /// ChartLabel stay null unless assigned from outside.
    /// </summary>
    public class Dashboard2LabelsModel
    {     
        public string SpeedValue { get; set; }              
        public string WattValue { get; set; }       

        public string VoltageValue { get; set; }
        public string CurrentValue { get; set; }
        public string RunningTimeValue { get; set; }
        public string DistanceValue { get; set; }
        public string RangeValue { get; set; }
        public string BatteryPercentageValue { get; set; }
        public string AssistLevelValue { get; set; }
        public string EfficiencyValue { get; set; }
        public string BatteryEnergyRemainingValue { get; set; }
        public string BatteryTemperatureValue { get; set; }

        public string VoltageLabel { get; set; } 
        public string BatteryPercentageLabel { get; set; }
        public string SpeedLabel { get; set; }
       
        public string WattLabel { get; set; }
                
        public string RunningTimeLabel { get; set; }
        
        public string DistanceLabel { get; set; }
        
        public string RangeLabel { get; set; }

        public string RoadBtnText { get; set; }
          
        public string EfficiencyLabel { get; set; }

        public string ChartLabel { get; set; }
        
        /// <summary>
        /// These two initializers run before the constructor body, so they remain for the BMS case
        /// and are replaced by the GPS labels otherwise.
        /// </summary>
        public string BatteryEnergyRemainingLabel { get; set; } = AppResources.EnergyRemainingWithUnit;

        public string BatteryTemperatureLabel { get; set; } = LocalizationResourceManager.Instance["BatteryTempUnit"];

        public DashboardModel DashboardMsg { get; set; }

        /// <summary>
        /// The assist level as received; AssistLevelValue holds what StaticUtils.GetDisplayedLevel
        /// maps it to.
        /// </summary>
        public int AssistLevelRaw { get; set; }

        
        public Dashboard2LabelsModel(DashboardModel dashboard)
        {            
            DashboardMsg = dashboard;
            // Width 4 with one decimal and invariant culture, so the separator is always a point;
            // e.g. 7.26 becomes " 7.3".
            this.SpeedValue = string.Format(CultureInfo.InvariantCulture, "{0,4:F1}", dashboard.Speed);
            // Below 10000 W the number is shown whole; from 10000 up it is scaled by WattsToKW and
            // gets a K suffix.
            this.WattValue = GetValueWithKillo(dashboard.Watts, 10000);
            this.VoltageValue = string.Format(CultureInfo.InvariantCulture, "{0,4:F1}", dashboard.Voltage);
            // Threshold 100: 12.34 gives "12.3", 150.6 gives " 151".
            this.CurrentValue = GetValueWithDecimal(dashboard.Current, 100);        
            this.RunningTimeValue = string.Format(CultureInfo.InvariantCulture, "{0}", dashboard.RunningTime.ToPrettyFormat());
            // Truncated to one decimal before formatting so the shown distance never rounds up:
            // 3.98 shows " 3.9", not " 4.0".
            this.DistanceValue = string.Format(CultureInfo.InvariantCulture, "{0,4:F1}", Math.Truncate(dashboard.Distance * 10d) / 10d);
            // GetDashed shows "-.-" when Range is double.MaxValue or infinite.
            this.RangeValue = string.Format(CultureInfo.InvariantCulture, "{0}", GetDashed(dashboard.Range, 10));
            // Capped at 100 so an over-full reading shows 100; width 2 pads single digits, e.g. 5
            // becomes " 5".
            this.BatteryPercentageValue = string.Format("{0,2}", Math.Min(100, dashboard.BatteryPercentage));
            this.AssistLevelValue = string.Format("{0}", StaticUtils.GetDisplayedLevel(dashboard.AssistLevel));

            this.AssistLevelRaw = dashboard.AssistLevel;
            // Speed is already in the user's unit here. Above 0.5 the instant Efficiency is shown
            // with threshold 10, otherwise the trip's AvgEfficiency with threshold 100, and
            // EfficiencyLabel gets an "Avg " prefix on the same test.
            this.EfficiencyValue = dashboard.Speed > 0.5 
                ? GetDashed(dashboard.Efficiency, 10)
                : GetDashed(dashboard.AvgEfficiency, 100);

            this.BatteryPercentageLabel = LocalizationResourceManager.Instance["CurrentBatteryPerc"];
            this.RunningTimeLabel = LocalizationResourceManager.Instance["RunningTime"] + " (" + UnitsModel.GetElapsedTimeUnit(dashboard.RunningTime) + ")";
            // Called during construction, so building this model can change
            // MySettings.Default.RalteVanUnlocked.
            this.RoadBtnText = GetRoadBtnText(dashboard) ?? "";

            this.EfficiencyLabel = (dashboard.Speed > 0.5 ? "" : "Avg ") + LocalizationResourceManager.Instance["EfficiencyUnit"];        

            if (Util.IsBMS)
            {
                // Remaining energy times voltage, shown as a whole number in width 4.
                this.BatteryEnergyRemainingValue = string.Format(CultureInfo.InvariantCulture, "{0,4:F0}", dashboard.BatteryEnergyRemaining * dashboard.Voltage);
                this.BatteryTemperatureValue = string.Format(CultureInfo.InvariantCulture, "{0,3:F1}", UnitsModel.GetTemperature(dashboard.BatteryTemp));
            }
            else
            {
                // Without a BMS these fields carry GPS data: Position speed converted with
                // MpsToKph and then to the user's unit, and accuracy as a distance. A null
                // Position makes the whole ?. chain null, so -1 is passed on instead.
                this.BatteryEnergyRemainingValue = string.Format(CultureInfo.InvariantCulture, "{0,4:F1}", UnitsModel.GetSpeed(dashboard?.Position?.Speed * UnitsModel.MpsToKph ?? -1));
                this.BatteryTemperatureValue = string.Format(CultureInfo.InvariantCulture, "{0,4:F1}", UnitsModel.GetDistance(dashboard?.Position?.Accuracy ?? -1));
                this.BatteryEnergyRemainingLabel = $"Speed GPS ({UnitsModel.Speed})";
                this.BatteryTemperatureLabel = "GPS accuracy (m)";
            }
        }

        /// <summary>
        /// Shows whole watts below threshold; at or above it, scales by UnitsModel.WattsToKW and
        /// switches to one decimal with a K suffix. With threshold 10000, 850 gives " 850".
        /// </summary>
        private string GetValueWithKillo(double value, double threshold)
        {
            string format = "{0,4:F0}";
            double valueToDisplay = value;

            if (value >= threshold)
            {
                format = "{0,4:F1}K";
                valueToDisplay = value * UnitsModel.WattsToKW;
            }

            return string.Format(CultureInfo.InvariantCulture, format, valueToDisplay);
        }

        /// <summary>
        /// One decimal below threshold and none at or above it, so the field stays near four
        /// characters; negative values always take the one-decimal branch.
        /// </summary>
        private string GetValueWithDecimal(double value, double threshold)
        {
            string format = "{0,4:F1}";
            
            if (value >= threshold)
            {
                format = "{0,4:F0}";
            }

            return string.Format(CultureInfo.InvariantCulture, format, value);
        }

        /// <summary>
        /// Besides returning the label, this writes RalteVanUnlocked into the settings: it is set
        /// true for modes 0 and 1 when the ECO or SPORT label is shown, and false for mode 3 and
        /// for unknown modes when EPAC is shown.
        /// </summary>
        public string GetRoadBtnText(DashboardModel dashboard)
        {
            // Mode labels are shown when this setting is 1 or the build is RalteVan; otherwise
            // modes 0, 1 and unknown return Road or OffRoad without writing the setting.
            bool settingsShowModeLabel = MySettings.Default.DisplaySettings.ModeLabels == 1;

            switch (dashboard.OffRoadMode)
            {
                case 0:
                    if (!BuildDef.IsRalteVan && !settingsShowModeLabel)
                    {
                        return "Road";
                    }
                    MySettings.Default.RalteVanUnlocked = true;
                    return "ECO";
                case 1:
                    if (!BuildDef.IsRalteVan && !settingsShowModeLabel)
                    {
                        return "OffRoad";
                    }
                    MySettings.Default.RalteVanUnlocked = true;
                    return "SPORT";
                // Mode 3 shows EPAC whatever the build or label setting.
                case 3:
                    MySettings.Default.RalteVanUnlocked = false;
                    return "EPAC";
                // Covers mode 2 and any other value.
                default:
                    if (!BuildDef.IsRalteVan && !settingsShowModeLabel)
                    {
                        return "Road";
                    }
                    MySettings.Default.RalteVanUnlocked = false;
                    return "EPAC";
            }
        }

        /// <summary>
        /// NaN passes this test and goes on to formatting unchanged.
        /// </summary>
        public string GetDashed(double value, double threshold)
        {
            string returnValue = "-.-";

            if (value != double.MaxValue && !double.IsInfinity(value))
            {
                returnValue = GetValueWithDecimal(value, threshold);
            }

            return returnValue;
        }
    }
}
