/*
 * Xamarin.Forms page that builds its view model from the given device and callback, binds to it,
 * logs creation and disappearance, and sends the hardware back button to the view model.
 */
using SydeLio.Models;
using SydeLio.Utils;
using static SydeLio.Utils.Enums;
using SydeLio.ViewModels;
using System;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class ActivateWithCodePage : ContentPage
    {
        public static string TAG = "ActivationWithCodePage";
        public ActivateWithCodeViewModel ViewModel { get; set; }

        public ActivateWithCodePage(DeviceDB device, Action<Utils.Enums.Authentication> callBackFunction)
        {
            InitializeComponent();
            Log.Debug(TAG + " created", string.Empty, string.Empty, 0);
            // The view model must exist before it becomes the BindingContext, so bindings resolve
            // against it.
            ViewModel = new ActivateWithCodeViewModel(device, callBackFunction);
            BindingContext = ViewModel;
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            Log.Debug(TAG + " OnDisappearing", string.Empty, string.Empty, 0);
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.ExecuteGoBackCommand();
            // Returning true consumes the back press, so the platform does not pop the page itself
            // and leaves navigation to ExecuteGoBackCommand.
            return true;
        }
    }
}
