/*
 * Shows a list of firmware releases backed by a FirmwareListViewModel that gets the page's
 * Navigation and serves as its binding context; the device constructor names the device to update,
 * and items load when the page appears with an empty list.
 */
using SydeLio.Helpers;
using SydeLio.Models;
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirmwareReleaseListPage : ContentPage
    {
        FirmwareListViewModel viewModel;

        public FirmwareReleaseListPage()
        {
            Utils.Log.Debug("FirmwareVersionsPage created", "", "", 0);

            InitializeComponent();

            BindingContext = viewModel = new FirmwareListViewModel(Navigation);
        }
        public FirmwareReleaseListPage(DeviceDB device) : this()
        {
            // The chained this() call runs first, so viewModel already exists here.
            viewModel.DeviceToUpdate = device;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loading only when the list is empty keeps items from reloading each time the page
            // reappears.
            if (viewModel.Items.Count == 0)
                viewModel.LoadItemsCommand.Execute(null);
        }
    }
}
