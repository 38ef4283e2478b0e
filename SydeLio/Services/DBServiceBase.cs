/*
 * Opens a SQLite connection from a file path and key, proves it works with a schema query, and
 * records the outcome in IsDB. The constructor calls the virtual InitialiseTables only after a
 * successful open, so subclasses can create their tables there. This call runs before a derived
 * class's constructor body, so overrides cannot rely on fields that body sets. On failure
 * Connection is null and the user sees a toast.
 */
using SQLite;
using System;
using SydeLio.Utils;
using Plugin.BLE.Abstractions.Contracts;

namespace SydeLio.Services
{
    public class DBServiceBase
    {
        protected string TAG;
        protected Guid TAG_ID;

        protected SQLiteConnection Connection { get; set; }
        public bool IsDB { get; private set; }
        public Models.DeviceDB Device { get; set; }

        public string DBFile { get; set; }

        protected virtual void InitialiseTables()
        {
        }

        public DBServiceBase(string dbFile, string dbKey, bool isEncrypted = true)
        {
            DBFile = dbFile;
            Connection = InitConnection(dbFile, dbKey, isEncrypted);
            if (IsDB)
            {
                InitialiseTables();
            }
        }

        private SQLiteConnection InitConnection(string dbFile, string dbKey, bool isEncrypted)
        {
            Log.Debug("DBFile: " + dbFile);

            try
            {
                SQLiteConnection conn = new SQLiteConnection(new SQLiteConnectionString(dbFile, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks: true, dbKey, dateTimeStringFormat: "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff"));

                if (StoredSettings.AppVersion.CompareTo(new Version(2, 5, 6)) < 0)
                {
                    Util.sendInfoLogMessage("Running cipher_migrate");
                    conn?.Query<int>("PRAGMA cipher_migrate");
                }

                // This count query forces a real read of the schema, so a file that cannot be
                // opened or read with the key throws here and lands in the catch.
                conn.Query<int>("SELECT count(*) FROM sqlite_master");
                IsDB = true;
                Log.Debug("DB connection OK: " + dbFile);
                return conn;
            }
            catch (Exception ex)
            {
                // Connection becomes null here, so code using it should check IsDB first.
                IsDB = false;
                Log.Debug("DB opening error: " + ex.Message);
                Util.ToastAlert(LocalizationResourceManager.Instance["ErrorOpeningDB"]);
                return null;
            }
        }

        internal void StopService()
        {
            Log.Debug($"{TAG} Closing SQL connection {Connection} {TAG_ID}");
            // The null-conditional call covers a connection that failed to open.
            Connection?.Close();
        }
    }
}
