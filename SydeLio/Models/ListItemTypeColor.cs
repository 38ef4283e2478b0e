/*
 * Pairs a background color and a text color, both kept as strings, for one list item type.
 */
namespace SydeLio.Models
{
    public class ListItemTypeColor
    {
        public string Background { get; set; }
        public string Text { get; set; }
        public ListItemTypeColor(string background, string text)
        {
            Background = background;
            Text = text;
        }
    }
}
