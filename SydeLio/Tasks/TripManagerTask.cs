/*
 * Tracks a ride from live vehicle telemetry. Each status sample, from the vehicle or built from
 * battery data plus GPS speed, goes through acceleration timing, per-distance-unit efficiency
 * buckets and trip and range-stat totals. It also feeds a smoothed efficiency that gives the range
 * estimate, and the result is published as a dashboard model on the main thread. RunTripManager's
 * polling loop acts on flags set by messenger callbacks to start an in-memory trip and, once the
 * trips database exists, its stored record. Detail rows are written per sample once that record
 * exists, and the summary and range stats are flushed every 30 seconds, on connection loss, on
 * restart and on cancellation. StartNewTrip must run before samples are processed, because it
 * creates TripC and both stopwatches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using SydeLio.Models;
using Xamarin.CommunityToolkit.Extensions;
using SydeLio.ModelsDB;
using Xamarin.Forms;
using System.Diagnostics;
using SydeLio.State;
using SydeLio.Messages;
using Plugin.Geolocator.Abstractions;
using SydeLio.Services;
using SydeLio.Utils;
using CommunityToolkit.Mvvm.Messaging;

namespace SydeLio.Tasks
{
    public class TripManagerTask
    {
        /// <summary>
        /// Used as the subscription key for MessagingCenterHelper and as a log prefix; TAG_ID tells
        /// instances apart in the logs.
        /// </summary>
        private string TAG = "TripManagerTask";
        private readonly Guid TAG_ID = Guid.NewGuid();
        /// <summary>
        /// Static, so it is shared by all instances; each constructor resets it to false, and it
        /// becomes true once a loop starts.
        /// </summary>
        public static bool IsRunning;

        private Stopwatch stopwatch;
        /// <summary>
        /// The first getTimeDiff call only starts the stopwatch and reports 0 ms.
        /// </summary>
        private bool firstMessage = true;
        private TripModel TripC;
        /// <summary>
        /// Set by the "CreateNewTrip" message and consumed once by the polling loop.
        /// </summary>
        private bool CreateNewTrip;
        /// <summary>
        /// Stays true until StartNewTripInDB succeeds, so the loop retries creation every tick.
        /// </summary>
        private bool CreateNewTripInDB;
        /// <summary>
        /// Lets the moving-speed check in processMessage restart the trip only once per trip.
        /// </summary>
        private bool isCreateTripInDBThresholdReached;
        private bool UpdateDashboardEfficiencies;
        private DateTime lastTripSummaryUpdate;
        private EfficiencyModel AvgEfficiencyLastUnit;
        private AverageEfficiencyModel AvgEfficiencies;
        private Stopwatch accelerationStw;
        /// <summary>
        /// Cumulative count of bad-CRC notices, copied into every detail row.
        /// </summary>
        private int wrongCRCs;

        public LocationService Location => LocationService.Instance;
        private DBServiceTrips DB => App.DB_Trips;
        private bool IsTripStarted => TripC != null;
        private TripListDB TripListItem { get; set; }
        private TripSummaryDB TripSummary { get; set; }
        private Position PreviousPosition { get; set; }
        private DashboardModel LastDashboardMessage { get; set; } = new DashboardModel();
        /// <summary>
        /// Weight of the old value in the SlowAvgEff filter; with a factor of 3 it is 300, so each
        /// new sample contributes 1/301.
        /// </summary>
        private int EFFIECIENCY_SLOW_FILTER_ORD => MySettings.Default.RangeAdaptibilityFactor * 100;

        public RangeStatsModel RangeStats { get; set; }
        public RangeStatsModel AllTimeRangeStats { get; set; }

        private bool DBInitialized => App.DB_Trips != null;
        private bool firstUpdateRange = true;
        private string MacConnectedDevice => MySettings.Default.SelectedDevice?.MacStr;
        /// <summary>
        /// Zero means not yet seeded, which makes UpdateRange seed it from history and trip
        /// averages.
        /// </summary>
        private double SlowAvgEff { get; set; }

        public TripManagerTask()
        {
            IsRunning = false;
            AvgEfficiencies = new AverageEfficiencyModel();
            RangeStats = new RangeStatsModel();
            AllTimeRangeStats = new RangeStatsModel();
            InitAvgEfficiencies();
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        public async Task RunTripManager(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                Util.sendInfoLogMessage($"{TAG} Started {TAG_ID}");
                IsRunning = true;
                var lastUpdate = DateTime.Now;
                while (true)
                {
                    // The summary is flushed and GPS stopped before the throw below, so the last
                    // trip data is saved on shutdown.
                    if (token.IsCancellationRequested)
                    {
                        Log.Debug($"{TAG} Loop token cancellation {TAG_ID}");
                        UpdateTripSummary();
                        Log.Debug($"{TAG} TokenCancellation={token.IsCancellationRequested} after UpdateTripSummary {TAG_ID}");
                        await Location?.StopListening();
                        Log.Debug($"{TAG} TokenCancellation={token.IsCancellationRequested} after Location?.StopListening {Location} {TAG_ID}");
                    }
                    // The loop has no other exit; this throws OperationCanceledException out of
                    // Task.Run.
                    token.ThrowIfCancellationRequested();

                    if (CreateNewTrip)
                    {
                        CreateNewTrip = false;
                        StartNewTrip();
                    }
                    // Runs again each tick while the database is missing or creation fails.
                    if (DBInitialized && CreateNewTripInDB)
                        StartNewTripInDB();

                    if ((DateTime.Now - lastUpdate) > TimeSpan.FromSeconds(5))
                    {
                        lastUpdate = DateTime.Now;
                    }
                    // The 100 ms delay bounds how long a flag waits before it takes effect.
                    await Task.Delay(100);
                }
            }, token);
            Log.Debug($"{TAG} main loop finish {TAG_ID}");
            await (Location?.StopListening());
        }

        private void SubscribeToMessages()
        {
            Util.sendInfoLogMessage($"{TAG} SubscribeToMessages started {TAG_ID}");
            WeakReferenceMessenger.Default.Register<string>(this, async (r, m) =>
            {
                // Only these names are logged; any other string falls through the switch without
                // effect.
                if (new string[] {
                    "StartProcessLive",
                    "LiveDataWrongCRC",
                    "StopLocationTracking",
                    "StartLocationTracking",
                    "BleConnectionLost",
                    "CreateNewTrip",
                    "TripAppRestart",
                    "ResetTripRangeStats"}.Contains(m))
                {
                    Log.Debug($"{TAG} Received {m} message {TAG_ID}");
                }

                switch (m)
                {
                    case "BleConnectionLost":
                        if (!DBInitialized)
                            return;
                        UpdateTripSummary();
                        break;
                    case "StartProcessLive":
                        Util.sendInfoLogMessage(TAG + " Received StartProcessLive");
                        // Efficiencies are pushed with the next processed sample, and only once
                        // the trip has some distance.
                        if (TripC != null && TripC.Distance > 0.1)
                        {
                            UpdateDashboardEfficiencies = true;
                        }
                        break;
                    case "LiveDataWrongCRC":
                        wrongCRCs += 1;
                        break;
                    case "StopLocationTracking":
                        await Location.StopListening();
                        break;
                    case "StartLocationTracking":
                        Location.StartListening();
                        break;
                    // Flushes the old trip and starts a new one, with the threshold marked reached
                    // so the stored record is created on the next tick instead of waiting for
                    // movement.
                    case "TripAppRestart":
                        UpdateTripSummary();
                        StartNewTrip();
                        CreateNewTripInDB = true;
                        isCreateTripInDBThresholdReached = true;
                        Util.Toast("New Ride started");
                        break;
                    case "CreateNewTrip":
                        CreateNewTrip = true;
                        break;
                    // Per-trip stats start empty, while all-time stats are rebuilt from the stored
                    // totals for the selected device.
                    case "ResetTripRangeStats":
                        if (!DBInitialized)
                            return;
                        RangeStats = new RangeStatsModel();
                        RangeStats.InitRangeMaps(MacConnectedDevice);
                        AllTimeRangeStats = new RangeStatsModel();
                        AllTimeRangeStats.InitRangeMaps(MacConnectedDevice);
                        AllTimeRangeStats.Add(App.DB_Trips.GetRangeStats(MacConnectedDevice));
                        break;
                }
            });

            WeakReferenceMessenger.Default.Register<LiveVehicleStatusMessage>(this, (r, m) =>
            {
                processLiveMessage(m);
            });

            WeakReferenceMessenger.Default.Register<LiveBmsStatusMwMessage>(this, (r, m) =>
            {
                processBmsMessage(m);
            });

            Util.sendInfoLogMessage($"{TAG} SubscribeToMessages finish {TAG_ID}");
        }

        /// <summary>
        /// Builds a status sample from battery data. Speed comes from the current fix if its
        /// accuracy is within the threshold, else from the last accepted fix, else -1. It is
        /// converted from m/s, and anything under 2 after conversion counts as standing still.
        /// </summary>
        private void processBmsMessage(LiveBmsStatusMwMessage msg)
        {
            if (!DBInitialized || !IsTripStarted) return;
            Log.Debug($"BmsStatus: {msg.Data}");
            var message = new LiveVehicleStatusModel(msg.Data);
            var speed = PreviousPosition?.Speed ?? -1;
            var position = Location?.Position;
            if (position != null && position.Accuracy <= MySettings.Default.AltitudeAccuracyThreshold)
            { 
                speed = position.Speed; 
            }
            message.Speed = UnitsModel.GetSpeed(speed * UnitsModel.MpsToKph);
            if (message.Speed < 2) message.Speed = 0;
            processMessage(message);
        }

        private void processLiveMessage(LiveVehicleStatusMessage msg)
        {
            // Kept even when no trip is running.
            AppState.Instance.LastLiveMessage = msg;
            processMessage(msg.Data);
        }

        private void processMessage(LiveVehicleStatusModel message)
        {
            if (!IsTripStarted)
            {
                Log.Debug($"Trip not started");
                return;
            }

            // Runs before UpdateTripCurrent, so the max-speed comparison sees TripC as it was
            // before this sample.
            UpdateAccelerations(message);
            Stopwatch stwUpdate1 = new Stopwatch();
            stwUpdate1.Start();
            var position = Location?.Position;
            // Computed against PreviousPosition before it may be replaced below, so the gain runs
            // from the last accepted fix.
            double elevationGain = GetElevationGain(PreviousPosition, position, message.Speed);
            var liveStat = new LiveStatModel(message, getTimeDiff(), elevationGain);
            UpdateTripCurrent(liveStat);
            var dashboard = new DashboardModel(message, TripC);
            // Only accurate fixes replace PreviousPosition; the dashboard gets the last accepted
            // one, which may be null.
            if (position != null && position.Accuracy <= MySettings.Default.AltitudeAccuracyThreshold)
            {
                PreviousPosition = position;
            }
            dashboard.Position = PreviousPosition;

            MySettings.Default.DisplaySettings.SetRemainingCapacity(dashboard.BatteryPercentage);

            // Before the rider first reaches the start speed, samples only build an in-memory
            // trip. Reaching it resets that trip, dropping the idle lead-in, and asks the loop to
            // create the stored record.
            if (!isCreateTripInDBThresholdReached && dashboard.Speed >= StoredSettings.TripStartMovingThreshold)
            {
                StartNewTrip();
                isCreateTripInDBThresholdReached = true;
                CreateNewTripInDB = true;
            }
            UpdateRange(dashboard);

            // TripSummary exists only after StartNewTripInDB, so no detail rows are written before
            // that.
            if (TripSummary != null)
            {
                var tripDetails = new TripDetailsDB(TripSummary.KeyId, dashboard, position, wrongCRCs);
                DB.InsertTripDetail(tripDetails);
            }

            stwUpdate1.Stop();

            DateTime now = DateTime.Now;
            // Before the record exists lastTripSummaryUpdate is old, so this fires on every
            // sample, but UpdateTripSummary returns at once while TripSummary is null.
            if ((now - lastTripSummaryUpdate).TotalSeconds > 30)
            {
                Log.Debug($"Updating trip summary is {TripSummary}");
                lastTripSummaryUpdate = now;
                UpdateTripSummary();
            }
            
            // The flag is cleared on the main thread after the send, so a request set meanwhile is
            // only lost if it lands before this runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                WeakReferenceMessenger.Default.Send(dashboard);
                if (UpdateDashboardEfficiencies)
                {
                    WeakReferenceMessenger.Default.Send<AverageEfficiencyModel>(AvgEfficiencies);
                    UpdateDashboardEfficiencies = false;
                }
            });
        }

        /// <summary>
        /// Picks a starting efficiency from the stored average for this mode and level and from the
        /// trip average, counting each only past the valid distance. With both valid, history 20
        /// and trip 26 give (20+52)/3 = 24. With neither valid, the previous value is returned, so
        /// an unseeded 0 retries on the next sample.
        /// </summary>
        private double GetSeedSlowAvgEfficiency(DashboardModel dashboard, RangeStatsDB rangeStat, double slowAvgEff)
        {
            int validDistanceThreshold = Constants.RANGE_VALID_DISTANCE_KM;
            if (slowAvgEff > 0)
            {
                Util.sendInfoLogMessage($"Resetting SlowAvgEff. Before {slowAvgEff}, range eff {rangeStat.AvgEff}, dashboard eff {dashboard.AvgEfficiency}");
            }
            double avgSlowEff = slowAvgEff;
            if (dashboard.Distance >= validDistanceThreshold && rangeStat.DistanceKm >= validDistanceThreshold)
            {
                avgSlowEff = (rangeStat.AvgEff + dashboard.AvgEfficiency * 2) / 3;
            }
            else if (rangeStat.DistanceKm >= validDistanceThreshold)
            {
                avgSlowEff = rangeStat.AvgEff;
            }
            else if (dashboard.Distance >= validDistanceThreshold)
            {
                avgSlowEff = dashboard.AvgEfficiency;
            }
            return avgSlowEff;
        }

        private bool IsModeOrLevelChange(DashboardModel dashboard)
        {
            return LastDashboardMessage.AssistLevel != dashboard.AssistLevel || LastDashboardMessage.OffRoadMode != dashboard.OffRoadMode;
        }

        private void UpdateRange(DashboardModel dashboard)
        {
            // Reseeds whenever the assist level or off-road mode differs from the previous
            // dashboard, since the stored averages are kept per mode and level.
            if (SlowAvgEff == 0 || IsModeOrLevelChange(dashboard))
            {
                RangeStatsDB curRange = AllTimeRangeStats.GetRangeStat(MacConnectedDevice, dashboard.OffRoadMode, dashboard.AssistLevel);
                SlowAvgEff = GetSeedSlowAvgEfficiency(dashboard, curRange, SlowAvgEff);
            }
            else
            {
                // Skips samples whose efficiency is MaxValue or infinite. For example, with order
                // 300, 20 and a sample of 50 give (6000+50)/301 ≈ 20.1.
                if (dashboard.Efficiency != double.MaxValue && !double.IsInfinity(dashboard.Efficiency))
                {
                    SlowAvgEff = (EFFIECIENCY_SLOW_FILTER_ORD * SlowAvgEff + dashboard.Efficiency) / (EFFIECIENCY_SLOW_FILTER_ORD + 1);
                }
            }

            double remainingEnergy = MySettings.Default.DisplaySettings.BatteryUsed.RemainingEnergy;
            if (Util.IsBMS)
            {
                // With battery data, remaining energy is the pack's remaining figure times its
                // voltage, instead of the stored battery setting.
                remainingEnergy = dashboard.BatteryEnergyRemaining * dashboard.Voltage;
            }
            // Infinite range means no efficiency has been seeded yet. LastDashboardMessage is
            // updated here for the next mode comparison.
            dashboard.Range = SlowAvgEff > 0 ? remainingEnergy / SlowAvgEff : double.PositiveInfinity;
            LastDashboardMessage = dashboard;
        }

        private double GetElevationGain(Position previousPosition, Position newPosition, double speed)
        {
            // Below the moving threshold or without both fixes, the gain is 0, so altitude drift
            // while standing adds nothing; descents are clamped to 0.
            if (newPosition == null || previousPosition == null || speed < MySettings.ELEVATION_MOVING_THRESHOLD) return 0;
            return Math.Max(newPosition.Altitude - previousPosition.Altitude, 0);
        }

        /// <summary>
        /// Efficiency buckets are updated before TripC.Sum, because their rollover check adds this
        /// sample's distance to the trip total itself.
        /// </summary>
        private void UpdateTripCurrent(LiveStatModel liveStat)
        {
            UpdateAvgEfficiency(liveStat);
            TripC.Sum(liveStat);
            RangeStats.Sum(liveStat, MacConnectedDevice);
            AllTimeRangeStats.Sum(liveStat, MacConnectedDevice);
        }

        private void UpdateAvgEfficiency(LiveStatModel liveStat)
        {
            // Starts a new bucket once the total, in display units, is more than one unit past the
            // current bucket's number. From bucket 0, a total of 1.2 opens bucket 1, and at most
            // one bucket opens per sample.
            if (UnitsModel.GetDistance(TripC.Distance + liveStat.Distance) - AvgEfficiencyLastUnit.DistanceUnit > 1)
            {
                AvgEfficiencyLastUnit = new EfficiencyModel
                {
                    Distance = liveStat.Distance,
                    Energy = liveStat.Energy,
                    DistanceUnit = AvgEfficiencyLastUnit.DistanceUnit + 1
                };
                AvgEfficiencies.Add(AvgEfficiencyLastUnit);
            }
            AvgEfficiencyLastUnit.Distance += liveStat.Distance;
            AvgEfficiencyLastUnit.Energy += liveStat.Energy;

            if (TripC.IsDistanceUnitDecimalChanged)
            {
                UpdateDashboardEfficiencies = true;
            }
        }

        private void UpdateAccelerations(LiveVehicleStatusModel message)
        {
            // Drawing current while stopped restarts the timer, so it measures time since pulling
            // away under power.
            if (message.Speed < 0.1 && message.Current > 0.1)
            {
                accelerationStw.Restart();
            }
            // Each sample above 25 or 50 writes the current elapsed time.
            if (message.Speed > 25)
            {
                TripC.MaxAcceleration25Km = accelerationStw.ElapsedMilliseconds;
            }
            if (message.Speed > 50)
            {
                TripC.MaxAcceleration50Km = accelerationStw.ElapsedMilliseconds;
            }
            // Speeds are compared in hundredths, so 32.456 and 32.459 tie. A new top speed records
            // its time, and a tie keeps the shorter time.
            if (((int)(message.Speed * 100)) > ((int)(TripC.MaxSpeed * 100)))
            {
                TripC.MaxAccelerationMaxSpeed = accelerationStw.ElapsedMilliseconds;
            }
            else if (((int)(message.Speed * 100)) == ((int)(TripC.MaxSpeed * 100)) && TripC.MaxAccelerationMaxSpeed > accelerationStw.ElapsedMilliseconds)
            {
                TripC.MaxAccelerationMaxSpeed = accelerationStw.ElapsedMilliseconds;
            }
        }

        private void StartNewTripInDB()
        {
            Log.Debug($"{TAG} Starting new trip in db {TAG_ID}");
            (TripListItem, TripSummary) = DB.InitialiseTripSummary("", "App");
            if (TripListItem == null || TripSummary == null)
            {
                Log.Debug($"InitialiseTripSummary failed to create a trip. {TripListItem} {TripSummary}");
                return;
            }
            CreateNewTripInDB = false;
            MySettings.Default.LastTripListAdded = TripListItem;
            // Starts the 30-second summary clock from creation.
            lastTripSummaryUpdate = DateTime.Now;

            WeakReferenceMessenger.Default.Send(new TripListItemMessage("NewTripStarted", TripListItem));
            // Merges stored range totals into the all-time stats once the trip is recorded.
            AllTimeRangeStats.Add(App.DB_Trips.GetRangeStats(MacConnectedDevice));
            Log.Debug($"{TAG} Started new trip in db {TripSummary.KeyId} {TripSummary.TimeStr}");
        }

        private void StartNewTrip()
        {
            Log.Debug($"{TAG} Starting new trip {TAG_ID}");
            stopwatch = new Stopwatch();
            TripC = new TripModel();
            accelerationStw = new Stopwatch();
            // Clearing the record stops detail rows and flushes until the loop creates a new one.
            TripListItem = null;
            TripSummary = null;
            // Re-arms the moving-speed start; TripAppRestart sets it true again straight after.
            isCreateTripInDBThresholdReached = false;
            InitAvgEfficiencies();
            RangeStats.InitRangeMaps(MacConnectedDevice);
            AllTimeRangeStats.InitRangeMaps(MacConnectedDevice);
            Location.StartListening();
            Log.Debug($"{TAG} New trip started");
        }

        private void InitAvgEfficiencies()
        {
            // The first bucket is both the current bucket and the first list entry.
            AvgEfficiencyLastUnit = new EfficiencyModel();
            AvgEfficiencies = new AverageEfficiencyModel();
            AvgEfficiencies.Add(AvgEfficiencyLastUnit);
        }

        private void UpdateTripSummary()
        {
            Log.Debug($"Update trip summary");
            // Does nothing until the stored trip exists.
            if (TripSummary == null) return;
            TripSummary.Update(TripC);

            TripListItem.Distance = TripSummary.Distance;
            TripListItem.Time = TripSummary.TotalTime;
            TripListItem.AvgEfficiency = TripSummary.AvgEfficiency;

            DB?.UpdateTripSummary(TripListItem, TripSummary);
            // Per-trip range stats are written and then cleared, so each flush holds only samples
            // since the last one.
            DB?.UptateRangeStats(RangeStats.GetList(MacConnectedDevice));
            RangeStats.InitRangeMaps(MacConnectedDevice);
            WeakReferenceMessenger.Default.Send(new TripListItemMessage("UpdateTripList", TripListItem));
        }

        /// <summary>
        /// Returns milliseconds since the previous call, restarting the stopwatch each time, and
        /// stores the raw ticks on TripC.
        /// </summary>
        private long getTimeDiff()
        {
            long timeDiff = 0;
            if (firstMessage)
            {
                firstMessage = false;
                stopwatch.Start();
            }
            else
            {
                stopwatch.Stop();
                timeDiff = stopwatch.ElapsedMilliseconds;
                TripC.ElapsedTicks = stopwatch.ElapsedTicks;
                stopwatch.Reset();
                stopwatch.Start();
            }

            return timeDiff;
        }

        public void Unsubscribe()
        {
            // Removes the subscription made under TAG in the constructor.
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }
    }
}
