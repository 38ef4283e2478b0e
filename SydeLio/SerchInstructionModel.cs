/*
 * Pairs resource keys for an instruction's text and description with their translations, looked up
 * on each read, plus a System.Drawing Color that defaults to Silver.
 */
using System.Drawing;
using SydeLio.ViewModels;

namespace SydeLio
{
    public class SerchInstructionModel : SimpleBaseViewModel
    {
        public string Text { get; set; }

        public string Description { get; set; }

        public string TranslatedText => LocalizationResourceManager.Instance[Text];

        public string TranslatedDescription => LocalizationResourceManager.Instance[Description];

        public Color Color { get; set; } = Color.Silver;
    }
}
