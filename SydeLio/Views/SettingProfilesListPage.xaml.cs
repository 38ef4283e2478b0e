/*
 * Shows a list of settings profiles bound to a view model that receives the page's navigation, and
 * adds a create-profile toolbar button in debug mode or when the current user may add profiles. On
 * each appearance it loads items if the filtered list is empty, then refreshes, and search bar
 * text goes to the view model as a query.
 */
using SydeLio.Models;
using SydeLio.ViewModels;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class SettingProfilesListPage : ContentPage
    {
        #region fields
        private SettingsProfileListViewModel viewModel;
        /// <summary>
        /// The label also marks whether the button is already in the toolbar, because the check
        /// compares it against the first toolbar item's text.
        /// </summary>
        private string CreateNewPrileBtnLabel = "Create new profile";
        #endregion

        public SettingProfilesListPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new SettingsProfileListViewModel(Navigation);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.isDebugMode || State.AppState.Instance.CurrentUser.CanAddSettingsProfile) 
            {
                // add toolbar item if is not already there
                if (ToolbarItems.Count == 0 || ToolbarItems[0].Text != CreateNewPrileBtnLabel) 
                {
                    // Inserting at index 0 is what lets the check above find the button again, so
                    // returning to the page does not add a second one.
                    ToolbarItems.Insert(0, new ToolbarItem
                    {
                        Text = CreateNewPrileBtnLabel,
                        Command = viewModel.NewProfileCommand,
                        IconImageSource = new FontImageSource
                        {
                            FontFamily = "MaterialDesignIcons",
                            Glyph = "\uDB81\uDC15",
                            Size = (double) Application.Current.Resources["SizeToolbarMaterialIcons"],
                        }
                    });
                }
            }

            // the Items property will only contain items after they've been loaded from the data store
            if (viewModel.FilteredItems.Count == 0)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }

            viewModel.Refresh();
        }

        public void OnTextChanged(object sender, System.EventArgs args) 
        {
            SearchBar searchBar = (SearchBar)sender;
            this.viewModel.SetQuery(searchBar.Text);
        }
    }
}
