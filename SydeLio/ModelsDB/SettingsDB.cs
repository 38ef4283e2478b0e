/*
 * SQLite row storing one setting as a string with a type string, under a unique Id.
 */
using SQLite;
using System;

namespace SydeLio.Models
{
    public class SettingsDB
    {
        [PrimaryKey, MaxLength(36)]
        public string Id { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
