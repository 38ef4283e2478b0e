/*
 * Deserialization shapes for a GraphHopper geocoding reply: a list of hits, each with a point and
 * address parts, plus a computed one-line address.
 */
using Newtonsoft.Json;

namespace SydeLio.ModelsGraphHopper
{
    public class GraphHopperGeocode
    {
        [JsonProperty("hits")]
        public GraphHopperLocation[] Hits { get; set; }
    }

    public class GraphHopperLocation
    {
        [JsonProperty("point")]
        public GraphHopperPoint Point { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("housenumber")]
        public string HouseNumber { get; set; }

        [JsonProperty("countrycode")]
        public string CountryCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("postcode")]
        public string Postcode { get; set; }

        [JsonProperty("osm_value")]
        public string OSMValue { get; set; }

        /// <summary>
        /// The layout depends on the OSM value. For example, a town gives "Name, CC", a house gives
        /// "Name 12, City, 1234 CC", and anything else gives "Name, City, Postcode CC". Null parts
        /// appear as empty text.
        /// </summary>
        public string FullAddress
        {
            get
            {
                if (OSMValue == "city" || OSMValue == "town" || OSMValue == "village")
                {
                    return Name + ", " + CountryCode;
                }
                if (OSMValue == "house")
                {
                    return Name + " " + HouseNumber + ", " + City + ", " + Postcode + " " + CountryCode;
                }
                return Name + ", " + City + ", " + Postcode + " " + CountryCode;
            }
        }
    }
}
