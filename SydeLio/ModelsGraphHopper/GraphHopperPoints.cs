/*
 * Route geometry as decoded JSON, with coordinates as arrays of numbers.
 */
using System;
using Newtonsoft.Json;

namespace SydeLio.ModelsGraphHopper
{
    public class GraphHopperPoints
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("coordinates")]
        public double[][] Coordinates { get; set; }
    }
}
