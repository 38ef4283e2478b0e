/*
 * Describes one line of a graph: its label key, its color text and whether it is visible.
 * TranslatedLabel looks the label up in LocalizationResourceManager on every read.
 */
namespace SydeLio.Models
{
    public class GraphLineInfo
    {
        public string Label { get; set; }
        public string Color { get; set; }
        public bool IsVisible { get; set; }
        public string TranslatedLabel => LocalizationResourceManager.Instance[Label];
        public GraphLineInfo(string label, string color, bool isVisible = true)
        {
            Label = label;
            Color = color;
            IsVisible = isVisible;
        }
    }
}
