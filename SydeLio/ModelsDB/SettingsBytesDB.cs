/*
 * SQLite row holding one settings byte block, keyed by Id and tagged with a SetId number.
 */
using SQLite;
using System;

namespace SydeLio.Models
{
    public class SettingsBytesDB
    {
        public int SetId { get; set; }
        [PrimaryKey, MaxLength(36)]
        public String Id { get; set; }
        public byte[] Value { get; set; }
    }
}
