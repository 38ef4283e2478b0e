/*
 * One stored trip entry: start time, duration, distance, name, type, average efficiency and device
 * MAC. ToString prints the key, the time and the MAC in hex.
 */
using SydeLio.Utils.Extensions;
using SQLite;
using System;

namespace SydeLio.Models
{
    public class TripListDB
    {
        [PrimaryKey, AutoIncrement] public int? KeyId { get; set; }

        public DateTime DateTime { get; set; }

        public long Time { get; set; }

        public double Distance { get; set; }

        public string Name { get; set; }

        public string TripType { get; set; }

        public double AvgEfficiency { get; set; }

        public byte[] DeviceMac { get; set; }

        public override string ToString()
        {
            return $"Trip: {this.KeyId}, {this.DateTime} {this.DeviceMac.HexStr()}";
        }
    }
}
