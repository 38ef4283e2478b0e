/*
 * Top-level GraphHopper routing reply holding the candidate paths.
 */
using Newtonsoft.Json;

namespace SydeLio.ModelsGraphHopper
{
    public class GraphHopperResponse
    {
        [JsonProperty("paths")]
        public GraphHopperPath[] Paths { get; set; }
    }
}
