/*
 * Describes the display's identity and derives a numeric and a text version from VersionMid and
 * VersionMaj.
 */
using SydeLio.Utils.Extensions;

namespace SydeLio.Models
{
    public class DisplayIdentityModel
    {
        public byte[] MACAddress { get; set; }
        public byte VersionMid { get; set; }
        public byte VersionMaj { get; set; }
        public byte Release { get; set; }
        /// <summary>
        /// VersionMid 3 and VersionMaj 7 give 20307; even 255 and 255 give 45755, which fits in a
        /// ushort.
        /// </summary>
        public ushort VersionNumber => (ushort)(20000 + VersionMid * 100 + VersionMaj);
        public string MACAddressStr => MACAddress.HexStr();    
        
        public string VersionStr
        {
            get
            {
                // The same inputs give "v2.3.07", with " Beta" added when Release is 0.
                var beta = Release == 0 ? " Beta" : "";
                return $"v2.{VersionMid}.{VersionMaj:00}{beta}";
            }
        }
    }
}
