/*
 * Presents a DashboardModel as formatted strings for a dashboard view. When Util.IsBMS is true,
 * the labels show battery temperature instead of assist level. Setting Dashboard raises
 * notifications for the computed properties that read it. GetRoadBtnText both picks the mode label
 * and, depending on mode and build, writes MySettings.Default.RalteVanUnlocked, so reading
 * RoadBtnText can change a stored setting.
 */
using SydeLio.Models;
using System;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class DashboardViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Read on every access, so labels follow Util.IsBMS as it stands when a binding reads
        /// them.
        /// </summary>
        private bool IsBMS { get => Utils.Util.IsBMS; }
        private DashboardModel _dashboard;
        public DashboardModel Dashboard
        {
            get => _dashboard;
            set
            {
                SetProperty(ref _dashboard, value);

                OnPropertyChanged("RunningTime");
                OnPropertyChanged("SpeedValue");
                OnPropertyChanged("WattValue");
                OnPropertyChanged("VoltageValue");
                OnPropertyChanged("EfficiencyValue");
                OnPropertyChanged("RunningTimeValue");
                OnPropertyChanged("DistanceValue");
                OnPropertyChanged("RangeValue");
                OnPropertyChanged("BatteryPercentageValue");
                OnPropertyChanged("AssistLevelValue");
                OnPropertyChanged("RoadBtnText");
                OnPropertyChanged("BatteryUsedLabel");
                OnPropertyChanged("AssistLevelLabel");
            }
        }

        public bool IsBrandTextVisible { get; set; } = true;

        private string _brandImgSoruce = "";

        public DashboardViewModel(DashboardModel model)
        {
            Dashboard = model;
        }

        public string BrandName => LocalizationResourceManager.Instance["BrandName"];


        public bool IsBrandImgVisible => !IsBrandTextVisible;
        public string BrandImgSource { get => _brandImgSoruce; set => SetProperty(ref _brandImgSoruce, value); }
        public string BrandImgWhiteSource { get; set; }

        public string BrandImgBlackSource { get; set; }

        public string AssistLevelLabel => IsBMS ? "Temperature (°C)" : "Assist Level";

        public string SpeedValue => $"{Dashboard.Speed,4:F1}";
        public string WattValue => $"{Dashboard.Watts,4:F0}";
        public string VoltageValue => $"{Dashboard.Voltage,4:F1}";
        /// <summary>
        /// Minutes are total minutes and do not wrap at 60, so 1 h 5 min 7 s shows as 65:07.
        /// </summary>
        public string RunningTimeValue => $"{Math.Truncate(Dashboard.RunningTime.TotalMinutes):00}:{Dashboard.RunningTime.Seconds:00}";
        public string DistanceValue => $"{Dashboard.Distance,4:F1}";
        /// <summary>
        /// Capped at 100 and padded to width 2, so 7 gives " 7" and 120 gives "100".
        /// </summary>
        public string BatteryPercentageValue => $"{Math.Min(100, Dashboard.BatteryPercentage),2}";
        public string AssistLevelValue => IsBMS ? $"{Dashboard.BatteryTemp:F1}" : $"{Dashboard.AssistLevel}";
        public string RoadBtnText => GetRoadBtnText(Dashboard);
        public bool AreAssistButtonsVisible
        {
            get => !IsBMS;
        }

        public string GetRoadBtnText(DashboardModel dashboard)
        {
            // In builds other than RalteVan, mode 1 gives OffRoad, mode 3 gives EPAC and every
            // other mode gives Road.
            switch (dashboard.OffRoadMode)
            {
                case 0:
                    // RalteVan builds show ECO or SPORT for modes 0 and 1 and set RalteVanUnlocked
                    // to true; unknown modes show EPAC and set it to false.
                    if (!Utils.Definitions.BuildDef.IsRalteVan)
                    {
                        return "Road";
                    }
                    Utils.MySettings.Default.RalteVanUnlocked = true;
                    return "ECO";
                case 1:
                    if (!Utils.Definitions.BuildDef.IsRalteVan)
                    {
                        return "OffRoad";
                    }
                    Utils.MySettings.Default.RalteVanUnlocked = true;
                    return "SPORT";
                // Mode 3 clears RalteVanUnlocked in every build, not only in RalteVan builds.
                case 3:
                    Utils.MySettings.Default.RalteVanUnlocked = false;
                    return "EPAC";
                default:
                    if (!Utils.Definitions.BuildDef.IsRalteVan)
                    {
                        return "Road";
                    }
                    Utils.MySettings.Default.RalteVanUnlocked = false;
                    return "EPAC";
            }
        }

        /// <summary>
        /// Converts the input efficiency to string
        /// DOUBLE.MaxValue results to -.-
        /// </summary>
        public string EfficiencyValue
        {
            get
            {
                var efficiency = "";
                var value = Dashboard.Efficiency;
                // Both double.MaxValue and either infinity give -.-, while NaN falls through to
                // the format below.
                if (value == double.MaxValue || double.IsInfinity(value))
                {
                    efficiency = "-.-";
                }
                else
                {
                    // Width 4 with one decimal, so 12.34 gives "12.3" and 3 gives " 3.0".
                    efficiency = $"{value,4:F1}";
                }
                return efficiency;
            }
        }
    }
}
