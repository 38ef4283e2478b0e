// Stand-in for Xamarin.CommunityToolkit (not served here): {xct:Translate} and Color.ToHexRgbString.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Extensions")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Helpers")]

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>Binds to LocalizationResourceManager.Current[Text], so the text follows the culture.</summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) =>
            new Binding($"[{Text}]", BindingMode.OneWay, source: LocalizationResourceManager.Current);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public static class ColorExtension
    {
        /// <summary>"#RRGGBB"</summary>
        public static string ToHexRgbString(this Color c) =>
            $"#{ToByte(c.R):X2}{ToByte(c.G):X2}{ToByte(c.B):X2}";

        private static int ToByte(double component) => (int)Math.Round(Math.Clamp(component, 0, 1) * 255);
    }
}
