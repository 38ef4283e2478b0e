/*
 * Pairs a road mode and an off-road mode, each with its own eleven current and speed values, and
 * builds a write frame from them. WriteFrame passes the request command bytes, the road frame and
 * the off-road frame to ConcatArrays in that order. It reads both modes' current values on every
 * access.
 */
using SydeLio.Models;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using System.Collections.Generic;

namespace SydeLio.ViewModels
{
    public class LishuiAdvancedSettingsViewModel : SimpleBaseViewModel
    {
        public LishuiAdvancedModeViewModel Road { get; set; }
        public LishuiAdvancedModeViewModel OffRoad { get; set; }

        public double _MaxCurrent;
        public double MaxCurrent
        {
            get => _MaxCurrent;
            set => SetProperty(ref _MaxCurrent, value);
        }

        public double _MaxSpeed;
        public double MaxSpeed
        {
            get => _MaxSpeed;
            set => SetProperty(ref _MaxSpeed, value);
        }

        public List<string> TitleAssist { get; set; }


        public string CurrentUnit => UnitsModel.Current;
        public string SpeedUnit => UnitsModel.Speed;

        public LishuiAdvancedSettingsViewModel()
        {
            Road = new LishuiAdvancedModeViewModel();
            OffRoad = new LishuiAdvancedModeViewModel();
            TitleAssist = GetTitles();
            // Starting limits; 255 is also the largest value a single byte in each mode's frame
            // can hold.
            MaxCurrent = 63;
            MaxSpeed = 255;
        }

        private List<string> GetTitles()
        {
            var list = new List<string>();
            for (var i = 0; i < 10; i++)
            {
                // Produces the ten labels "Assist 0" through "Assist 9".
                list.Add($"Assist {i}");
            }
            return list;
        }

        public byte[] WriteFrame
        {
            get
            {
                var requestWrite = Request.bafangBasicWriteCommand;
                var dataFrame = Extension.ConcatArrays(new[] { Road.DataFrame, OffRoad.DataFrame });
                return Extension.ConcatArrays(new[] { requestWrite, dataFrame });
            }
        }
    }
}
