/*
 * Describes one menu entry by its MenuItemType id, its title and optional icon names.
 */
namespace SydeLio.Models
{
    using Xamarin.CommunityToolkit.Helpers;

    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }
        public LocalizedString Title { get; set; }
        public string Icon { get; set; }
        public string FAIcon { get; set; }

        public HomeMenuItem(MenuItemType id, System.Func<string> titleGenerator, string icon = null, string faicon = null)
        {
            Id = id;
            // LocalizedString keeps the generator, so a bound Title is produced again when the app
            // culture changes.
            Title = new LocalizedString(titleGenerator);
            Icon = icon;
            FAIcon = faicon;
        }
    }
}
