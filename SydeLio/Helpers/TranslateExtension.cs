using SydeLio;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

/// <summary>
/// Extension to allow and path for translations mechanisme
/// Dirty hack but it works for nested control
/// </summary>
namespace SydeLio.Helpers
{
    /// <summary>
    /// Text is the content property, so {helpers:Translate Key} passes the key without naming Text.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        /// <summary>
        /// The non-generic interface member forwards to the typed one, so both paths return the
        /// same binding.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue(serviceProvider);
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            // Binds to the indexer of the shared resource manager with path "[Key]". When that
            // instance raises a change for the indexer, every bound text updates to the new
            // language.
            var binding = new Binding
            {
                Mode = BindingMode.OneWay,
                Path = $"[{Text}]",
                Source = LocalizationResourceManager.Instance
            };

            return binding;
        }
    }
}
