/*
 * Builds the compiled XAML page, hands its navigation to a new view model, and sets that model as
 * the data source for bindings.
 */
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserForgotPasswordPage : ContentPage
    {
        private UserForgotPasswordViewModel _viewModel;

        public UserForgotPasswordPage()
        {
            InitializeComponent();
            _viewModel = new UserForgotPasswordViewModel(Navigation);
            // XAML bindings on this page resolve against the view model from here on.
            BindingContext = _viewModel;
        }
    }
}
