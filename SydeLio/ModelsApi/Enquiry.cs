/*
 * Carries a contact request; shop defaults to 0, and settings_profile stays null when no profile
 * is attached.
 */
using SydeLio.Models;

namespace SydeLio.ModelsApi
{
    public class Enquiry
    {
        public int shop { get; set; } = 0;
        public string email { get; set; }
        public string subject { get; set; }
        public string message { get; set; }

        public SettingsProfile settings_profile { get; set; } = null;

    }
}
