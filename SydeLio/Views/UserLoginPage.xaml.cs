/*
 * Builds the login page and binds its XAML to a login view model that gets this page's navigation
 * and a shared profile view model.
 */
using SydeLio.Controls;
using SydeLio.ViewModels;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class UserLoginPage : ContentPage {      

        UserLoginViewModel _viewModel;

        public UserLoginPage(UserProfileViewModel _userProfileViewModel)
        {
            InitializeComponent();

            _viewModel = new UserLoginViewModel(Navigation, _userProfileViewModel);

            // The XAML bindings resolve against this view model.
            BindingContext = _viewModel;
        }
    }
}
