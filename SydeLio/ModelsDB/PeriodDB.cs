/*
 * SQLite row storing one timestamp under a unique name of at most 20 characters.
 */
using SQLite;
using System;

namespace SydeLio.Models
{
    public class PeriodDB
    {
        [PrimaryKey, MaxLength(20)]
        public string Name { get; set; }
        public DateTime DateTime { get; set; }
    }
}
