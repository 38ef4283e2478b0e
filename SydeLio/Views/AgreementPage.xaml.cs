using CommunityToolkit.Mvvm.Messaging;

using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Requests;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgreementPage : ContentPage
    {
        private static string TAG = nameof(AgreementPage);

        private ViewModels.AgreementViewModel _viewModel;
        /// <summary>
        /// Per-instance id appended to log lines so messages from different instances of this page
        /// can be told apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        public AgreementPage()
        {
            InitializeComponent();
            _viewModel = new ViewModels.AgreementViewModel();
            BindingContext = _viewModel;
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Leaving the page stops it from handling further unlock replies.
            UnsubscribeToMessages();
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, m) =>
            {
                if (m.Event == "RalteVanUnlockWrite")
                {
                    Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                    OnRalteVanUnlockWrite(m);
                }
            });
            // Unsubscribe in background
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) => { if (m == "UnsubscribeInBackground") UnsubscribeToMessages(); });
        }

        private void OnRalteVanUnlockWrite(ByteArrayEventMessage message)
        {
            // Only the first reply byte is read, and zero counts as success.
            bool retVal = message.ReadBytes[0] == 0;
            Util.Toast(LocalizationResourceManager.Instance["DisableEPAC"] + " " + Util.OperationString(retVal), 2500);
            Util.sendInfoLogMessage(LocalizationResourceManager.Instance["DisableEPAC"] + ": " + Util.BytesToHexString(message.ReadBytes));

            // On a failed unlock the rider only sees the toast and stays on this page.
            if (retVal)
            {
                // The flag is saved before the display settings are requested again and the page
                // returns to the start.
                MySettings.Default.RalteVanUnlocked = true;
                StoredSettings.Save();
                MessageService.SendOnce(Request.DisplaySettingsId29Read);
                Navigation.PopToRootAsync();
            }
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
    }
}
