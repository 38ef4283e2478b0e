/*
 * Pairs an event name with a trip item. Event can be reassigned only from within this assembly.
 */
using SydeLio.Models;

namespace SydeLio.Messages
{
    public class TripListItemMessage
    {
        public TripListDB TripListItem { get; set; }
        public string Event { get; internal set; }

        public TripListItemMessage(string evt, TripListDB trip)
        {
            Event = evt;
            TripListItem = trip;
        }
    }
}
