/*
 * Holds one device's authentication row, keyed by device id, and renders it as JSON text that
 * includes the computed MAC and version strings.
 */
using SydeLio.Utils;
using Newtonsoft.Json;
using SQLite;
using System;

namespace SydeLio.Models
{
    /// <summary>
    /// Persisted authentication state for a device. The Ignore properties are computed and are not
    /// stored.
    /// </summary>
    public class DeviceAuthenticatedDB
    {
        [PrimaryKey, MaxLength(36)]
        public String DeviceId { get; set; }
        public String DeviceName { get; set; }
        public String GivenName { get; set; }
        public bool IsAuthenticated { get; set; }
        public DateTime? TrialInsertion { get; set; }
        public DateTime? AuthInsertion { get; set; }
        public ushort FwVersion { get; set; }
        public byte[] Mac { get; set; }
        [Ignore]
        public string MacStr { get => Util.BytesToHexString(Mac); }
        [Ignore]
        public string FwVersionStr { get => new Models.VersionModel(FwVersion).ToString(); }
        public override string ToString()
        {
            // The JSON also includes MacStr and FwVersionStr, because Ignore is a SQLite attribute
            // and does not hide properties from Newtonsoft serialization.
            return JsonConvert.SerializeObject(this);
        }
    }
}
