/*
 * Copies a factory-test model into a flat object with snake_case property names, adding the
 * running platform and counters and averages read from the shared BLE logger. All the work happens
 * in the constructor, so each value is read once when the object is built. Numbers that need a
 * fixed format become strings, and BLE averages are cut down to whole numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms.Internals;
using SydeLio.Services;
using SydeLio.Models;
using Xamarin.Essentials;

namespace SydeLio.ModelsApi
{
    /// <summary>
    /// Factory-test report: values come from the test model, and BLE statistics come from the
    /// shared logger as it stands when this is built.
    /// </summary>
    public class FactoryDevice
    {
        public string device_name { get; set; }

        public string mac { get; set; }

        /// <summary>
        /// Holds the model's protocol code as one byte, so its range is 0 to 255.
        /// </summary>
        public byte protocol { get; set; }

        public byte error_code { get; set; }

        public string fw_version { get; set; }

        public string app_version { get; set; }

        public string app_os { get; set; }

        public int display_temp { get; set; }

        public string voltage_display { get; set; }

        public string voltage_source { get; set; }

        public string voltage_factor { get; set; }

        public string hw_model { get; set; }

        public string hw_serial_number { get; set; }

        public string connector_type { get; set; }

        public bool hw_module_in_flash { get; set; }

        public bool hw_module_ex_flash { get; set; }

        public int ble_msgs_count { get; set; }

        public int ble_fast_msgs_count { get; set; }

        public int ble_good_msgs_count { get; set; }

        public int ble_timeout_msgs_count { get; set; }

        /// <summary>
        /// Whole seconds, taken as-is from the logger's connection time.
        /// </summary>
        public int ble_conn_time_s { get; set; }

        public int ble_avg_read_time_ms { get; set; }

        public int ble_avg_round_trip_time_ms { get; set; }

        public int hw_version { get; set; }

        public int fw_build_type { get; set; }

        public int light_sensor_lowest_mv { get; set; }

        public int light_sensor_highest_mv { get; set; }

        public string remarks { get; set; }

        /// <summary>
        /// Holds a slice of the logger's round-trip history rather than the whole history.
        /// </summary>
        public List<BleStatsModel> ble_connection_stats { get; set; }

        /// <summary>
        /// The model must not be null, because each of its members is read without a check; only
        /// Remarks is null-guarded.
        /// </summary>
        public FactoryDevice(FactoryTestingDataModel model)
        {
            this.device_name = model.DeviceName;
            this.mac = model.MACAddress;
            this.protocol = model.ProtocolCode;
            this.error_code = model.ErrorCode;
            this.fw_version = model.FirmwareVersion;
            this.app_version = model.AppVersion;
            // The platform value is turned into its text form through string.Format.
            this.app_os = string.Format("{0}", Xamarin.Essentials.DeviceInfo.Platform);
            // Invariant culture keeps the decimal point as '.' whatever the phone's locale, for
            // example 12.50 rather than 12,50.
            this.voltage_display = string.Format(CultureInfo.InvariantCulture, "{0:F2}", model.DisplayVoltage);
            this.voltage_source = string.Format(CultureInfo.InvariantCulture, "{0:F2}", model.VoltageSource);
            // The factor keeps four decimals where voltages keep two, so 1.23456 becomes "1.2346".
            this.voltage_factor = string.Format(CultureInfo.InvariantCulture, "{0:F4}", model.VoltageFactor);
            this.hw_model = model.DisplayModel;
            this.hw_serial_number = model.SerialNumber;
            this.connector_type = model.ConnectorType;
            // The flag is true only when the status is OK; every other status becomes false.
            this.hw_module_in_flash = model.FlashStatus == FactoryTestingDataModel.DeviceModuleStatus.OK;
            this.hw_module_ex_flash = model.ExFlashStatus == FactoryTestingDataModel.DeviceModuleStatus.OK;
            this.display_temp = model.DisplayTemp;
            // The logger's counters are read at this moment, so messages logged after construction
            // are not counted here.
            this.ble_msgs_count = MessageService.BLELogger.LoggedMessages;
            this.ble_fast_msgs_count = MessageService.BLELogger._fastMessages;
            this.ble_good_msgs_count = MessageService.BLELogger._acceptableSpeedMessages;
            this.ble_timeout_msgs_count = MessageService.BLELogger._timeouts;
            this.ble_conn_time_s = MessageService.BLELogger.ConnectionTimeS;
            // The cast truncates toward zero, so an average of 12.9 ms is stored as 12.
            this.ble_avg_read_time_ms = (int)MessageService.BLELogger.AverageRead;
            this.ble_avg_round_trip_time_ms = (int)MessageService.BLELogger.AverageRTT;
            // A null remark stays null instead of becoming empty; otherwise leading and trailing
            // whitespace is removed.
            this.remarks = model.Remarks?.Trim();
            // Takes at most MaxLengthMsgsToSend items, fewer when RttHistory holds fewer.
            this.ble_connection_stats = MessageService.BLELogger.RttHistory.GetRange(0, Math.Min(MessageService.BLELogger.RttHistory.Count, MessageService.BLELogger.MaxLengthMsgsToSend));
            this.hw_version = model.HardwareVersion;
            this.fw_build_type = model.BuildType;
            this.light_sensor_lowest_mv = model.LowestLight;
            this.light_sensor_highest_mv = model.HighestLight;
        }
    }
}
