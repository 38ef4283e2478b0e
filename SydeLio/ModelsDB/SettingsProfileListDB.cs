using System;
using System.Collections.Generic;
using SQLite;

namespace SydeLio.Models
{
    /// <summary>
    /// SQLite row that links a local auto-incremented key to an optional API key; Settings is kept
    /// outside the table.
    /// </summary>
    public class SettingsProfileListDB
    {
        [PrimaryKey, AutoIncrement]
        public int? KeyId { get; set; }
        public DateTime DateTime { get; set; }
        public int? KeyIdApi { get; set; }
        [Ignore]
        public IList<SettingsBytesDB> Settings { get; set; }
    }
}
