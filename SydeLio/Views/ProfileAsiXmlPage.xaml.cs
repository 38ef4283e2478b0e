/*
 * Page that shows a setting profile's ASI parameters by building a view model from it and adding a
 * parameter list view fed by that view model.
 */
using SydeLio.Helpers;
using SydeLio.Models;
using SydeLio.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileAsiXmlPage : ContentPage
    {
        readonly Guid TAG_ID = Guid.NewGuid();

        private static string TAG = "ProfileAsiXmlPage";

        private ProfileAsiXmlViewModel _viewModel;

        public ProfileAsiXmlPage(SettingProfileListModel profile)
        {
            InitializeComponent();

            BindingContext = _viewModel = new ProfileAsiXmlViewModel(profile, Navigation);
            // Must follow InitializeComponent, which creates the XAML-named container, and the
            // added list uses the page view model's own AsiParamsVM.
            container.Children.Add(new AsiParametersListView(_viewModel.AsiParamsVM));
        }
    }
}
