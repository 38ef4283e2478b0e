/*
 * Wraps one live vehicle reading with the time elapsed since the previous one and derives what
 * that interval adds to trip totals.
 */
namespace SydeLio.Models
{
    /// <summary>
    /// speed in kph
    /// </summary>
    /// <param name="TimeMsDiff"></param>
    /// <param name="ElevationGain"></param>
    public class LiveStatModel
    {
        public long TimeMsDiff;
        public double ElevationGain;
        public LiveVehicleStatusModel LiveVehicleStatus;
        /// <summary>
        /// Distance and Energy multiply this interval in hours by speed or by watts, e.g. half an
        /// hour at 20 gives a distance of 10.
        /// </summary>
        public double TimeDiffHours { get { return this.TimeMsDiff * UnitsModel.MsToHours; } }
        public double Distance { get { return this.TimeDiffHours * LiveVehicleStatus.Speed; } }
        public double Energy { get { return this.TimeDiffHours * LiveVehicleStatus.Watts; } }
        /// <summary>
        /// The interval counts as running time only while speed is above 0.
        /// </summary>
        public long RunningTime => LiveVehicleStatus.Speed > 0 ? this.TimeMsDiff : 0;
        public double Power => LiveVehicleStatus.Watts;
        public double Speed => LiveVehicleStatus.Speed;
        public int Mode => LiveVehicleStatus.OffRoadMode;
        public int AssistLevel => LiveVehicleStatus.AssistLevel;

        public LiveStatModel(LiveVehicleStatusModel liveVehicleStatus, long timeMsDiff, double elevationGain)
        {
            this.LiveVehicleStatus = liveVehicleStatus;
            this.TimeMsDiff = timeMsDiff;
            this.ElevationGain = elevationGain;
        }
    }
}
