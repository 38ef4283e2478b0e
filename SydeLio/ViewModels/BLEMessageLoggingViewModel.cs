/*
 * Collects timing statistics for BLE request/response messages during a test run and exposes them
 * as bindable values. Callers first use StartLog to record whether the current user may log, and
 * SetTimers to install the thresholds and clear the counters. After that, AddRTT and AddTimeout
 * are called once per message, and AddLiveDataToLastPacket can enrich the newest sample. Averages,
 * ratios and the quality verdict are not stored; the getters compute them from running sums and
 * counters. AddRTT, AddTimeout and Reset each raise change notifications so that bound labels
 * re-read those getters. Thresholds come from the shared FactoryTestingParameters and are chosen
 * by runtime platform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.State;
using SydeLio.Utils;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    using static System.Math;

    public class BLEMessageLoggingViewModel : SimpleBaseViewModel
    {
        public static string GoodQualityString = "OK";
        public static string UnacceptableQualityString = "NOT OK";

        /// <summary>
        /// Sliding window of RTT samples for RecentRTT; AddRTT trims it to nine entries before
        /// enqueuing, so it never holds more than ten.
        /// </summary>
        private Queue<double> _recentRTT = new Queue<double>();
        /// <summary>
        /// DateTime.MinValue marks that nothing has been logged yet; the first AddRTT stamps the
        /// real start, and ConnectionTimeS reports 0 until then.
        /// </summary>
        private DateTime _startTime = DateTime.MinValue;
        private List<BleStatsModel> rttHistory = new List<BleStatsModel>();
        /// <summary>
        /// Samples kept for sending; the getter re-creates the list if it has been set to null.
        /// </summary>
        public List<BleStatsModel> RttHistory
        {
            get
            {
                if (rttHistory == null)
                {
                    rttHistory = new List<BleStatsModel>();
                }
                return rttHistory;
            }
        }
        /// <summary>
        /// Replaced wholesale by SetTimers; every threshold and count getter reads through
        /// TestingParameters, so a new instance takes effect on the next message.
        /// </summary>
        FactoryTestingParameters _testingParams = new FactoryTestingParameters();
        public FactoryTestingParameters TestingParameters
        {
            get
            {
                if (_testingParams == null)
                {
                    _testingParams = new FactoryTestingParameters();
                }
                return _testingParams;
            }
        }
        /// <summary>
        /// Returns the platform's fast threshold in milliseconds, or 0 on any platform other than
        /// Android or iOS; with 0, no non-negative RTT passes the strict "less than" check in
        /// AddRTT, so nothing is counted fast.
        /// </summary>
        long GetFastTime()
        {
            if (Device.RuntimePlatform == "Android")
            {
                return TestingParameters.AndroidFastThresholdMs;
            }
            if (Device.RuntimePlatform == "iOS")
            {
                return TestingParameters.IOSFastThresholdMs;
            }
            return 0;
        }
        long GetAcceptableTime()
        {
            if (Device.RuntimePlatform == "Android")
            {
                return TestingParameters.AndroidAcceptableThresholdMs;
            }
            if (Device.RuntimePlatform == "iOS")
            {
                return TestingParameters.IOSAcceptableThresholdMs;
            }
            return 0;
        }
        long GetRTTThreshold()
        {
            if (Device.RuntimePlatform == "Android")
            {
                return TestingParameters.AndroidRTTThresholdMs;
            }
            if (Device.RuntimePlatform == "iOS")
            {
                return TestingParameters.IOSRTTThresholdMs;
            }
            return 0;
        }
        
        bool _canDoUnlimitedTestingBleStatsModels = false;
        /// <summary>
        /// Number of history entries to send, capped by the configured count. For example, with
        /// BleStatsMinModelsCount 50 and 30 entries the result is 30; for an unlimited user with
        /// BleStatsMaxModelsCount 500 and 620 entries it is 500.
        /// </summary>
        public int MaxLengthMsgsToSend
        {
            get
            {
                int result = Min(TestingParameters.BleStatsMinModelsCount, RttHistory.Count);
                if (_canDoUnlimitedTestingBleStatsModels)
                {
                    result = Min(TestingParameters.BleStatsMaxModelsCount, RttHistory.Count);
                }
                return result;
            }
        }
        /// <summary>
        /// Names every computed display property, because none of them has a setter that would
        /// raise its own notification.
        /// </summary>
        void FirePropertyChangedEvents()
        {
            OnPropertyChanged("ConnectionTimeSLabelValue");
            OnPropertyChanged("LoggedMessagesLabelValue");
            OnPropertyChanged("AverageRead");
            OnPropertyChanged("AverageRTT");
            OnPropertyChanged("RecentRTT");
            OnPropertyChanged("FastMessages");
            OnPropertyChanged("AcceptableSpeedMessages");
            OnPropertyChanged("Timeouts");
            OnPropertyChanged("ConnectionQuality");
        }

        /// <summary>
        /// Counts both answered messages and timeouts; the averages subtract _timeouts to get the
        /// answered count, while the ratios divide by this full total.
        /// </summary>
        private int _loggedMessages = 0;

        private double _cumulativeRead = 0;
        private double _cumulativeRTT = 0;

        public int _fastMessages = 0;
        public int _acceptableSpeedMessages = 0;
        public int _timeouts = 0;

        /// <summary>
        /// Stays false until StartLog runs; while false, AddRTT, AddTimeout and
        /// AddLiveDataToLastPacket return without touching any state.
        /// </summary>
        bool CanLog;

        void UpdateCanLog()
        {
            CanLog = AppState.Instance.CurrentUser.CanSeeDisplayTestingPage ||
                     AppState.Instance.CurrentUser.CanSeeCustomerSupportPage;
        }

        public void StartLog()
        {
            UpdateCanLog();
            Utils.Log.Debug($"Starting to log ble messages: {CanLog}");
        }
        

        public void AddRTT(double read, double rtt)
        {
            if (!CanLog)
            {
                return;
            }

            // Incremented before the start-time check, so the first logged message both counts and
            // starts the clock.
            _loggedMessages++;

            if (_startTime == DateTime.MinValue)
                _startTime = DateTime.Now;

            _cumulativeRead += read;
            _cumulativeRTT += rtt;

            // The casts truncate fractional milliseconds, e.g. 12.9 is stored as 12; the running
            // sums keep the full doubles.
            var packet = new BleStatsModel()
            {
                msg_read_time_ms = (int)read,
                msg_round_trip_time_ms = (int)rtt
            };

            // Dequeues until fewer than ten samples remain, so after the enqueue the window holds
            // at most the ten latest RTTs.
            while (_recentRTT.Count >= 10)
                _recentRTT.Dequeue();

            _recentRTT.Enqueue(rtt);

            // Ordinary users keep only the first BleStatsMinModelsCount samples, and later ones go
            // only into the counters. Unlimited users keep every sample; MaxLengthMsgsToSend
            // applies the upper cap when sending.
            if (RttHistory.Count < TestingParameters.BleStatsMinModelsCount || 
                _canDoUnlimitedTestingBleStatsModels)
            {
                RttHistory.Add(packet);
            }

            // The fast and acceptable checks are independent, so an RTT below both thresholds
            // increments both counters.
            if (rtt < GetFastTime())
            {
                _fastMessages++;
            }

            if (rtt < GetAcceptableTime())
            {
                _acceptableSpeedMessages++;
            }

            FirePropertyChangedEvents();
        }

        public void AddLiveDataToLastPacket(LiveVehicleStatusModel data)
        {
            if (!CanLog)
            {
                return;
            }

            // Requires at least one entry in RttHistory. Once history stops growing at the minimum
            // count, this is always the same final entry.
            BleStatsModel model = RttHistory[RttHistory.Count - 1];

            // A non-negative voltage means this entry was already filled; only an entry whose
            // msg_voltage_mv is still negative receives live data, so it keeps the first reading
            // after its RTT.
            if (model.msg_voltage_mv >= 0)
                return;

            model.msg_display_temp_c = data.DisplayTemp;
            // Converts volts to millivolts, truncating, e.g. 12.345 V becomes 12345.
            model.msg_voltage_mv = (int)(data.Voltage * 1000);
            model.msg_assist_level = data.AssistLevel;
            model.msg_road_mode = data.OffRoadMode;
        }

        public void AddTimeout()
        {
            if (!CanLog)
            {
                return;
            }

            // A timeout counts as a logged message but adds nothing to the read or RTT sums, which
            // is why the averages divide by logged minus timeouts.
            _timeouts++;
            _loggedMessages++;

            FirePropertyChangedEvents();
        }

        /// <summary>
        /// Clears counters, history and the start time; CanLog, the unlimited flag and the testing
        /// parameters are left as they are.
        /// </summary>
        public void Reset()
        {
            _loggedMessages = 0;
            rttHistory = new List<BleStatsModel>();

            _cumulativeRead = 0;
            _cumulativeRTT = 0;

            _fastMessages = 0;
            _acceptableSpeedMessages = 0;
            _timeouts = 0;

            _startTime = DateTime.MinValue;

            FirePropertyChangedEvents();
        }
        public int ConnectionTimeS
        {
            get
            {
                if (_startTime == DateTime.MinValue)
                {
                    return 0;
                }
                // Whole elapsed seconds, truncated: 59.9 s reports 59.
                return (int)(DateTime.Now - _startTime).TotalSeconds;
            }
        }
        public string ConnectionTimeSLabelValue
        {
            get
            {
                return $"{ConnectionTimeS}s of {TestingParameters.BleConnectionTimeS}s";
            }
        }
        public int LoggedMessages 
        {
            get
            {
                return _loggedMessages;
            }
        }
        /// <summary>
        /// Label text for the target sample count: the minimum count, or "Unlimited(max)" for users
        /// allowed unlimited samples.
        /// </summary>
        string totalMsgsNumber
        {
            get
            {
                if (_canDoUnlimitedTestingBleStatsModels)
                {
                    return $"Unlimited({TestingParameters.BleStatsMaxModelsCount})";
                }
                return $"{TestingParameters.BleStatsMinModelsCount}";
            }
        }
        public string LoggedMessagesLabelValue
        {
            get
            {
                return $"{LoggedMessages} of {totalMsgsNumber}";
            }
        }
        public double AverageRead 
        {
            get {
                // Mean read time over answered messages; Max(1, …) avoids division by zero before
                // any answer. For example, 5 logged with 1 timeout and a 400 ms sum gives 100.
                return _cumulativeRead / Max(1, _loggedMessages - _timeouts);
            }
        }
        public double AverageRTT 
        {
            get 
            {
                return _cumulativeRTT / Max(1, _loggedMessages - _timeouts);
            }
        }
        /// <summary>
        /// Mean of up to the ten latest RTTs, or 0 when none has been logged.
        /// </summary>
        public double RecentRTT
        {
            get
            {
                if (_recentRTT.Count <= 0)
                    return 0;

                return _recentRTT.Average();
            }
        }
        public double FastMessages
        {
            get
            {
                // Fraction from 0 to 1 of all logged messages, timeouts included. For example, 3
                // fast out of 4 logged gives 0.75.
                return (double)_fastMessages / Max(1, _loggedMessages);
            }
        }
        public double AcceptableSpeedMessages
        {
            get
            {
                return (double)_acceptableSpeedMessages / Max(1, _loggedMessages);
            }
        }
        public int Timeouts
        {
            get
            {
                return _timeouts;
            }
        }


        /// <summary>
        /// Order matters: the user's unlimited flag and the new parameters are set first, so
        /// Reset's notifications already show the new target counts.
        /// </summary>
        public void SetTimers(FactoryTestingParameters parameters)
        {
            _canDoUnlimitedTestingBleStatsModels = AppState.Instance.CurrentUser.CanDoUnlimitedTestingBleStatsModels;
            _testingParams = parameters;
            Reset();
        }


        /// <summary>
        /// Compares the answered-message average RTT with the platform threshold. With no answers
        /// the average is 0, so the result is "OK" whenever the threshold is positive. On other
        /// platforms the threshold is 0, so a non-negative average is "NOT OK".
        /// </summary>
        public string ConnectionQuality
        {
            get
            {
                var rttThreshold = GetRTTThreshold();

                if (AverageRTT < rttThreshold )
                {
                    return GoodQualityString;
                }

                return UnacceptableQualityString;
            }
        }
    }
}
