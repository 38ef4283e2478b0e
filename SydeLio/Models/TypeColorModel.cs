/*
 * Pairs a background string with a text string, both given through the constructor.
 */
namespace SydeLio.Models
{
    public class TypeColorModel
    {
        public string Background { get; set; }
        public string Text { get; set; }

        public TypeColorModel(string background, string text)
        {
            this.Background = background;
            this.Text = text;
        }
    }
}
