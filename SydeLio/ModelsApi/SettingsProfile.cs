/*
 * Describes a saved settings profile together with its bike, motor, controller and battery
 * details. Both lists start empty rather than null, so a new object can be enumerated at once.
 * user starts null, and version is a ushort, so it ranges from 0 to 65535.
 */
using System.Collections.Generic;

namespace SydeLio.ModelsApi
{
    public class SettingsProfile
    {
        public int id { get; set; }

        public string clone_uuid { get; set; }

        public string user { get; set; } = null;

        public string shop { get; set; }

        public ushort version { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public string bike_model { get; set; }

        public string motor_model { get; set; }

        public string controller_model { get; set; }

        public string battery_nominal_voltage { get; set; }

        public List<SettingBytes> settings_bytes { get; set; } = new List<SettingBytes>();

        public List<SettingFile> settings_files { get; set; } = new List<SettingFile>();
    }
}
