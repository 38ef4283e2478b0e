/*
 * Turns a DashboardModel into display strings, level opacities and SVG style-replacement maps.
 * Level, tab and speed-limit state come from the setter methods, while the trip figures are
 * formatted directly in the constructor. None of the properties raise change notification, so
 * DashboardGarvevoViewModel swaps in a whole new instance to refresh the view.
 */
using System;
using SydeLio.Models;
using SydeLio.Utils.Extensions;

using System.Collections.Generic;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// Text and icon state for the Garvevo dashboard, built once from one DashboardModel snapshot.
    /// </summary>
    public class DashboardGarvevoLabelsViewModel : SimpleBaseViewModel
    {
        public string TripTime { get; set; } = "00:00";
        public string Distance { get; set; } = "0.0";
        public string ODO { get; set; } = "0";
        public string MaxSpeed { get; set; } = "0.0";
        public string AverageSpeed { get; set; } = "0.0";

        public double Level1Opacity { get; set; } = 0.3;
        public double Level2Opacity { get; set; } = 0.3;
        public double Level3Opacity { get; set; } = 0.3;

        public Dictionary<string, string> EasySvgImage { get; set; }
        public Dictionary<string, string> UrbanSvgImage { get; set; }
        public Dictionary<string, string> SpeedSvgImage { get; set; }
        public Dictionary<string, string> GarvevoSvgImage { get; set; }
        public Dictionary<string, string> SpeedLimitIcon { get; set; }

        public DashboardGarvevoLabelsViewModel()
        {

        }

        public DashboardGarvevoLabelsViewModel(DashboardModel msg)
        {
            UpdateLevelUI(Utils.Util.GetDisplayLevel(msg.AssistLevel));
            SetSelectedTab(msg.OffRoadMode);
            SetSpeedLimitIcon(msg.OffRoadMode);
            ODO = Extension.GetDashedStr(msg.Range) ?? "";
            // Truncates rather than rounds to one decimal. For example, 12.37 becomes 123.7,
            // truncated to 123, then divided by 10 to give 12.3, padded to width 4.
            Distance = $"{Math.Truncate(msg.Distance * 10) / 10,4:F1}";
            MaxSpeed = $"{msg.MaxSpeed:F1}";
            AverageSpeed = $"{msg.AvgSpeed:F1}";
            // Only the hours and minutes parts are shown and days are dropped, so 25 h 5 min shows
            // as 01:05.
            TripTime = $"{msg.RunningTime.Hours:00}:{msg.RunningTime.Minutes:00}";
        }

        public void UpdateLevelUI(int level)
        {
            // Levels light up cumulatively: level 2 gives opacities 1, 1 and 0.3, while level 0 or
            // below leaves all three at 0.3.
            Level1Opacity = level >= 1 ? 1 : 0.3;
            Level2Opacity = level >= 2 ? 1 : 0.3;
            Level3Opacity = level >= 3 ? 1 : 0.3;
        }


        public void SetSpeedLimitIcon(int mode)
        {
            // Each entry pairs an existing style fragment with its replacement. The icon gets the
            // map only for modes above 1; otherwise it is null.
            Dictionary<string, string> _icon = new Dictionary<string, string> { { "fill: red", "fill: #4d4d4d" }, { "fill: #ff", "fill: #000" } };
            SpeedLimitIcon = mode > 1 ? _icon : null;
        }

        public void SetSelectedTab(int mode)
        {
            EasySvgImage = null;
            UrbanSvgImage = null;
            SpeedSvgImage = null;
            GarvevoSvgImage = null;

            // Exactly one tab receives this map, and any mode outside 0 to 3 falls back to the
            // first tab, as mode 0 does.
            Dictionary<string, string> _selected = new Dictionary<string, string> { { "fill:#000", "fill:#fff" }, { "opacity:0.15", "opacity:0.3" } };

            switch (mode)
            {
                case 0:
                    EasySvgImage = _selected;
                    break;
                case 1:
                    UrbanSvgImage = _selected;
                    break;
                case 2:
                    SpeedSvgImage = _selected;
                    break;
                case 3:
                    GarvevoSvgImage = _selected;
                    break;
                default:
                    EasySvgImage = _selected;
                    break;
            }
        }
    }
}
