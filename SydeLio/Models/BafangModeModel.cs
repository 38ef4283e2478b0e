namespace SydeLio.Models
{
    /// <summary>
    /// The three motor frames of one Bafang mode (Frame.BafangMode), keyed by profile name as in
    /// MySettings.BafangProfilesTexts.
    /// </summary>
    public class BafangModeModel
    {
        public byte[] Basic { get; set; }
        public byte[] Pedal { get; set; }
        public byte[] Throttle { get; set; }

        public byte[] GetProfile(string profile)
        {
            switch (profile)
            {
                case "Basic": return Basic;
                case "Pedal": return Pedal;
                case "Throttle": return Throttle;
                default: return null;
            }
        }
    }
}
