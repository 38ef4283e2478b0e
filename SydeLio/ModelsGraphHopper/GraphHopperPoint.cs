/*
 * Latitude/longitude pair from GraphHopper JSON, using the "lng" key for longitude.
 */
using Newtonsoft.Json;

namespace SydeLio.ModelsGraphHopper
{
    public class GraphHopperPoint
    {
        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lng")]
        public double Longitude { get; set; }
    }
}
