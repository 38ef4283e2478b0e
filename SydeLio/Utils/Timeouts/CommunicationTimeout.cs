namespace SydeLio.Utils.Timeouts
{
    public static class CommunicationTimeout
    {
        /// <summary>
        /// Milliseconds to wait for one slice of an ASI settings file.
        /// </summary>
        public const int SETTINGS_ASI_SLICES = MySettings.COMMUNICATION_SETTINGS_ASI_RECEIVE_TIMEOUT;
    }
}
