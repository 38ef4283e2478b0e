/*
 * One GraphHopper turn instruction, holding its text, its distance, a sign code, its street, its
 * heading and an exit number.
 */
using Newtonsoft.Json;

namespace SydeLio.ModelsGraphHopper
{
    public class GraphHopperInstruction
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// Start and end indexes into the path's coordinate list, as in GraphHopper route replies.
        /// </summary>
        [JsonProperty("interval")]
        public int[] Interval { get; set; }

        /// <summary>
        /// Metres; GraphHopperPath sums these to get the route length.
        /// </summary>
        [JsonProperty("distance")]
        public double Distance { get; set; }

        [JsonProperty("sign")]
        public int Sign { get; set; }

        [JsonProperty("street_name")]
        public string StreetName { get; set; }

        [JsonProperty("last_heading")]
        public double LastHeading { get; set; }

        [JsonProperty("exit_number")]
        public int ExitNumber { get; set; }

    }
}
