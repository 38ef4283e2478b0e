/*
 * A stored and serialized record of a Bluetooth device, built either from a BLE scan result or
 * from an authenticated-device record. The scan constructor takes the device string (Mac) and the
 * firmware number from one advertisement record. The layout of that record depends on the
 * BtDeviceNames checks on the device name. Properties marked Ignore are not stored in the SQLite
 * table, and those marked JsonIgnore are left out of the JSON that ToString produces.
 */
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Contracts;
using SQLite;
using System;
using System.Linq;

namespace SydeLio.Models
{
    public class DeviceDB
    {
        [PrimaryKey, MaxLength(36)]
        public String DeviceId { get; set; }
        public string DeviceName { get; set; }
        public byte[] Mac { get; set; }
        [Ignore, JsonIgnore]
        public string MacStr { get => Util.BytesToHexString(Mac); }
        public ushort FwVersion { get; set; }
        [Ignore, JsonIgnore]
        public string FwVersionStr { get => new Models.VersionModel(FwVersion).ToString(); }

        public DateTime InsertionTime { get; set; }

        [Ignore, JsonIgnore]
        public int Rssi { get; set; }
        /// <summary>
        /// AutoConnect and GivenName are not stored in the table but still appear in the JSON.
        /// </summary>
        [Ignore]
        public bool AutoConnect { get; set; }
        [Ignore]
        public string GivenName { get; set; } = "";

        public bool IsAuthenticated { get; set; }
        public DateTime? TrialInsertion { get; set; }
        public DateTime? AuthInsertion { get; set; }

        [Ignore, JsonIgnore]
        public string NameWithMac {
            get {
                var name = DeviceName ?? "";
                // Appends the last five hex characters in upper case. Example: MacStr
                // "a1b2c3d4e5f6" gives "Name [4E5F6]". A string of five characters or fewer gets
                // no suffix.
                if (MacStr.Length > 5)
                {
                    name += " [" + MacStr.Substring(MacStr.Length - 5).ToUpper() + "]";
                }
                return name;
            }
        }

        public DeviceDB()
        {
        }

        public DeviceDB(IDevice device)
        {
            DeviceId = device.Id.ToString();
            DeviceName = device.Name;
            Rssi = device.Rssi;

            // Uses the first advertisement record whose type name matches the configured string.
            // If none matches, Mac stays null and FwVersion stays 0.
            var advertisement = device.AdvertisementRecords.FirstOrDefault(x => x.Type.ToString() == MySettings.ADVERTISEMENT_RECORD_NAME);

            if (advertisement != null)
            {
                if (BtDeviceNames.IsBms(DeviceName))
                {
                    // For names that pass IsBms, the whole payload is taken as Mac and no firmware
                    // number is read.
                    Mac = advertisement.Data;
                } else {
                    var macLength = MySettings.MAC_LENGTH_SYDELIO_V2;

                    // A C1 name falls back to the shorter length only when the payload is too
                    // short to hold a full-length Mac plus the version bytes.
                    if (BtDeviceNames.IsC1Device(device.Name) && advertisement.Data.Length < (macLength + MySettings.VERSION_LENGTH)) // C1: shorter MAC and no FW version
                    {
                        macLength = MySettings.MAC_LENGTH_SYDELIO_C1;
                    }

                    if (advertisement.Data.Length >= macLength)
                    {
                        // A payload shorter than macLength leaves Mac null.
                        Mac = advertisement.Data.GetSlice(0, macLength);
                    }

                    if (advertisement.Data.Length >= (macLength + MySettings.VERSION_LENGTH))
                    {
                        // Reads two bytes directly after the Mac. BitConverter uses the machine's
                        // byte order.
                        FwVersion = BitConverter.ToUInt16(advertisement.Data, macLength);
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the stored identity and authentication fields, so Rssi, AutoConnect and
        /// InsertionTime keep their defaults.
        /// </summary>
        public DeviceDB(DeviceAuthenticatedDB device)
        {
            DeviceId = device.DeviceId;
            DeviceName = device.DeviceName;
            Mac = device.Mac;
            FwVersion = device.FwVersion;
            GivenName = device.GivenName;
            IsAuthenticated = device.IsAuthenticated;
            TrialInsertion = device.TrialInsertion;
            AuthInsertion = device.AuthInsertion;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
