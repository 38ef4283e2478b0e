/*
 * Keeps per-device range statistics in a three-level dictionary keyed by device string, mode
 * number and assist level. Callers can seed it, replace entries, add live readings and read
 * entries back. InitRangeMaps must run for a device before Add, Sum or GetRangeStat can reach its
 * entries; it fills the four modes with assist levels 0 to 9. Sum changes the stored objects in
 * place, and the GetList overloads flatten the nested maps into lists. Lookup failures are caught
 * and logged rather than thrown, so callers get an empty list or a fresh blank object.
 */
using SydeLio.ModelsDB;
using SydeLio.Utils;
using static SydeLio.Utils.Enums;
using System;
using System.Collections.Generic;

namespace SydeLio.Models
{
    public class RangeStatsModel
    {
        // mac -> Mode -> AssistLevel -> RangeStatsDB
        public Dictionary<string, Dictionary<int, Dictionary<int, RangeStatsDB>>> Map = new Dictionary<string, Dictionary<int, Dictionary<int, RangeStatsDB>>>();
        /// <summary>
        /// A call for a device that is already present replaces its whole map, which discards any
        /// totals added so far; a null device string is only logged.
        /// </summary>
        public void InitRangeMaps(string mac)
        {
            if (mac != null)
            {
                // Assigning through the indexer, rather than calling Add, lets a repeat call reset
                // the device instead of throwing a duplicate-key exception.
                Map[mac] = new Dictionary<int, Dictionary<int, RangeStatsDB>>()
                {
                    {(int)Modes.Road, new Dictionary<int, RangeStatsDB>() },
                    {(int)Modes.OffRoad, new Dictionary<int, RangeStatsDB>() },
                    {(int)Modes.Speed, new Dictionary<int, RangeStatsDB>() },
                    {(int)Modes.Garvevo, new Dictionary<int, RangeStatsDB>() }
                };

                InitRangeModeMaps(mac, Modes.Road);
                InitRangeModeMaps(mac, Modes.OffRoad);
                InitRangeModeMaps(mac, Modes.Speed);
                InitRangeModeMaps(mac, Modes.Garvevo);
            }
            else
            {
                Log.Debug("InitRangeMaps called with null string; aborting.");
            }
        }
        private void InitRangeModeMaps(string mac, Modes mode)
        {
            // Creates ten levels, 0 through 9. Dictionary.Add cannot hit a duplicate here because
            // the mode dictionary was created empty just before.
            for (int a = 0; a < 10; a++)
            {
                Map[mac][(int)mode].Add(a, new RangeStatsDB { Mac = mac, Mode = (int)mode, AssistLevel = a });
            }
        }

        public void Add(RangeStatsDB stats)
        {
            try
            {
                // The innermost indexer adds or replaces the level entry, so a level outside 0 to
                // 9 can be added. The device and mode must already exist, or the
                // KeyNotFoundException is caught and the stats are dropped with only a log line.
                Map[stats.Mac][stats.Mode][stats.AssistLevel] = stats;
            }
            catch (Exception e)
            {
                Log.Debug("Not able to add range stats " + e.Message);
            }
        }

        public void Sum(LiveStatModel newStats, string Mac)
        {
            try
            {
                // The entry is changed in place, so any reference handed out earlier by
                // GetRangeStat or GetList sees the new totals. Example: a stored DistanceKm of
                // 12.0 plus a reading with Distance 0.5 gives 12.5.
                RangeStatsDB stats = Map[Mac][newStats.Mode][newStats.AssistLevel];

                stats.DistanceKm = stats.DistanceKm + newStats.Distance;
                stats.Energy = stats.Energy + newStats.Energy;
            }
            catch(Exception e)
            {
                Log.Debug("Not able to sum range stats " + e.Message);
            }
        }

        public void Add(IList<RangeStatsDB> rangeStatsDBs)
        {
            foreach(RangeStatsDB stats in rangeStatsDBs)
            {
                Add(stats);
            }
        }

        public IList<RangeStatsDB> GetList(string mac)
        {
            List<RangeStatsDB> stats = new List<RangeStatsDB>();
            try
            {
                // Entries come out in dictionary enumeration order. An unknown device fails on the
                // first lookup, so the list comes back empty rather than partial.
                foreach (var mode in Map[mac].Keys)
                {
                    foreach(var assistLevel in Map[mac][mode].Keys)
                    {
                        stats.Add(Map[mac][mode][assistLevel]);
                    }
                }
            }
            catch(Exception e)
            {
                Log.Debug($"Failed to get list of RangeStats for mac={mac}, {e.Message}");
            }
            return stats;
        }

        public IList<RangeStatsDB> GetList(string mac, Modes mode)
        {
            List<RangeStatsDB> stats = new List<RangeStatsDB>();
            try
            {
                foreach (var assistLevel in Map[mac][(int)mode].Keys)
                {
                    stats.Add(Map[mac][(int)mode][assistLevel]);
                }
            }
            catch(Exception e)
            {
                Log.Debug($"Failed to get list of RangeStats for mac={mac}, mode={mode}, {e.Message}");
            }
            return stats;
        }

        public RangeStatsDB GetRangeStat(string mac, int mode, int assistLevel)
        {
            // This blank object is returned when any key is missing, so the result is never null.
            // It is not stored in Map, so changes made to it are lost.
            RangeStatsDB stats = new RangeStatsDB();
            try
            {
                 stats = Map[mac][mode][assistLevel];
            }
            catch(Exception e)
            {
                Util.sendInfoLogMessage($"Failed to get RangeStats for mac={mac}, mode={mode}, assistLevel={assistLevel}, {e.Message}");
            }
            return stats;
        }
    }
}
