/*
 * Display model for a settings profile received from the API. The constructor copies the profile
 * fields with fallbacks, and two computed properties classify the named settings byte blocks.
 * BytesNameToType maps each block name to a group label or to null. Labels turns those labels into
 * a distinct list for display, and SupportedProtocols turns them into a set of bike protocols,
 * adding each protocol together with its swap variant. Both properties read settings_bytes on
 * every access, so it must not be null.
 */
using SydeLio.ModelsApi;
using static SydeLio.Utils.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SydeLio.Models
{
    public class SettingProfileListModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<SettingBytes> settings_bytes { get; set; }
        public List<SettingFile> settings_files { get; set; }
        public string Author { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// A null Author still yields the prefix, giving "by ".
        /// </summary>
        public string Subtitle { get => "by " + Author; }
        public string CloneId { get; set; }

        public string Type { get; set; }
        public string BikeModel { get; set; }
        public string MotorModel { get; set; }
        public string ControllerModel { get; set; }
        public string NominalVoltage { get; set; }

        public SettingProfileListModel()
        {
        }

        public SettingProfileListModel(SettingsProfile profile)
        {
            // The packed version number is decoded by VersionModel; for example, 10203 becomes
            // "v1.2.3".
            VersionModel version = new VersionModel(profile.version);
            CloneId = profile.clone_uuid;
            // Falls back from user to shop, and then to "anonymous" when both are null.
            Author = profile.user ?? profile.shop ?? "anonymous";
            Version = version.ToString();
            // Name and Description become empty strings instead of null, while the bike, motor,
            // controller and voltage fields may stay null.
            Name = profile.name ?? "";
            Description = profile.description ?? "";

            BikeModel = profile.bike_model;
            MotorModel = profile.motor_model;
            ControllerModel = profile.controller_model;
            NominalVoltage = profile.battery_nominal_voltage;

            settings_bytes = profile.settings_bytes;
            settings_files = profile.settings_files;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so a name that differs by even one character falls
        /// to the default and returns null, which the callers filter out.
        /// </summary>
        private string BytesNameToType(string name)
        {
            switch (name)
            {
                case "NewDisplaySettings":
                    return "Display";
                case "AsssitLevelsMapRoad":
                case "AsssitLevelsMapOffRoad":
                    return "Levels";
                case "AsiSettingsRoad":
                case "AsiSettingsOffRoad":
                case "AsiLunaSettingsRoad":
                case "AsiLunaSettingsOffRoad":
                    return "ASI";
                case "BafangMotorTorque":
                case "BafangMotorBasicRead":
                case "BafangMotorPedalRead":
                case "BafangMotorThrottleRead":
                case "BafangEPACPedal":
                case "BafangRoadPedal":
                case "BafangOffRoadPedal":
                case "BafangEPACThrottle":
                case "BafangRoadThrottle":
                case "BafangOffRoadThrottle":
                case "BafangEPACBasic":
                case "BafangRoadBasic":
                case "BafangOffRoadBasic":
                case "BafangDisplayReadAll":
                    return "Bafang";
                case "CANBafangMotorVersion":
                case "CANBafang6011Road":
                case "CANBafangBasicSettings":
                    return "CAN Bafang";
                case "LishuiSettingsRoad":
                case "LishuiSettingsOffRoad":
                case "LishuiReadAll":
                    return "Lishui";
                case "KuntengRoad":
                case "KuntengOffRoad":
                case "KuntengReadAll":
                    return "Kunteng";
                case "Li2LiveRead":
                    return "Li2";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a new collection on every read. Distinct keeps the first occurrence of each
        /// label, so the labels appear in the order of settings_bytes.
        /// </summary>
        public ObservableCollection<string> Labels
        {
            get
            {
                // filter out null values and duplicates (Distinct() method)
                return new ObservableCollection<string>(settings_bytes
                .Select(b => BytesNameToType(b.name))
                .Where(s => s != null)
                .Distinct());
            }
        }

        public List<BikeProtocol> SupportedProtocols
        {
            get
            {
                // use a HashSet to automatically remove duplicate values
                HashSet<BikeProtocol> protocols = new HashSet<BikeProtocol>();

                // Only the ASI, Bafang, Lishui and Kunteng labels add protocols. A profile whose
                // blocks map only to "Display", "Levels", "CAN Bafang" or "Li2" returns an empty
                // list.
                foreach (var item in settings_bytes)
                {
                    string label = BytesNameToType(item.name);
                    if (label == "ASI")
                    {
                        protocols.Add(BikeProtocol.Asi);
                        protocols.Add(BikeProtocol.AsiSwap);
                    }
                    if (label == "Bafang")
                    {
                        protocols.Add(BikeProtocol.Bafang);
                        protocols.Add(BikeProtocol.BafangSwap);
                    }
                    if (label == "Lishui")
                    {
                        protocols.Add(BikeProtocol.Lishui);
                        protocols.Add(BikeProtocol.LishuiSwap);
                    }
                    if (label == "Kunteng")
                    {
                        protocols.Add(BikeProtocol.Kunteng);
                        protocols.Add(BikeProtocol.KuntengSwap);
                    }
                }

                // The list follows HashSet enumeration, which does not guarantee any order.
                return protocols.ToList();
            }
        }

        public override string ToString()
        {
            return "SettingProfileListModel: " + Author + " - " + Name;
        }
    }
}
