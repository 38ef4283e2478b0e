/*
 * Sorts Bluetooth device names into families and maps each name to a GATT service UUID plus write
 * and read characteristic UUIDs. Every check is an exact, case-sensitive == against the string
 * constants below, so a null or unlisted name fails each family test and takes the default branch
 * of GetUUIDs. AcceptedServices runs the BuildDef allowed-name lists through GetUUIDs to collect
 * the service GUIDs. IsCompatibleWithDeviceModel pairs each updater name with the model strings it
 * accepts.
 */
using System;
using System.Collections.Generic;
using SydeLio.Utils.Definitions;

namespace SydeLio.Utils
{
    public static class BtDeviceNames
    {
        /// <summary>
        /// Matches exactly the five names that GetUUIDs puts in the ff00 service group; the two
        /// lists are kept separately and must agree by hand.
        /// </summary>
        public static bool IsBms(string deviceName) =>
            deviceName == XiaoxiangBms
            || deviceName == NorviMexSkate
            || deviceName == QuanovexSkate
            || deviceName == QuanovexScooter
            || deviceName == QuanovexPatinete;

        /// <summary>
        /// Extension method over the same ten names that GetUUIDs routes to the FE59 service group;
        /// a null string returns false because each test is a plain ==.
        /// </summary>
        public static bool IsUpdater(this string deviceName) =>
            deviceName == SydeLioBL
            || deviceName == DispUpdV2
            || deviceName == DispUpdV3
            || deviceName == DispUpdV2R
            || deviceName == DispUpdC1
            || deviceName == DispUpdC1R
            || deviceName == DispUpdC1C
            || deviceName == DispUpdS1
            || deviceName == DispUpdS1R
            || deviceName == DispUpdS1C;

        /// <summary>
        /// A strict subset of IsUpdater that leaves out DispUpdV3, DispUpdC1R and DispUpdS1R, so
        /// those three are updaters for which this returns false.
        /// </summary>
        public static bool IsUuid16Updater(this string deviceName) =>
            deviceName == SydeLioBL
            || deviceName == DispUpdV2
            || deviceName == DispUpdV2R
            || deviceName == DispUpdC1
            || deviceName == DispUpdC1C
            || deviceName == DispUpdS1
            || deviceName == DispUpdS1C;

        /// <summary>
        /// FE 59 are the two bytes of the 16-bit value inside the updater service UUID
        /// 0000FE59-...; readonly fixes only the array reference, so any caller can still overwrite
        /// its elements.
        /// </summary>
        public static readonly byte[] NrfUuuid16bit = { 0xFE, 0x59 };
        /// <summary>
        /// FF 00 matches the 16-bit value in the 0000ff00-... service UUID that GetUUIDs returns
        /// for the IsBms names.
        /// </summary>
        public static readonly byte[] BmsUuuid16bit = { 0xFF, 0x00 };

        /// <summary>
        /// Names are compared with ==, so they must match the incoming device name exactly,
        /// including case and spaces.
        /// </summary>
        public const string SydeLioV2 = "SydeLio V2";
        public const string SydeLioV2R = "SydeLio V2R";
        public const string SydeLioC1 = "SydeLio C1";
        public const string SydeLioC1R = "SydeLio C1R";
        public const string SydeLioS1 = "SydeLio S1";
        public const string SydeLioS1R = "SydeLio S1R";
        public const string XiaoxiangBms = "xiaoxiang BMS";
        public const string NorviMexBike = "NorviMex Bike";
        public const string NorviMexSkate = "NorviMex Skate";
        public const string QuanovexSkate = "Quanovex Skate";
        public const string QuanovexBike = "Quanovex Bike";
        public const string QuanovexScooter = "Quanovex Scooter";
        public const string QuanovexPatinete = "Quanovex Patinete";
        public const string SydeLioBL = "SydeLioBL";
        public const string DispUpdV2 = "DispUpdV2";
        public const string DispUpdV3 = "DispUpdV3";
        public const string DispUpdV2R = "DispUpdV2R";
        public const string DispUpdC1 = "DispUpdC1";
        public const string DispUpdC1R = "DispUpdC1R";
        public const string DispUpdC1C = "DispUpdC1C";
        public const string DispUpdS1 = "DispUpdS1";
        public const string DispUpdS1R = "DispUpdS1R";
        public const string DispUpdS1C = "DispUpdS1C";
        /// <summary>
        /// DM03 belongs to none of the family checks and is the only name given the 6e400001
        /// service in GetUUIDs.
        /// </summary>
        public const string DM03 = "DM03";

        /// <summary>
        /// Besides the V2 names, the V2 family takes in all five IsBms names, both Bike names,
        /// SydeLioBL and the V2 updaters, but not DispUpdV3.
        /// </summary>
        public static bool IsV2Device(string deviceName) =>
            deviceName == SydeLioV2
            || deviceName == SydeLioV2R
            || deviceName == XiaoxiangBms
            || deviceName == NorviMexBike
            || deviceName == NorviMexSkate
            || deviceName == QuanovexSkate
            || deviceName == QuanovexBike
            || deviceName == QuanovexScooter
            || deviceName == QuanovexPatinete
            || deviceName == SydeLioBL
            || deviceName == DispUpdV2
            || deviceName == DispUpdV2R;

        /// <summary>
        /// DispUpdV3 counts as a C1-family updater here, not as a V2 device.
        /// </summary>
        public static bool IsC1Device(string deviceName) =>
            deviceName == SydeLioC1
            || deviceName == SydeLioC1R
            || deviceName == DispUpdC1
            || deviceName == DispUpdV3
            || deviceName == DispUpdC1R
            || deviceName == DispUpdC1C;


