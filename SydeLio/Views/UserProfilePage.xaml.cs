/*
 * Profile page code-behind: binds a view model built with the page's Navigation, and on each
 * appearance logs a debug line and starts a login check without waiting for it.
 */
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfilePage : ContentPage
    {
        private const string TAG = nameof(UserProfilePage);
        private ViewModels.UserProfileViewModel _viewModel;
        /// <summary>
        /// A new Guid for each page instance, so log lines from separate instances can be told
        /// apart.
        /// </summary>
        private Guid TAG_ID { get; } = Guid.NewGuid();

        public UserProfilePage()
        {
            InitializeComponent();
            _viewModel = new UserProfileViewModel(Navigation);
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Log.Debug($"{TAG} {nameof(OnAppearing)} {TAG_ID}");

            // The check runs on a thread-pool task, and OnAppearing returns before it finishes.
            Task.Run(async () =>
            {
                await LoginService.CheckLogin();
            });
        }
    }

}
