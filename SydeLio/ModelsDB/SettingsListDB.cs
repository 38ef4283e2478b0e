/*
 * SQLite row describing a saved settings list, with an auto-incremented key. Settings and
 * ProtocolStr are not stored as columns: Settings must be filled separately, and ProtocolStr is
 * derived from Protocol on each read.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SydeLio.Utils.Definitions;

namespace SydeLio.Models
{
    public class SettingsListDB
    {
        [PrimaryKey, AutoIncrement]
        public int? KeyId { get; set; }
        public DateTime DateTime { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte Protocol { get; set; }
        public string Voltage { get; set; }
        public string Author { get; set; }
        [Ignore]
        public IList<SettingsBytesDB> Settings { get; set; }
        [Ignore]
        public string ProtocolStr { get => Defs.GetProtocolName(Protocol); }
    }
}
