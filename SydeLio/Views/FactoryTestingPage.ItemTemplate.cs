/*
 * Builds the item template for a list of bound items: each item renders as a two-row grid with an
 * SVG-capable cached image, bound to ImageUrl, above a centered label, bound to Name.
 */
using Xamarin.Forms;
using SydeLio.ViewModels;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;

namespace SydeLio.Views
{
    public partial class FactoryTestingPage : ContentPage
    {

        private static string TAG = nameof(FactoryTestingPage);

        private DataTemplate CreateItemTemplate()
        {
            // The factory lambda runs once per displayed item, so every item gets its own grid,
            // image and label instead of sharing views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(5)
                };
                // The star row takes whatever height the label row leaves, so the image fills the
                // remaining space.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var image = new SvgCachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 60,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter()
                        .ConvertFromInvariantString("resource://SydeLio.Resources.onboarding.onboard_loading.svg")
                };
                // Binding paths are resolved against each item's BindingContext at runtime, so
                // renaming the item's properties breaks these strings without a compile error.
                image.SetBinding(CachedImage.SourceProperty, "ImageUrl");
                Grid.SetRow(image, 0);
                grid.Children.Add(image);

                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(label, 1);
                grid.Children.Add(label);

                return grid;
            });
        }
    }
}
