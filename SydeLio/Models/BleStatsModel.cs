namespace SydeLio.Models
{
    /// <summary>
    /// Timing of one BLE message for the factory test upload; the live values stay -1 until the
    /// message's live data is added.
    /// </summary>
    public class BleStatsModel
    {
        public int msg_read_time_ms { get; set; }
        public int msg_round_trip_time_ms { get; set; }
        public int msg_voltage_mv { get; set; } = -1;
        public int msg_display_temp_c { get; set; } = -1;
        public int msg_assist_level { get; set; } = -1;
        public int msg_road_mode { get; set; } = -1;
    }
}
