/*
 * SQLite row holding an iOS device identifier and its name.
 */
using SQLite;
using System;

namespace SydeLio.Models
{
    public class DeviceiOSDB
    {
        [PrimaryKey, MaxLength(36)]
        public String DeviceId { get; set; }
        public String DeviceName { get; set; }
    }
}
