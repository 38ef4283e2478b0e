/*
 * Turns a DashboardModel snapshot into the integers a gauge view draws: raw numbers for labels
 * plus arc fill percentages from 0 to 100. The parameterless constructor leaves the first seven
 * values at 100.
 */
using System;
using SydeLio.Utils;
using SydeLio.ViewModels;

namespace SydeLio.Models
{
    public class GaugeModel
    {
        public int Temperature { set; get; } = 100;
        public int Battery { set; get; } = 100;
        public int Speed { set; get; } = 100;
        public int PowerLeft { set; get; } = 100;
        public int PowerLeftValue { set; get; } = 100;
        public int PowerRight { set; get; } = 100;
        public int PowerRightValue { set; get; } = 100;
        public int PowerLeftMax { set; get; }
        public int PowerRightMax { set; get; }
        public int Level { set; get; }
        public bool DrawMainGauges { set; get; }
        private static int MaxArcValueLeft { get; set; } = 40; // eff = Wh/km
        private static int MaxArcValueRight { get; set; } = 1500; // power = W

        public GaugeModel()
        {
        }

        public GaugeModel(DashboardModel msg)
        {
            Battery = msg.BatteryPercentage;
            Speed = (int)msg.Speed;
            // 0xFF is read as no reading and shown as 0; other values are capped at 100.
            Temperature = msg.DisplayTemp == 0xFF ? 0 : Math.Min(100,msg.DisplayTemp);
            DrawMainGauges = msg.OffRoadMode % 2 == 1;
            PowerRightValue = (int)msg.Watts;
            PowerRight = GetArcValue((int)msg.Watts, MaxArcValueRight);
            // Infinite or MaxValue efficiency becomes 0, and anything else is capped at 500 before
            // the int cast.
            var eff = double.IsInfinity(msg.Efficiency) || msg.Efficiency == double.MaxValue ? 0 : Math.Min(500,msg.Efficiency);           
            PowerLeftValue = (int)eff;
            PowerLeft = GetArcValue((int)eff, MaxArcValueLeft);
            Level = msg.AssistLevel.GetDisplayLevel();
        }

        private int GetArcValue(int value, int maxArcValue)
        {
            // Integer percentage of the arc's full scale, capped at 100: 750 W against 1500 gives
            // 50, and 3000 W gives 100.
            return Math.Min(100, value * 100 / maxArcValue);
        }
    }
}
