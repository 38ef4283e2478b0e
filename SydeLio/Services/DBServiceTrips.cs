/*
 * Stores and reads trip data in a local SQLite database: trip list entries, app-recorded summaries
 * with their sample details, display-reported trip stats, devices and per-device range statistics.
 * A trip is spread over several tables that share one id, the TripListDB KeyId, and creation,
 * lookup and deletion all use that id. Table setup runs two one-time migrations: it builds list
 * entries from older summaries, and it fills average efficiency on list entries. Every call goes
 * through the inherited Connection and does nothing, or returns null, when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SydeLio.Models;
using SydeLio.ModelsDB;
using SydeLio.Utils;
using SydeLio.Utils.Frames;
using SQLite;

namespace SydeLio.Services
{
    public class DBServiceTrips : DBServiceBase
    {
        public DBServiceTrips(string dbFile, string dbKey, bool isEncrypted = true) : base(dbFile, dbKey, isEncrypted)
        {
            // TAG_ID is a fresh Guid for each instance and is written into log lines, so entries
            // from different service instances can be told apart.
            TAG = "DBServiceTrips";
            TAG_ID = Guid.NewGuid();
        }
        protected override void InitialiseTables()
        {
            Connection.CreateTable<DeviceDB>();
            Connection.CreateTable<TripSummaryDB>();
            Connection.CreateTable<TripDetailsDB>();
            Connection.CreateTable<TripDisplayStatsDetailsDB>();
            Connection.CreateTable<RangeStatsDB>();
            // The count query is only a probe: it throws when TripListDB does not exist, and only
            // then are the list table created and existing summaries copied into it.
            try
            {
                var rs = Connection.Query<int>("SELECT count(*) FROM TripListDB");
            }
            catch (SQLiteException ex)
            {
                Log.Debug("Connection exception: " + ex.Message);
                Connection.CreateTable<TripListDB>();
                MigrateTripSummaryToTripList();
            }

            // Runs on every start; in sqlite-net CreateTable on an existing table only adds
            // missing columns, so this is harmless after the catch branch.
            Connection.CreateTable<TripListDB>();
            MigrateAvgEfficiencies();
        }

        private void MigrateAvgEfficiencies()
        {
            // The flag is set only after both passes finish, so a SQLiteException leaves it false
            // and the whole migration runs again on the next start.
            if (StoredSettings.AreAvgEfficienciesMigrated)
            {
                Util.sendInfoLogMessage($"AvgEfficiencies already migrated");
                return;
            }

            Util.sendInfoLogMessage($"Migrating AvgEfficiencies");
            try
            {
                // App trips take Time and AvgEfficiency from their joined summary row, matched on
                // the shared KeyId.
                var trips = Connection?.Query<TripListDB>("SELECT t.KeyId, t.DateTime, s.TotalTime as Time, t.Distance, t.Name, t.TripType, t.DeviceMac, s.AvgEfficiency FROM TripListDB as t, TripSummaryDB as s where t.KeyId = s.KeyId");
                foreach (var trip in trips)
                {
                    UpdateTripList(trip);
                }

                // Display trips compute efficiency as scaled energy over scaled distance; e.g.
                // with TripEnergy 2000 and ratio 0.5 (1000) and TripDistance 40 and ratio 0.5
                // (20), AvgEfficiency is 50.
                var tripDisplay = Connection?.Query<TripListDB>("SELECT t.KeyId, t.DateTime, t.Time, t.Distance, t.Name, t.TripType, t.DeviceMac, (d.TripEnergy * ? / d.TripDistance / ?) as AvgEfficiency FROM TripListDB as t, TripDisplayStatsDetailsDB as d where t.KeyId = d.KeyId", Frame.DisplayStatsId0BV02.TripEnergy.Ratio, Frame.DisplayStatsId0BV02.TripDistance.Ratio);
                foreach (var trip in tripDisplay)
                {
                    UpdateTripList(trip);
                }

                Util.sendInfoLogMessage($"Migrated successfully {trips.Count} tripApp  and {tripDisplay.Count} tripDisplay");
                StoredSettings.AreAvgEfficienciesMigrated = true;
                StoredSettings.Save("MigrateAvgEfficiencies");
            }
            catch (SQLiteException ex)
            {
                Util.sendInfoLogMessage($"Migrating AvgEfficiencies error: {ex.Message}");
            }
        }

        internal void InsertDevice(DeviceDB device)
        {
            // The timestamp is UTC, unlike trip times, which use local time.
            device.InsertionTime = DateTime.UtcNow;
            Log.Debug($"Inserting to DB device to connect : {device}");
            // InsertOrReplace overwrites any row with the same primary key instead of adding a
            // second one.
            Connection?.InsertOrReplace(device);
        }

        internal IList<TripDetailsDB> GetAllTripDetails(int? tripId)
        {
            return Connection?.Query<TripDetailsDB>("SELECT * FROM TripDetailsDB where TripId = ?", tripId);
        }

        internal IList<RangeStatsDB> GetRangeStats(string mac = null)
        {
            IList<RangeStatsDB> stats = null;
            // A null mac returns rows for all devices; otherwise only that device's rows.
            if (mac == null)
            {
                stats = Connection?.Table<RangeStatsDB>().ToList();
            }
            else
            {
                stats = Connection?.Query<RangeStatsDB>("SELECT * FROM RangeStatsDB where Mac = ?", mac);
            }

            Log.Debug($"RangeStats found {stats?.Count}");
            return stats;
        }

        internal IList<TripSummaryDB> GetAllTripSummary()
        {
            // Highest KeyId first.
            return Connection?.Table<TripSummaryDB>().OrderByDescending(s => s.KeyId).ToList();
        }

        internal IList<TripListDB> GetAllTrips()
        {
            return Connection?.Table<TripListDB>().OrderByDescending(s => s.KeyId).ToList();
        }

        internal void DeleteTripList(int? tripId)
        {
            // Query is used here only to run the DELETE; its returned list is empty and is
            // discarded.
            Connection?.Query<TripListDB>("DELETE FROM TripListDB where KeyId = ?", tripId);
        }

        internal void DeleteTripDisplayStatsDetails(int? tripId)
        {
            Connection?.Query<TripDisplayStatsDetailsDB>("DELETE FROM TripDisplayStatsDetailsDB where KeyId = ?", tripId);
        }

        internal void DeleteTripDetails(int? tripId)
        {
            Connection?.Query<TripDetailsDB>("DELETE FROM TripDetailsDB where TripId = ?", tripId);
        }

        internal void MigrateTripSummaryToTripList()
        {
            Util.sendInfoLogMessage($"Migrating trips");
            //no trips migrated -> migrate existing, note that there is no upgrade migration for trip details

            foreach (TripSummaryDB trip in GetAllTripSummary())
            {
                // The summary's KeyId is reused so the new list entry, the summary and its details
                // stay linked by one id.
                var tripListItem = new TripListDB() { KeyId = trip.KeyId, TripType = "App", Time = trip.TotalTime, DateTime = trip.DateTime, Distance = trip.Distance };
                Connection?.InsertOrReplace(tripListItem);
            }
        }

        public void UpdateTripList(TripListDB trip)
        {
            try
            {
                // Update matches on the primary key; failures are logged and swallowed, so a
                // caller cannot tell the row was not written.
                Connection?.Update(trip);
            }
            catch (SQLiteException ex)
            {
                Util.sendInfoLogMessage($"Updating trip {trip} error: {ex.Message}");
            }
        }

        public TripListDB InsertTripDisplayStats(TripDisplayStatsDetailsDB tripDisplay, String tripType)
        {
            // For this display type, a stored row with the same ODODistance counts as the same
            // trip, and null is returned without inserting anything.
            if (tripType == Constants.TYPE_TRIP_DISPLAY_A)
            {
                var present = Connection?.Query<TripListDB>("SELECT KeyId FROM TripDisplayStatsDetailsDB where ODODistance == ?", tripDisplay.ODODistance);
                if (present?.Count > 0)
                {
                    return null;
                }
            }

            TripListDB tripListItem = new TripListDB() { TripType = tripType, Time = tripDisplay.TripTimeMiliseconds, DateTime = tripDisplay.DateTime, Distance = tripDisplay.TripDistanceKM, AvgEfficiency = (float)tripDisplay.TripAvgEfficiency, DeviceMac = MySettings.Default.SelectedDevice?.Mac };
            // sqlite-net assigns the auto-increment KeyId to tripListItem on insert, which is why
            // this insert must come before the next line reads it.
            Connection?.InsertOrReplace(tripListItem);

            // The display stats row takes the list entry's id so GetTripDisplayStats and
            // DeleteTrip can find it from the list entry.
            tripDisplay.KeyId = tripListItem.KeyId;
            Connection?.InsertOrReplace(tripDisplay);

            return tripListItem;
        }

        public TripSummaryDB GetTripSummary(int? tripId)
        {
            return Connection?.Table<TripSummaryDB>().Where(i => i.KeyId == tripId).FirstOrDefault();
        }

        public TripDisplayStatsDetailsDB GetTripDisplayStats(int? tripId)
        {
            return Connection?.Table<TripDisplayStatsDetailsDB>().Where(i => i.KeyId == tripId).FirstOrDefault();
        }

        /// <summary>
        /// Sorts by descending DateTime, so the first element is the most recent entry.
        /// </summary>
        public TripDisplayStatsDetailsDB GetLastDisplayStats()
        {
            var res = Connection?.Table<TripDisplayStatsDetailsDB>().ToList();
            res.Sort((a, b) => b.DateTime.CompareTo(a.DateTime));
            // Returns null when the table is empty.
            return res.FirstOrDefault();
        }

        internal (TripListDB, TripSummaryDB) InitialiseTripSummary(string name = "", string type = Constants.TYPE_TRIP_APP)
        {
            DateTime dateTime = DateTime.Now;
            var tripListItem = new TripListDB() { TripType = type, DateTime = dateTime, DeviceMac = MySettings.Default.SelectedDevice?.Mac, Name = name };

            TripSummaryDB tripSummaryItem = null;
            // Up to five attempts; the break after the try leaves the loop on the first success,
            // and failures continue to the next try.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    Log.Debug($"{TAG} Connection={Connection} {TAG_ID}");

                    // If a later step fails after this insert has set KeyId, the retry replaces
                    // that same row instead of adding a second list entry.
                    int? sqlResult = Connection?.InsertOrReplace(tripListItem);
                    Log.Debug($"{TAG} insert trip sqlResult={sqlResult} {TAG_ID}");

                    tripSummaryItem = new TripSummaryDB() { KeyId = tripListItem.KeyId, DateTime = dateTime, DeviceMAC = tripListItem.DeviceMac, DeviceFirmwareVersion = MySettings.Default.SelectedDevice?.FwVersionStr, AppVersion = StoredSettings.AppVersion.ToString() };
                    sqlResult = Connection?.InsertOrReplace(tripSummaryItem);
                    Log.Debug($"{TAG} insert summary sqlResult={sqlResult} {TAG_ID}");
                }
                catch (Exception err)
                {
                    //reuse on thraed faulty, return null. Main will detect and fail to save data
                    tripSummaryItem = null;
                    Log.Debug($"SQL Exception on init trip (attempt {i + 1}): {err.Message}");
                    continue;
                }
                break;
            }
            Util.sendInfoLogMessage($"Created TripListItemID={tripListItem?.KeyId}, TripSummaryID={tripSummaryItem?.KeyId}");

            return (tripListItem, tripSummaryItem);
        }

        internal void UpdateTripSummary(TripListDB tripListItem, TripSummaryDB tripSummary)
        {
            // Both rows are matched by primary key, so they must already exist, as created by
            // InitialiseTripSummary.
            Connection?.Update(tripListItem);//update duration

            Connection?.Update(tripSummary);//update TotalTime, KM
            Util.sendInfoLogMessage($"Updated TripListItemID={tripListItem.KeyId}, TripSummaryID={tripSummary.KeyId}");
        }

        /// <summary>
        /// All trip samples in DB, as fast as possible
        /// </summary>
        /// <param name="tripDetail"></param>
        public void InsertTripDetail(TripDetailsDB tripDetail)
        {
            // Fire-and-forget: the caller does not wait, exceptions are not surfaced to it, and
            // the order of inserts across calls is not fixed.
            Task.Run(() => Connection?.Insert(tripDetail));
        }

        /// <summary>
        /// All trip samples in DB, as fast as possible
        /// </summary>
        /// <param name="tripDetail"></param>
        public void InsertTripDetailLock(TripDetailsDB tripDetail)
        {
            // Synchronous variant; the row is written before the call returns.
            Connection?.Insert(tripDetail);
        }

        internal void DeleteTripSummary(int? tripId)
        {
            Connection?.Query<TripSummaryDB>("DELETE FROM TripSummaryDB where KeyId = ?", tripId);
        }

        internal void DeleteTrip(TripListDB tripList)
        {
            Util.sendInfoLogMessage($"Deleting trip {tripList.TripType} id {tripList.KeyId}");
            // Matching uses Contains, so any type string holding these words qualifies; types
            // matching neither branch are left in the database.
            if (tripList.TripType.Contains(Constants.TYPE_TRIP_APP) || tripList.TripType.Contains("GPX"))
            {
                //this has details (samples)
                DeleteTripDetails(tripList.KeyId);
                DeleteTripSummary(tripList.KeyId);
                DeleteTripList(tripList.KeyId);
            }
            else if (tripList.TripType.Contains("Display"))
            {
                DeleteTripDisplayStatsDetails(tripList.KeyId);
                DeleteTripList(tripList.KeyId);
            }
        }

        internal void DeleteTripsNoDistance()
        {
            // Strict threshold: a trip of 0.05 km is deleted, one of exactly 0.1 km is kept.
            var trips = Connection?.Table<TripListDB>().Where(d => d.Distance < 0.1);
            foreach (TripListDB item in trips)
            {
                DeleteTrip(item);
            }
        }

        internal void UpdateRangeStat(RangeStatsDB stat)
        {
            // Stats accumulate per (Mac, Mode, AssistLevel) combination.
            var item = Connection?.Table<RangeStatsDB>().Where(i => i.Mac == stat.Mac && i.Mode == stat.Mode && i.AssistLevel == stat.AssistLevel).FirstOrDefault();
            if (item == null)
            {
                Connection?.Insert(stat);
            }
            else
            {
                // Adds to the stored totals rather than replacing them; e.g. stored 10 km plus
                // incoming 2.5 km gives 12.5 km.
                item.DistanceKm += stat.DistanceKm;
                item.Energy += stat.Energy;
                Connection?.Update(item);
            }
        }

        internal void UptateRangeStats(IList<RangeStatsDB> rangeStats)
        {
            // Each stat does its own lookup and write, with no shared transaction.
            foreach (var stat in rangeStats)
            {
                UpdateRangeStat(stat);
            }
        }

        internal void ResetRangeStats(string mac = null)
        {
            // A null mac clears every device's stats and returns before the per-device delete.
            if (mac == null)
            {
                Connection?.Query<RangeStatsDB>("DELETE FROM RangeStatsDB");
                return;
            }
            Connection?.Query<RangeStatsDB>("DELETE FROM RangeStatsDB where Mac = ?", mac);
        }
    }
}
