/*
 * Holds navigation state for display: a sign byte, distance to the next step, remaining distance,
 * street name, text and the GraphHopper instructions.
 */
using SydeLio.ModelsGraphHopper;

namespace SydeLio.Models
{
    public class NavigationDataModel
    {
        public byte Sign { get; set; }
        public int DistanceToNext { get; set; }
        public double RemainingDistance { get; set; }
        public string StreetName { get; set; }
        public GraphHopperInstruction[] Instructions { get; set; }
        public string Text { get; set; }
    }
}
