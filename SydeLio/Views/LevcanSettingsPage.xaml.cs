/*
 * Reads and writes a device's basic settings from a settings page. Each time the page appears it
 * subscribes through MessagingCenterHelper, and it unsubscribes when it disappears or gets an
 * "UnsubscribeInBackground" event. Replies arrive as ByteArrayEventMessage objects on
 * WeakReferenceMessenger and are handled by event name. A CRC-checked read reply fills the view
 * model, and the write button sends the view model's encoded frame.
 */
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Services;
using SydeLio.ViewModels;
using SydeLio.Views;
using System;
using System.Diagnostics;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.Messages;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LevcanSettingsPage : ContentPage
    {
        private LevcanBasicSettingsViewModel _vm;
        /// <summary>
        /// Each page instance gets its own value, which is added to received-message logs so that
        /// log lines from different instances can be told apart.
        /// </summary>
        Guid TAG_ID = Guid.NewGuid();
        static string TAG = "LevcanSettingsPage";

        public LevcanSettingsPage()
        {
            InitializeComponent();
            // The same view model instance backs the XAML bindings, is filled by read replies and
            // is encoded by the write button.
            BindingContext = _vm = new LevcanBasicSettingsViewModel();


        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Log.Debug(TAG + " OnAppearing");

            // Handlers are registered on each appearance and removed on disappearing, so replies
            // are handled only while the page is shown.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }
        private void SubscribeToMessages()
        {
            IMessengerExtensions.Register<ByteArrayEventMessage>(WeakReferenceMessenger.Default, this, async (r, message) =>
            {
                if (message.Event == "LevcanBasicSettingsRead" || message.Event == "LevcanBasicSettingsWrite")
                    Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");

                switch (message.Event)
                {
                    case "LevcanBasicSettingsRead":
                    {
                        // The second argument is passed through to FrameHelper.CheckCRC16
                        // unchanged; a failed check turns the notice into a failure.
                        bool res = FrameHelper.CheckCRC16(message.ReadBytes, 2);

                        Util.ToastResult(message.Event, res, 2500);

                        // The payload is parsed only when the CRC check passes.
                        if (res)
                            _vm.FromBinaryData(message.ReadBytes);
                        break;
                    }

                    case "LevcanBasicSettingsWrite":
                    {
                        // A write counts as successful only when the reply's first byte is zero; a
                        // reply starting 00 shows success and 01 shows failure.
                        bool ok = message.ReadBytes[0] == 0;
                        Util.ToastResult(message.Event, ok, 2500);
                        Util.sendInfoLogMessage(TAG + " write response: " + Util.BytesToHexString(message.ReadBytes));

                        break;
                    }

                    case "UnsubscribeInBackground":
                    {
                        // Replies stop being handled from here until OnAppearing subscribes again.
                        MessagingCenterHelper.Unsubscribe(TAG, this);
                        break;
                    }
                }
            });
        }
        protected void ReadButton_Pressed(object sender, System.EventArgs e)
        {
            Util.sendInfoLogMessage(TAG + "ReadOnce");
            // The reply comes back later as a "LevcanBasicSettingsRead" message, handled in
            // SubscribeToMessages.
            MessageService.SendOnce(Request.LevcanBasicSettingsRead);
        }
        protected void WriteButton_Pressed(object sender, System.EventArgs e)
        {
            MessageService.SendOnce(Request.LevcanBasicSettingsWrite, _vm.GetBinaryFrame());
        }

    }


}
