/*
 * Builds a fixed-height white row that binds an item's Address, Name and DisplayedValue into three
 * columns and, when tapped, asks the view model to open a detail page for that item.
 */
using Xamarin.Forms;

namespace SydeLio.Views.SettingProfiles
{
    public class AsiParameterListItemView : Grid
    {
        public AsiParameterListItemView(ViewModels.AsiParametersListViewModel viewModel)
        {
            Padding = new Thickness(13, 3);
            BackgroundColor = Color.White;
            HeightRequest = 45;
            // Star widths split the row 1:6:2, so of nine shares the name column takes two thirds.
            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) },
                new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) }
            };

            Label AdresLabel = new Label() { VerticalOptions = LayoutOptions.Center };
            AdresLabel.SetBinding(Label.TextProperty, "Address");
            Children.Add(AdresLabel, 0, 0);

            Label NameLabel = new Label() { VerticalOptions = LayoutOptions.Center };
            NameLabel.SetBinding(Label.TextProperty, "Name");
            Children.Add(NameLabel, 1, 0);

            // NoWrap keeps long values on one line inside the 45-unit row.
            Label ValueLabel = new Label() { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.NoWrap};
            ValueLabel.SetBinding(Label.TextProperty, "DisplayedValue");
            ValueLabel.HorizontalTextAlignment = TextAlignment.End;
            Children.Add(ValueLabel, 2, 0);

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) =>
            {
                // A tap does nothing unless the BindingContext is an AsiParameterModel, so a null
                // context is ignored.
                if (BindingContext is Models.AsiParameterModel item) viewModel.OpenDetailPage(new AsiParameterDetailPage(item, viewModel));
            };
            GestureRecognizers.Add(tap);
        }
    }
}
