/*
 * Holds default thresholds for factory tests: per-platform timing limits, BLE model counts and
 * connection time, light sensor bounds and per-model voltage ratio windows.
 */
namespace SydeLio.ModelsApi
{
    public class FactoryTestingParameters
    {
        public int AndroidFastThresholdMs { get; set; } = 200;

        public int AndroidAcceptableThresholdMs { get; set; } = 500;

        public int AndroidRTTThresholdMs { get; set; } = 170;

        public int IOSFastThresholdMs { get; set; } = 100;
        public int IOSAcceptableThresholdMs { get; set; } = 250;
        public int IOSRTTThresholdMs { get; set; } = 70;
        public int BleStatsMinModelsCount { get; set; } = 200;
        public int BleStatsMaxModelsCount { get; set; } = 2000;

        public int BleConnectionTimeS { get; set; } = 60;

        public int LightSensorLowestMvThreshold { get; set; } = 100;

        public int LightSensorHighestMvThreshold { get; set; } = 1200;

        /// <summary>
        /// Each ratio pair gives a window of 0.95 to 1.05, a 5 percent band either side of 1.0.
        /// </summary>
        public double MinimumAcceptableVoltageRatioSW102 { get; set; } = 0.95;

        public double MaximumAcceptableVoltageRatioSW102 { get; set; } = 1.05;

        public double MinimumAcceptableVoltageRatioDM02 { get; set; } = 0.95;

        public double MaximumAcceptableVoltageRatioDM02 { get; set; } = 1.05;

        public double MinimumAcceptableVoltageRatioSWT102 { get; set; } = 0.95;

        public double MaximumAcceptableVoltageRatioSWT102 { get; set; } = 1.05;

        /// <summary>
        /// A shared instance created with the defaults above; the field is public and not readonly,
        /// so the instance can be replaced, and its properties can be changed in place.
        /// </summary>
        public static FactoryTestingParameters Instance = new FactoryTestingParameters();
    }
}
