namespace SydeLio.Utils
{
    public static class Constants
    {
        public static readonly double EPSILON = 0.00001;
        public static readonly int RANGE_VALID_DISTANCE_KM = 1;
    }
}
