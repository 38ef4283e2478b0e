/*
 * Code-behind for an activation page that binds its controls to an ActivateNowViewModel built from
 * the given device and callback. Back presses and shop-name input go to that view model. As the
 * user types, the auto-suggest box is refilled from the view model's shop filter, and the typed or
 * submitted text is kept in ShopName.
 */
using System;
using System.Diagnostics;
using dotMorten.Xamarin.Forms;
using SydeLio.Models;
using SydeLio.ViewModels;
using SydeLio.Languages;
using Acr.UserDialogs;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.Helpers;
using SydeLio.Utils;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivateNowPage : ContentPage
    {
        public ActivateNowViewModel ViewModel { get; set; }
        public string TAG = "ActivationPage";

        public ActivateNowPage(DeviceDB device, Action<Enums.Authentication> callBackFunction)
        {
            InitializeComponent();

            Title = AppResources.ActivateNow;
            // App mode is set to None each time this page is built, before the view model receives
            // the device and callback.
            MySettings.Default.AppMode = Enums.Authentication.None;
            ViewModel = new ActivateNowViewModel(device, callBackFunction);
            BindingContext = ViewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.ExecuteGoBackCommand();
            // Returning true stops the default back navigation, so leaving the page is left to the
            // view model's go-back command.
            return true;
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            Log.Debug($"{TAG} OnDisappearing");
        }

        private void AutoSuggestBox_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            AutoSuggestBox box = (AutoSuggestBox)sender;
            //When user is typing
            if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
            {
                box.ItemsSource = ViewModel.GetFilteredShops(box.Text);
                ViewModel.ShopName = suggestBox.Text;
            }
        }

        private void AutoSuggestBox_SuggestionChosen(AutoSuggestBox sender,
            AutoSuggestBoxSuggestionChosenEventArgs args)
        {
        }

        private void AutoSuggestBox_QuerySubmitted(object sender,
            AutoSuggestBoxQuerySubmittedEventArgs args)
        {
            if (args.ChosenSuggestion == null)
            {
                Log.Debug("Query submitted: " + args.QueryText);
            }
            else
            {
                Log.Debug("Suggestion chosen: " + args.ChosenSuggestion?.ToString());
            }

            // Whether a suggestion was chosen or free text was submitted, ShopName takes the box's
            // current text.
            ViewModel.ShopName = suggestBox.Text;
        }
    }
}
