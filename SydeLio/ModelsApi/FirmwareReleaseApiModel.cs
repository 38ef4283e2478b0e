/*
 * Describes one firmware release: version, build type, stability flag, date, notes, target device
 * model, and its file as a nested FileFiler.
 */
using System;

namespace SydeLio.ModelsApi
{
    public class FirmwareReleaseApiModel
    {
        public string id { get; set; }
        public string build_type { get; set; }
        public bool is_stable { get; set; }
        public string version { get; set; }
        public DateTime date { get; set; }
        public string notes { get; set; }
        public FileFiler file { get; set; }
        public string device_model { get; set; }

    }
}
