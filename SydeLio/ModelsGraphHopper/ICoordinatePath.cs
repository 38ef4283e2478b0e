using Mapsui;

namespace SydeLio.Services
{
    /// <summary>
    /// A path on the map: [longitude, latitude(, altitude)] points, its length in metres and
    /// where it came from. A negative start or end selects the whole path.
    /// </summary>
    public interface ICoordinatePath
    {
        public enum PathSource
        {
            Generic,
            GraphHopper
        }

        PathSource Source { get; }
        double[][] Coordinates { get; }
        double TotalDistance { get; }
        MRect GetBoundingBox(int start = -1, int end = -1);
    }
}
