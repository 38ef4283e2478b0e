/*
 * A page that shows basic motor settings for a CAN motor, built on a view model that comes either
 * empty or from a saved settings profile. While the page is visible it listens for connection
 * events and byte replies. When the view model is editable, it asks for the motor version, the
 * unknown frames and the basic settings. Each reply first raises a pass or fail toast, from a
 * CRC16 check or a length check, and is then passed to the matching view model handler. It stops
 * listening when it disappears or when a background-unsubscribe event arrives.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Models;
using SydeLio.Helpers;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Requests;
using SydeLio.Controls;
using SydeLio.Messages;

namespace SydeLio.Views
{
    public partial class CANBafangMotorBasicPage : ContentPage, IDisplayWriteModelGenerator
    {
        /// <summary>
        /// Both constructors create this view model and set it as the binding context, and every
        /// message handler below writes its results into it.
        /// </summary>
        private CANBafangViewModel _vm;
        private const string TAG = nameof(CANBafangMotorBasicPage);

        /// <summary>
        /// Both constructors call this first, so the XAML controls and the localized title are in
        /// place before a view model is attached.
        /// </summary>
        public void Init()
        {
            InitializeComponent();
            Title = LocalizationResourceManager.Instance["BAFANG_BASIC_TITLE"];
        }

        public CANBafangMotorBasicPage()
        {
            Init();
            _vm = new CANBafangViewModel();
            BindingContext = _vm;
        }

        /// <summary>
        /// Builds the view model from a saved profile, not a fresh one; its IsEditable then decides
        /// whether OnAppearing sends the read requests.
        /// </summary>
        public CANBafangMotorBasicPage(SettingProfileListModel profile)
        {
            Init();
            _vm = new CANBafangViewModel(profile);
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
            // A view model that is not editable sends no read requests, so the page shows only
            // what the view model already holds.
            if(_vm.IsEditable)
            {
                // On page load, read the motor version and basic settings when they can be edited.
                MessageService.SendOnce(Request.CANBafangMotorVersionRead);
                MessageService.SendOnce(Request.CANBafangUnknownFramesRead);
                MessageService.SendOnce(Request.CANBafangBasicSettingsRead);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This pairs with the subscription in OnAppearing, so replies are not handled while
            // the page is hidden.
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        /// <summary>
        /// Each page instance gets its own id, which is added to the log lines so that messages
        /// handled by different instances can be told apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        private void SubscribeToMessages()
        {
            Log.Debug($"{TAG} SubscribeToMessages {TAG_ID}");

            // Subscribe to Bluetooth connection messages.
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                switch (m)
                {
                    case MessageEvents.BleConnectionLost:
                        Log.Debug($"{TAG} Received {m} message");
                        _vm.ConnectionLost();
                        break;

                    // Drops the subscriptions through the same helper that OnDisappearing uses.
                    case MessageEvents.UnsubscribeInBackground:
                        Log.Debug($"{TAG} Received {m} message");
                        UnsubscribeToMessages();
                        break;
                }
            });

            // Subscribe to handle received bytes.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, m) =>
            {
                // The first switch only shows the result toast, and the second one hands the bytes
                // to the view model, so the toast is raised before the view model changes.
                switch (m.Event)
                {
                    case MessageEvents.CANBafangMotorVersionRead:
                    case MessageEvents.CANBafangBasicSettingsRead:
                    case MessageEvents.CANBafangBasicSettingsWrite:
                    case MessageEvents.CANBafangUnknownFramesRead:
                        {
                            Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                            // The toast reports success only when the CRC16 check on the reply
                            // passes.
                            Util.ToastResult(m.Event, Utils.FrameHelpers.FrameHelper.CheckCRC16(m.ReadBytes, 2), 2500);
                        }
                        break;

                    case MessageEvents.RawCANBafangRead:
                        {
                            Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                            Util.ToastResult(m.Event, m.ReadBytes.Length == 64, 2500);  // Confirms that the raw 64 bytes were read
                        }
                        break;

                    case MessageEvents.RawCANBafangWrite:
                        Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                        // A write counts as a success only when the reply carries no bytes.
                        Util.ToastResult(m.Event, m.ReadBytes.Length == 0, 2500);
                        break;
                }

                switch (m.Event)
                {
                    case MessageEvents.CANBafangMotorVersionRead:
                        // Start process: SendOnce(Request.CANBafangMotorVersionRead) -> ReceiveMotorVersion(byte[]) -> Update VM -> UI Refreshed
                        _vm.ReceiveMotorVersion(m.ReadBytes);
                        break;

                    case MessageEvents.CANBafangUnknownFramesRead:
                        // Start process: SendOnce(Request.CANBafangUnknownFramesRead) -> ReceiveUnknownFrames(byte[]) -> Update VM -> UI Refreshed
                        _vm.ReceiveUnknownFrames(m.ReadBytes);
                        break;

                    case MessageEvents.CANBafangBasicSettingsRead:
                        // Start process: SendOnce(Request.CANBafangBasicSettingsRead) -> ReceiveBasicSettings(byte[]) -> Update VM -> UI Refreshed
                        _vm.ReceiveBasicSettings(m.ReadBytes);
                        break;

                    case MessageEvents.RawCANBafangRead:
                        // The raw reply reaches the view model even when the 64-byte length check
                        // above has shown a failure toast.
                        _vm.Receive6011Data(m.ReadBytes);
                        break;

                    case MessageEvents.RawCANBafangWrite:
                        // Notify VM of complete write.
                        _vm.Raw6011WriteComplete();
                        break;
                }
            });
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }


        /// <summary>
        /// An empty array means this page adds no write requests to the display-write generation.
        /// </summary>
        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[] { };
        }

        /// <summary>
        /// An empty dictionary means no reply frames are expected from this page.
        /// </summary>
        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            return new Dictionary<RequestModel, byte[]>();
        }
    }
}
