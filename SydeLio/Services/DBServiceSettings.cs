/*
 * Keeps display records and app settings in one SQLite database through the Connection inherited
 * from DBServiceBase, which most methods reach with a null-conditional call, so with no connection
 * writes are skipped and reads give null or a default. Display rows in DeviceAuthenticatedDB are
 * found by DeviceId: AuthenticateDevice writes licence or trial state, IsAuthenticatedDevice turns
 * that state into an Authentication value, and SetDeviceName and the UpdateDeviceFrom methods
 * change single fields of rows already stored. String and byte settings are saved and read by Id,
 * and the save methods replace any earlier value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SydeLio.Models;
using SydeLio.Utils;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.Extensions;

namespace SydeLio.Services
{
    /// <summary>
    /// Settings database holding known displays, their authentication or trial state, and app
    /// settings.
    /// </summary>
    public class DBServiceSettings : DBServiceBase
    {
        /// <summary>
        /// TAG and TAG_ID are assigned only after the base constructor has returned, so code run
        /// inside that constructor sees the values they had before.
        /// </summary>
        public DBServiceSettings(string dbFile, string dbKey, bool isEncrypted = true)
            : base(dbFile, dbKey, isEncrypted)
        {
            TAG = nameof(DBServiceSettings);
            // A new Guid per instance, so two services opened on the same file still carry
            // different TAG_ID values.
            TAG_ID = Guid.NewGuid();
        }

        /// <summary>
        /// Lists the four tables that CreateTable sets up on this connection.
        /// </summary>
        protected override void InitialiseTables()
        {
            Connection.CreateTable<DeviceDB>();
            Connection.CreateTable<SettingsDB>();
            Connection.CreateTable<SettingsBytesDB>();
            Connection.CreateTable<DeviceAuthenticatedDB>();
        }

        internal void InsertDevice(DeviceDB device)
        {
            // Local time is used here, while trial and auth stamps elsewhere use UTC.
            device.InsertionTime = DateTime.Now;
            // The local time stamp is set on the passed object even when there is no connection
            // and nothing is stored.
            Connection?.InsertOrReplace(device);
        }

        internal bool CheckDevice(DeviceDB selectedDevice)
        {
            // Stays false on any platform other than Android and iOS.
            bool check = false;
            var deviceId = selectedDevice.DeviceId;

            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                // With no connection the whole chain is null and the comparison gives false.
                check = Connection?.Table<DeviceAndroidDB>().Where(i => i.DeviceId == deviceId).FirstOrDefault() != null;
            }
            else if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                check = Connection?.Table<DeviceiOSDB>().Where(i => i.DeviceId == deviceId).FirstOrDefault() != null;
            }

            return check;
        }

        internal List<DeviceAuthenticatedDB> GetDeviceAuthenticated()
        {
            // Null rather than an empty list when there is no connection; the log then shows an
            // empty count.
            var devices = Connection?.Table<DeviceAuthenticatedDB>().ToList();
            Util.sendInfoLogMessage($"Get all authenticated devices count={devices?.Count}");
            return devices;
        }

        /// <summary>
        /// A full licence stores IsAuthenticated as true. A trial stores it as false and keeps the
        /// first trial start of an existing row, so repeating the trial does not restart the
        /// period.
        /// </summary>
        internal void AuthenticateDevice(DeviceDB selectedDevice, bool isTrial = false)
        {
            // Both stamps start as now, so a full licence also resets TrialInsertion, and a trial
            // call on a licensed display stores IsAuthenticated as false.
            var device = new DeviceAuthenticatedDB
            {
                DeviceId = selectedDevice.DeviceId,
                DeviceName = selectedDevice.DeviceName,
                GivenName = selectedDevice.GivenName,
                IsAuthenticated = true,
                TrialInsertion = DateTime.UtcNow,
                AuthInsertion = DateTime.UtcNow,
                FwVersion = selectedDevice.FwVersion,
                Mac = selectedDevice.Mac,
            };


            if (isTrial)
            {
                Util.sendInfoLogMessage("Trial entered for " + device.DeviceId);

                // Read before the write below, because InsertOrReplace would otherwise lose the
                // earlier trial start.
                DeviceAuthenticatedDB existingDevice = Connection?.Table<DeviceAuthenticatedDB>().Where(i => i.DeviceId == device.DeviceId).FirstOrDefault();
                if (existingDevice != null)
                {
                    // Copied even when null, so a trial on a row made only by SetDeviceName stores
                    // no trial start and is later reported as None.
                    device.TrialInsertion = existingDevice.TrialInsertion;
                }

                device.IsAuthenticated = false;
            }

            Util.sendInfoLogMessage($"Authenticated device {device}");
            // Replaces any row with the same key, so earlier GivenName and stamps are overwritten
            // with the values built above.
            Connection?.InsertOrReplace(device);
        }

        /// <summary>
        /// The order of checks matters: a licence wins over any trial, and a row with no trial
        /// start, such as one created only to store a name, counts as None rather than expired.
        /// </summary>
        internal Authentication IsAuthenticatedDevice(DeviceDB selectedDevice)
        {
            Authentication retVal = Authentication.None;
            var deviceId = selectedDevice.DeviceId;
            DeviceAuthenticatedDB existingDevice = Connection?.Table<DeviceAuthenticatedDB>().Where(i => i.DeviceId == deviceId).FirstOrDefault();
            if (existingDevice != null)
            {
                if (existingDevice.IsAuthenticated)
                {
                    retVal = Authentication.OK;
                }
                else if (!existingDevice.TrialInsertion.HasValue)
                {
                    retVal = Authentication.None;
                }
                else if (existingDevice.TrialInsertion.Value.AddDays(MySettings.TRIAL_DAYS).Ticks > DateTime.UtcNow.Ticks)
                {
                    retVal = Authentication.Trial;
                }
                else
                {
                    retVal = Authentication.TrialExpired;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Keyed by DeviceId; a later row with the same id overwrites an earlier one. Empty when
        /// there is no connection.
        /// </summary>
        public Dictionary<string, DeviceAuthenticatedDB> GetDevicesNames()
        {
            // A new dictionary on each call, so changes by the caller do not reach the database.
            var list = new Dictionary<string, DeviceAuthenticatedDB>();

            var query = Connection?.Table<DeviceAuthenticatedDB>();

            if (query == null)
            {
                return list;
            }

            // Enumerating the table query reads every row of DeviceAuthenticatedDB.
            foreach (DeviceAuthenticatedDB s in query)
            {
                list[s.DeviceId] = s;
            }

            return list;
        }

        /// <summary>
        /// Updates only GivenName of a known device; an unknown device gets a row with no trial or
        /// licence, which IsAuthenticatedDevice reports as None.
        /// </summary>
        public void SetDeviceName(DeviceDB selectedDevice)
        {
            Log.Debug("Try Updating device name " + selectedDevice.DeviceId + " " + selectedDevice.DeviceName);
            // With no connection this is null and the insert branch is taken, where Insert is
            // skipped as well.
            DeviceAuthenticatedDB existingDevice = Connection?.Table<DeviceAuthenticatedDB>().Where(i => i.DeviceId == selectedDevice.DeviceId).FirstOrDefault();

            if (existingDevice != null)
            {
                existingDevice.GivenName = selectedDevice.GivenName;
                Log.Debug("Updating device name " + existingDevice.DeviceId + " " + existingDevice.GivenName);
                // Writes back the row just read with only GivenName changed, so licence, trial and
                // firmware values keep what was stored.
                Connection?.Update(existingDevice);
            }
            else
            {
                var device = new DeviceAuthenticatedDB
                {
                    DeviceId = selectedDevice.DeviceId,
                    DeviceName = selectedDevice.DeviceName,
                    GivenName = selectedDevice.GivenName,
                    IsAuthenticated = false,
                    TrialInsertion = null,
                    AuthInsertion = null,
                    FwVersion = selectedDevice.FwVersion,
                    Mac = selectedDevice.Mac,
                };
                // Plain Insert here, since the lookup above found no row with this DeviceId.
                Connection?.Insert(device);
            }
        }

        /// <summary>
        /// Copies only FwVersion, and only onto a display already stored; an unknown display is not
        /// added.
        /// </summary>
        public void UpdateDeviceFromIdentity(DeviceDB selectedDevice)
        {
            // Devices reported by IsUpdater are never written, so their details do not overwrite
            // the stored display.
            if (BtDeviceNames.IsUpdater(selectedDevice.DeviceName))
            {
                Util.sendInfoLogMessage("Not saving updating from identity because " + selectedDevice.DeviceName);
                return;
            }

            Log.Debug($"Updating device from identity  after={selectedDevice}");
            DeviceAuthenticatedDB existingDevice = Connection?.Table<DeviceAuthenticatedDB>().Where(i => i.DeviceId == selectedDevice.DeviceId).FirstOrDefault();
            if (existingDevice != null)
            {
                Log.Debug($"Updating device from identity  before={existingDevice}");
                existingDevice.FwVersion = selectedDevice.FwVersion;
                Connection?.Update(existingDevice);
            }
        }

        /// <summary>
        /// Copies DeviceName, FwVersion and Mac; GivenName and the licence and trial fields stay as
        /// stored, and unknown displays are not added.
        /// </summary>
        public void UpdateDeviceFromAdvertise(DeviceDB selectedDevice)
        {
            if (BtDeviceNames.IsUpdater(selectedDevice.DeviceName))
            {
                Util.sendInfoLogMessage("Not saving updating from advertise because " + selectedDevice.DeviceName);
                return;
            }

            Log.Debug($"Updating device from advertise  after={selectedDevice}");
            DeviceAuthenticatedDB existingDevice = Connection?.Table<DeviceAuthenticatedDB>().Where(i => i.DeviceId == selectedDevice.DeviceId).FirstOrDefault();
            if (existingDevice != null)
            {
                Log.Debug($"Updating device advertise before={existingDevice}");
                existingDevice.DeviceName = selectedDevice.DeviceName;
                existingDevice.FwVersion = selectedDevice.FwVersion;
                existingDevice.Mac = selectedDevice.Mac;
                Connection?.Update(existingDevice);
            }
        }

        /// <summary>
        /// Copies only DeviceName onto a display already stored.
        /// </summary>
        public void UpdateDeviceFromConnected(DeviceDB selectedDevice)
        {
            if (BtDeviceNames.IsUpdater(selectedDevice.DeviceName))
            {
                Util.sendInfoLogMessage("Not saving updating from connect because " + selectedDevice.DeviceName);
                return;
            }

            Log.Debug($"Updating device from connected  after={selectedDevice}");
            DeviceAuthenticatedDB existingDevice = Connection?.Table<DeviceAuthenticatedDB>().Where(i => i.DeviceId == selectedDevice.DeviceId).FirstOrDefault();
            if (existingDevice != null)
            {
                Log.Debug($"Updating device connected before={existingDevice}");
                existingDevice.DeviceName = selectedDevice.DeviceName;
                Connection?.Update(existingDevice);
            }
        }

        /// <summary>
        /// Returns null when there is no connection and 0 when the query throws.
        /// </summary>
        internal int? CountDevices()
        {
            // Starting at 0 means a SQLiteException leaves 0, while a missing connection makes the
            // assignment below null.
            int? count = 0;
            try
            {
                // The table name comes from a fixed choice of two values, not from input, before
                // it is joined into the SQL text.
                string tableName = "DeviceAndroidDB";
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    tableName = "DeviceiOSDB";
                }
                // Any platform other than iOS counts the Android table.
                count = Connection?.ExecuteScalar<int>("SELECT count(*) FROM " + tableName);
            }
            catch (SQLiteException e)
            {
                Util.sendInfoLogMessage($"Error: {e}");
            }

            return count;
        }

        internal bool CheckDate()
        {
            bool check = false;
            var date = Connection?.Table<PeriodDB>()
                 .Where(i => i.Name == "trial")
                 .FirstOrDefault();
            // Compares against local time, and gives true only when the stored trial date is
            // strictly earlier than now.
            if (date.DateTime < DateTime.Now)
            {
                check = true;
            }

            return check;
        }

        internal void SaveSetting(SettingsDB setting)
        {
            // The value is written to the info log as text.
            Util.sendInfoLogMessage("Save DB " + setting.Id + "=" + setting.Value);
            // Replaces any earlier setting with the same Id.
            Connection?.InsertOrReplace(setting);
        }

        internal SettingsDB GetSetting(string setting)
        {
            // Null when no setting has this Id or when there is no connection.
            SettingsDB _set = Connection?.Table<SettingsDB>()
                 .Where(i => i.Id == setting)
                 .FirstOrDefault();
            Util.sendInfoLogMessage("Get DB " + setting + "=" + _set?.Value);
            return _set;
        }

        internal void SaveSettingBytes(SettingsBytesDB setting)
        {
            // The byte value is logged as hex through HexStr.
            Util.sendInfoLogMessage("Save DB " + setting.Id + "=" + setting.Value.HexStr());
            Connection?.InsertOrReplace(setting);
        }

        internal SettingsBytesDB GetSettingBytes(string setting)
        {
            // Unlike GetSetting, this read is not logged.
            SettingsBytesDB _set = Connection?.Table<SettingsBytesDB>()
                 .Where(i => i.Id == setting)
                 .FirstOrDefault();
            return _set;
        }

        /// <summary>
        /// Newest KeyId first; an empty list when there is no connection.
        /// </summary>
        internal IList<SettingsListDB> GetSettingsList()
        {
            // The ?? fallback gives an empty list when there is no connection, so the count log
            // below always has a list.
            var list = Connection?.Table<SettingsListDB>().OrderByDescending(s => s.KeyId).ToList() ?? new List<SettingsListDB>();
            Log.Debug($"GetSettingsList, Items {list.Count}");
            return list;
        }


        internal List<SettingsBytesDB> GetAllSettingBytes()
        {
            // Null when there is no connection; the count log then shows an empty value.
            var settingsBytes = Connection?.Table<SettingsBytesDB>().ToList();
            Util.sendInfoLogMessage($"Get all settings count={settingsBytes?.Count}");
            return settingsBytes;
        }
    }
}
