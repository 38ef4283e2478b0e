/*
 * Shows the customer support page bound to a view model that receives this page's navigation, and
 * on each appearance alerts the user when the app is offline.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.ViewModels;
using Acr.UserDialogs;
using SydeLio.Languages;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerSupportPage : ContentPage
    {
        CustomerSupportViewModel _viewModel;

        public CustomerSupportPage()
        {
            InitializeComponent();

            _viewModel = new CustomerSupportViewModel(Navigation);

            BindingContext = _viewModel;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // When this check returns true, the method returns here and the offline alert is
            // skipped.
            if (_viewModel.IsContactFrequencyHigh())
            {
                return;
            }

            if (!App.IsConnected)
            {
                // The alert is shown but not awaited, so OnAppearing finishes at once.
                UserDialogs.Instance.Alert(
                    AppResources.CustomerSupportAlertNotConnected,
                    AppResources.PopupWarningTitle
                );
            }
        }
	}
}
