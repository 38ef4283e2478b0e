using System;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingProfileDetailPage : ContentPage
    {
        private SettingsProfileViewModel _viewModel;
        private readonly Guid TAG_ID = Guid.NewGuid();
        private static string TAG = "SettingProfileDetailPage";

        bool isNotCustom(string s)
        {
            return s != null && s != "" && s != "Custom";
        }

        public SettingProfileDetailPage(SettingProfileListModel profile)
        {
            InitializeComponent();
            // The XAML also declares a parameterless SettingsProfileViewModel as BindingContext;
            // this assignment replaces it, so the page binds to the view model built from the
            // passed profile.
            BindingContext = _viewModel = new SettingsProfileViewModel(profile, Navigation);
            // Runs after the view model exists because it reads Profile; a hardware row stays
            // hidden when its value is null, empty or "Custom".
            BikeModelLabel.IsVisible = isNotCustom(_viewModel.Profile.BikeModel);
            ModelLabel.IsVisible = isNotCustom(_viewModel.Profile.MotorModel);
            ControllerModelLabel.IsVisible = isNotCustom(_viewModel.Profile.ControllerModel);
            NominalVoltageLabel.IsVisible = isNotCustom(_viewModel.Profile.NominalVoltage);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registration goes through MessagingCenterHelper under TAG, so the same TAG must be
            // passed when unsubscribing.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeToMessages();
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                if (message.Event == "ForwardAsiSaveToFlashWrite")
                {
                    // TAG_ID is new per page instance, so log lines from two open pages can be
                    // told apart.
                    Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                    var o = new AsiOneParameterExtractor(message.ReadBytes);
                    Util.ToastResult(LocalizationResourceManager.Instance["ToastASISaveToFlash"], o.IsValidResponse, 2500);
                }
            });
            // Lets another part of the app drop this page's subscriptions by sending
            // "UnsubscribeInBackground", even while the page is still shown.
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                if (m == "UnsubscribeInBackground")
                {
                    UnsubscribeToMessages();
                }
            });
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
    }
}
