/*
 * Holds one battery management status reading with voltage, current, capacities, cycle count and
 * raw temperature readings, and derives an average temperature from them.
 */
using SydeLio.Utils.Extensions;
using System.Collections.Generic;
using System;

namespace SydeLio.Models
{
    public class LiveBmsStatusMwModel
    {
        public double TotalVoltage { get; set; }
        public double Current { get; set; }
        public double RemainingCapacity { get; set; }
        public double TypicalCapacity { get; set; }
        public int CycleTimes { get; set; }
        public int RSOC { get; set; }
        public int BatterySeriesNumber { get; set; }
        public List<int> Temperatures { get; set; } = new List<int>();
        public int NTCNumber { get; set; }
        public double AvgTemp
        {
            get
            {
                // With no readings it returns 0 rather than dividing by zero.
                if(Temperatures.Count == 0)
                {
                    return 0;
                }
                int summ = 0;
                for (int i = 0; i < Temperatures.Count; i++)
                {
                    summ += Temperatures[i];
                }
                // Integer division truncates the mean before the offset: readings 2981 and 2992
                // sum to 5973, which averages to 2986 and gives (2986 - 2731) / 10 = 25.5.
                return (summ / Temperatures.Count - 2731.0) / 10.0;
            }
        }

        public override string ToString()
        {            
            // Voltage and current are truncated to ushort and shown as bytes in BitConverter's
            // platform byte order.
            return $"Voltage={TotalVoltage} - {BitConverter.GetBytes((ushort)TotalVoltage).HexStr()}; Current={Current} - {BitConverter.GetBytes((ushort)Current).HexStr()}; RemainingCapacity={RemainingCapacity}, TypicalCapacity={TypicalCapacity}, CycleTimes={CycleTimes}, RSOC={RSOC}, BatterySeriesNumber={BatterySeriesNumber}, NTCN={NTCNumber}, AvgTemp={AvgTemp}";
        }
    }
}