        public static bool IsS1Device(string deviceName) =>
            deviceName == SydeLioS1
            || deviceName == SydeLioS1R
            || deviceName == DispUpdS1
            || deviceName == DispUpdS1R
            || deviceName == DispUpdS1C;

        /// <summary>
        /// Builds a new descriptor object on every call, so a caller that edits the result affects
        /// no other caller.
        /// </summary>
        public static Models.BtDescriptors GetUUIDs(string name)
        {
            Log.Debug($"GetUUIDs with name {name}");
            switch (name)
            {
                case SydeLioV2:
                case SydeLioV2R:
                case NorviMexBike:
                case QuanovexBike:
                case SydeLioC1:
                case SydeLioC1R:
                case SydeLioS1:
                case SydeLioS1R:
                    return new Models.BtDescriptors {
                        ServiceUUID = "e7be0001-daae-bbb7-e711-a8dbea57019a",
                        CharacteristicWriteUUID = "e7be0e02-daae-bbb7-e711-a8dbea57019a",
                        CharacteristicReadUUID = "e7be0e03-daae-bbb7-e711-a8dbea57019a"
                    };
                // These UUIDs are 16-bit values expanded with the standard Bluetooth base UUID
                // 0000xxxx-0000-1000-8000-00805f9b34fb.
                case XiaoxiangBms:
                case NorviMexSkate:
                case QuanovexSkate:
                case QuanovexScooter:
                case QuanovexPatinete:
                    return new Models.BtDescriptors {
                        ServiceUUID = "0000ff00-0000-1000-8000-00805f9b34fb",
                        CharacteristicWriteUUID = "0000ff02-0000-1000-8000-00805f9b34fb",
                        CharacteristicReadUUID = "0000ff01-0000-1000-8000-00805f9b34fb"
                    };
                case SydeLioBL:
                case DispUpdV2:
                case DispUpdV2R:
                case DispUpdV3:
                case DispUpdC1:
                case DispUpdC1R:
                case DispUpdC1C:
                case DispUpdS1:
                case DispUpdS1R:
                case DispUpdS1C:
                    return new Models.BtDescriptors {
                        ServiceUUID = "0000FE59-0000-1000-8000-00805F9B34FB",
                        CharacteristicWriteUUID = "8EC90002-F315-4F60-9FB8-838830DAEA50",
                        CharacteristicReadUUID = "8EC90001-F315-4F60-9FB8-838830DAEA50",
                    };
                case DM03:
                    return new Models.BtDescriptors
                    {
                        ServiceUUID = "6e400001-b5a3-f393-e0a9-e50e24dcca9e",
                        CharacteristicWriteUUID = "6e400002-b5a3-f393-e0a9-e50e24dcca9e",
                        CharacteristicReadUUID = "6e400003-b5a3-f393-e0a9-e50e24dcca9e",
                    };
                // A switch on a null string takes default, so null and every unlisted name get the
                // first group's three UUIDs and GetUUIDs always returns a descriptor.
                default:
                    return new Models.BtDescriptors {
                        ServiceUUID = "e7be0001-daae-bbb7-e711-a8dbea57019a",
                        CharacteristicWriteUUID = "e7be0e02-daae-bbb7-e711-a8dbea57019a",
                        CharacteristicReadUUID = "e7be0e03-daae-bbb7-e711-a8dbea57019a"
                    };
            }
        }

        /// <summary>
        /// An empty or null name returns true, so no model is enforced. Each updater name accepts
        /// only the model strings listed for it, and every other name, including ordinary device
        /// names, returns false. For example, DispUpdV2 accepts three models and DispUpdV2R accepts
        /// one, so DispUpdV2R paired with a DispUpdV2 model is false.
        /// </summary>
        public static bool IsCompatibleWithDeviceModel(string btDeviceName, string device_model)
        {
            if (btDeviceName == null || btDeviceName == "")
                return true;

            switch (btDeviceName)
            {
                case SydeLioBL:
                case DispUpdV2:
                    return device_model == "SW102" || device_model == "SW102-2" || device_model == "SW102-3";
                case DispUpdV2R:
                    return device_model == "SW102R";
                // DispUpdV3 and DispUpdC1 accept the same single model.
                case DispUpdV3:
                case DispUpdC1:
                    return device_model == "DM02";
                case DispUpdC1R:
                    return device_model == "DM02R";
                case DispUpdC1C:
                    return device_model == "DM02C";
                case DispUpdS1:
                    return device_model == "SWT102";
                case DispUpdS1R:
                    return device_model == "SWT102R";
                case DispUpdS1C:
                    return device_model == "SWT102C";
                default:
                    return false;
            }
        }

        /// <summary>
        /// Rebuilt on every get: each allowed device and updater name is mapped through GetUUIDs
        /// and the HashSet drops duplicates, so three allowed names sharing one service yield one
        /// GUID. Unknown names hit the default case, so every listed name adds a service; the order
        /// of the returned list is not defined.
        /// </summary>
        public static List<Guid> AcceptedServices
        {
            get
            {
                HashSet<Guid> AcceptedServicesSet = new HashSet<Guid>();

                foreach (string deviceName in BuildDef.AllowedDevicesName) {
                    // new Guid parses hex digits regardless of case, so uppercase and lowercase
                    // strings for the same service give equal Guid values and dedupe.
                    AcceptedServicesSet.Add(new Guid(BtDeviceNames.GetUUIDs(deviceName).ServiceUUID));
                }
                foreach (string name in BuildDef.AllowedUpdatersName) {
                    AcceptedServicesSet.Add(new Guid(BtDeviceNames.GetUUIDs(name).ServiceUUID));
                }

                return new List<Guid>(AcceptedServicesSet);
            }
        }
    }
}
