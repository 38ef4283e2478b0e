/*
 * Creates a registration page and a view model that gets this page's Navigation and the given
 * profile view model, then sets it as the binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SydeLio.ViewModels;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRegisterPage : ContentPage
    {
        private UserRegisterViewModel _viewModel;

        public UserRegisterPage(UserProfileViewModel userProfileViewModel)
        {
            // Loads the compiled XAML layout before any bindings are attached.
            InitializeComponent();
            _viewModel = new UserRegisterViewModel(Navigation, userProfileViewModel);
            BindingContext = _viewModel;
        }
    }
}
