/*
 * Builds a searchable, single-selection parameter list over a view model. Each keystroke runs the
 * search bar's command if one is set, then passes the text to the view model's SetQuery; the list
 * shows its FilteredItems and keeps SelectedItem synced both ways.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using SydeLio.Views.SettingProfiles;
using SydeLio.ViewModels;
using SydeLio.Languages;
using Xamarin.CommunityToolkit.UI.Views;

namespace SydeLio.Views
{
    public class AsiParametersListView : ContentView
    {
        public AsiParametersListView(AsiParametersListViewModel viewModel)
        {
            // OnTextChanged reads the view model back from BindingContext, so a context of another
            // type would make that cast yield null.
            BindingContext = viewModel;
            var searchBar = new Xamarin.Forms.SearchBar { Placeholder = AppResources.SearchParameter, FontSize = 16 };
            searchBar.TextChanged += (s, e) =>
            {
                var command = searchBar.SearchCommand;
                var theEvent = e.NewTextValue;

                // SearchCommand is never assigned here, so this step is skipped unless a command
                // is set elsewhere.
                if ((command != null) && command.CanExecute(theEvent))
                    command.Execute(theEvent);

                OnTextChanged(s, e);
            };

            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));

            // KeepScrollOffset holds the scroll position when filtering replaces the items.
            var list = new CollectionView
            {
                ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 3 },
                ItemTemplate = new DataTemplate(() =>
                {
                    // Every row receives the whole view model.
                    return new AsiParameterListItemView(viewModel);
                })
            };
            list.BackgroundColor = Color.FromHex("eee");
            list.SetBinding(ItemsView.ItemsSourceProperty, "FilteredItems", BindingMode.TwoWay);
            list.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);

            // The search bar takes its natural height; the list fills the rest.
            var grid = new Grid()
            {
                RowDefinitions = {

                    new RowDefinition { Height = GridLength.Auto    },
                    new RowDefinition { Height = GridLength.Star    }
                },
                Padding = 2
            };

            grid.Children.Add(searchBar, 0, 0);
            grid.Children.Add(list, 0, 1);
            Content = grid;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            (BindingContext as AsiParametersListViewModel).SetQuery(e.NewTextValue);
        }
    }
}
