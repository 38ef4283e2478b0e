/*
 * Holds one dashboard snapshot built from a live vehicle status message plus the running trip.
 * Speed, distance, range, maximum and average speed, and both efficiencies store their value as
 * set in a public underscore field. They convert on every read according to
 * MySettings.Default.IsMiles, so flipping that setting changes what is read without touching the
 * stored data. Watts is computed from Voltage and Current rather than stored.
 */
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using System;

namespace SydeLio.Models
{
    /// <summary>
    /// Setters of the converting properties expect the metric value; assigning a value read back in
    /// miles mode, as in Speed = Speed, stores it converted a second time.
    /// </summary>
    public class DashboardModel
    {
        public TimeSpan RunningTime { get; set; }
        public double Voltage { get; set; }
        public double _speed = 0;
        public double Speed 
        {
            get
            {
                // Multiplied by KM_TO_MILES in miles mode; the setter never converts.
                return MySettings.Default.IsMiles ? _speed * MySettings.KM_TO_MILES : _speed;
            }
            set
            {
                _speed = value;
            }
        }
        public double Current { get; set; }
        /// <summary>
        /// Recomputed on each read, so it follows any later change to Voltage or Current.
        /// </summary>
        public double Watts { get { return Voltage * Current; } }
        public double _efficiency = 0;
        public double Efficiency 
        {
            get
            {
                // Divided rather than multiplied by KM_TO_MILES, the opposite of the distance
                // properties, because efficiency has distance in its denominator.
                return MySettings.Default.IsMiles ? _efficiency / MySettings.KM_TO_MILES : _efficiency;
            }
            set
            {
                _efficiency = value;
            }
        }
        public double _distance = 0;
        public double Distance 
        {
            get
            {
                return MySettings.Default.IsMiles ? _distance * MySettings.KM_TO_MILES : _distance; 
            }
            set
            {
                _distance = value;
            }
        }
        public double _range = 0;
        public double Range 
        {
            get
            {
                return MySettings.Default.IsMiles ? _range * MySettings.KM_TO_MILES : _range;
            }
            set
            {
                _range = value;
            }
        }
        public int AssistLevel { get; set; }
        public int OffRoadMode { get; set; }
        public byte ErrorCode { get; set; }        
        public int BatteryPercentage { get; set; }
        public double BatteryEnergyRemaining { get; set; }
        public byte Torch { get; set; }
        public byte Lock { get; set; }
        public int DisplayTemp { get; set; }
        public int MotorTemp { get; set; }        
        public double BatteryTemp { get; set; }
        public int ControllerTemp { get; set; }
        public int PedalCadence { get; set; }
        public int HumanTorque { get; set; }
        public int HeartRate { get; set; }
        public byte TailLight { get; set; }
        public byte Cruise { get; set; }
        public double _avgEfficiency = 0;
        public double AvgEfficiency 
        {
            get
            {
                // Converted the same way as Efficiency.
                return MySettings.Default.IsMiles ? _avgEfficiency / MySettings.KM_TO_MILES : _avgEfficiency;
            }
            set
            {
                _avgEfficiency = value;
            }
        }
        public double _maxSpeed = 0;
        public double MaxSpeed 
        {
            get
            {
                // Like Speed, MaxSpeed and AvgSpeed multiply by KM_TO_MILES, so these two convert
                // in the same direction as Speed.
                return MySettings.Default.IsMiles ? _maxSpeed * MySettings.KM_TO_MILES : _maxSpeed; 
            }
            set
            {
                _maxSpeed = value;
            }
        }
        public double _avgSpeed = 0;
        public double AvgSpeed 
        {
            get
            {
                return MySettings.Default.IsMiles ? _avgSpeed * MySettings.KM_TO_MILES : _avgSpeed; 
            }
            set
            {
                _avgSpeed = value;
            }
        }
        public int LightSensor { get; set; }
        /// <summary>
        /// Null unless assigned; the status-message constructor does not set it, and
        /// Dashboard2LabelsModel falls back to -1 when it is null.
        /// </summary>
        public Plugin.Geolocator.Abstractions.Position Position { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DashboardModel() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public DashboardModel(LiveVehicleStatusModel message, TripModel trip)
        {
            // Trip total time is in milliseconds, e.g. 90000 becomes 1 minute 30 seconds. Running
            // time, Distance, AvgEfficiency, MaxSpeed and AvgSpeed come from the trip and
            // everything else from the message; Range and Position keep their defaults.
            var runningTime = TimeSpan.FromMilliseconds(trip.TotalTime);
            this.Voltage = message.Voltage;
            // Goes through the setter, so the message value is stored unconverted and converted on
            // read.
            this.Speed = message.Speed;
            this.Current = message.Current;
            this.Efficiency = message.Efficiency;

            this.RunningTime = runningTime;
            this.Distance = trip.Distance;
            this.AvgEfficiency = trip.AvgEfficiency;
            this.AssistLevel = message.AssistLevel;
            this.OffRoadMode = message.OffRoadMode;
            this.ErrorCode = message.ErrorCode;
            this.BatteryPercentage = message.BatteryPercentage;
            this.BatteryEnergyRemaining = message.BatteryEnergyRemaining;
            this.Torch = message.Torch;
            this.Lock = message.Lock;
            this.DisplayTemp = message.DisplayTemp;
            this.MotorTemp = message.MotorTemp;
            this.BatteryTemp = message.BatteryTemp;
            this.ControllerTemp = message.ControllerTemp;
            this.PedalCadence = message.PedalCadence;
            this.HumanTorque = message.HumanTorque;
            this.HeartRate = message.HeartRate;
            this.TailLight = message.TailLight;
            this.Cruise = message.Cruise;
            this.MaxSpeed = trip.MaxSpeed;
            this.AvgSpeed = trip.AvgSpeed;
            this.LightSensor = message.LightSensor;
        }
    }
}
