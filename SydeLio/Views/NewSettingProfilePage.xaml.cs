/*
 * Builds the page from its XAML, then binds it to a new view model for creating a settings
 * profile.
 */
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSettingProfilePage : ContentPage
    {
        public NewSettingProfilePage(SettingsProfileListViewModel settingsProfileListViewModel)
        {
            InitializeComponent();
            // The view model gets this page's Navigation and the list view model the caller passed
            // in.
            BindingContext = new NewSettingsProfileViewModel(Navigation, settingsProfileListViewModel);
        }
    }
}
