/*
 * Links one settings profile to one shop under its own id.
 */
namespace SydeLio.ModelsApi
{
    public class SettingsProfileShop
    {
        public int id { get; set; }

        public Shop shop { get; set; }

        public SettingsProfile profile { get; set; }
    }
}
