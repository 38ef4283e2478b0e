namespace SydeLio.Utils.CachedValues
{
    public static class CachedValues
    {
        /// <summary>
        /// Whether the app was bought in the store; nothing is bought in this build.
        /// </summary>
        public static bool IsPurchased { get; set; } = false;
    }
}
