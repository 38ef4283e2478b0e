/*
 * Distinguishes three background processes: connection, communication and trip.
 */
namespace SydeLio.Utils
{
    public enum BgProcess
    {
        ProcessConnection,
        CommunicationProcess,
        TripProcess
    }
}
