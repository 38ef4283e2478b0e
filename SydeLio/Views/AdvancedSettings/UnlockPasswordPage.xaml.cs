/*
 * A Xamarin.Forms page for building, reading and writing a four-step unlock combination made of
 * button codes. Code buttons append to LockPassword.Combination at the _byteToSet cursor, and the
 * write button is enabled only once that cursor reaches 4. A read request goes out through
 * MessageService. Its reply arrives as a ByteArrayEventMessage, which is only handled while the
 * page is visible, and is passed to SetUnlockPassword. Writing also changes and resends the
 * display settings through the shared DisplaySettingsPage instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Requests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views.AdvancedSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnlockPasswordPage : ContentPage
    {
        /// <summary>
        /// Count of filled combination slots, which is also the index of the next slot to fill; it
        /// stays between 0 and 4.
        /// </summary>
        private int _byteToSet;
        private Guid TAG_ID = Guid.NewGuid();
        private static string TAG = "UnlockPasswordPage";
        private PasswordLockModel LockPassword = new PasswordLockModel();

        public string CurrentPassword
        {
            get
            {
                Dictionary<byte, string> mapping = new Dictionary<byte, string>
                {
                    { 0x00, "UP" },
                    { 0x01, "DOWN" },
                    { 0x02, "MODE" },
                    { 0x03, "WALK" },
                    { 0xFF, "_" },
                };
                // Slots at or past the cursor always show "_", whatever byte they hold; filled
                // slots show the button name or "*". Example: cursor 2, combination {0x00, 0x03,
                // 0xFF, 0xFF}, hidden gives "*   *   _   _".
                return string.Join("   ", LockPassword.Combination.Select((byte c, int index) => index >= _byteToSet ? "_" : IsShowPasswordEnabled ? mapping[c] : "*"));
            }
        }

        bool isShowPasswordEnabled;
        public bool IsShowPasswordEnabled
        {
            get => isShowPasswordEnabled;
            set
            {
                isShowPasswordEnabled = value;
                // CurrentPassword is computed from this flag, so the bound text must be told to
                // refresh.
                OnPropertyChanged(nameof(CurrentPassword));
            }
        }

        /// <summary>
        /// Each getter builds a new Command on every access.
        /// </summary>
        public Command ReadPassword => new Command(ExecuteReadPassword);
        public Command WritePassword => new Command(ExecuteWritePassword);
        public Command ResetPassword => new Command(ExecuteResetPassword);
        public Command PasswordCodeUp => new Command(() => ExecuteAddPasswordCode(0x00));
        public Command PasswordCodeDown => new Command(() => ExecuteAddPasswordCode(0x01));
        public Command PasswordCodeMode => new Command(() => ExecuteAddPasswordCode(0x02));
        public Command PasswordCodeWalk => new Command(() => ExecuteAddPasswordCode(0x03));

        /// <summary>
        /// The walk code button is shown only for device names that IsC1Device accepts.
        /// </summary>
        public bool IsWalkButtonVisible => BtDeviceNames.IsC1Device(MySettings.Default.SelectedDevice.DeviceName);

        void ExecuteAddPasswordCode(byte code)
        {
            // Presses after the fourth code are ignored; the user must reset before entering a new
            // combination.
            if (_byteToSet >= 4)
                return;

            LockPassword.Combination[_byteToSet++] = code;

            OnPropertyChanged(nameof(CurrentPassword));
            // The write button's state depends on the cursor, so it is refreshed too.
            OnPropertyChanged(nameof(IsWriteButtonEnabled));
        }

        public void ExecuteReadPassword()
        {
            Log.Debug("Send controller values read", "");
            MessageService.SendOnce(new RequestModel[] { Request.UnlockPasswordRead });
        }

        void ExecuteResetPassword()
        {
            // 255 marks an unset slot and maps to "_".
            LockPassword.Combination = new byte[] { 255, 255, 255, 255 };
            _byteToSet = 0;

            OnPropertyChanged(nameof(CurrentPassword));
            OnPropertyChanged(nameof(IsWriteButtonEnabled));
        }

        public bool IsWriteButtonEnabled => _byteToSet == 4;

        public void ExecuteWritePassword()
        {
            Util.SendRequestOnce(Request.UnlockPasswordWrite, LockPassword.ToBinaryFrame());

            // After sending the combination, immobilizer entry 1 is selected on the display
            // settings view model, those settings are written, and then they are read back.
            DisplaySettingsPage.PersistentPage._viewModel.SelectedImmobilizer = Utils.Definitions.Defs.ImmobilizerEntries[1];
            DisplaySettingsPage.PersistentPage._viewModel.sendWriteSettings();
            DisplaySettingsPage.PersistentPage._viewModel.ExecuteReadBtnCommand();
        }

        public void SetUnlockPassword(byte[] readBytes)
        {
            // The first two reply bytes are dropped before parsing. An enabled password counts as
            // fully entered (cursor 4); otherwise entry restarts at slot 0.
            LockPassword.FromBinaryFrame(readBytes.Skip(2).ToArray());
            _byteToSet = LockPassword.IsPasswordEnabled ? 4 : 0;

            OnPropertyChanged(nameof(CurrentPassword));
            OnPropertyChanged(nameof(IsWriteButtonEnabled));
        }

        public UnlockPasswordPage(PasswordLockModel lockPassword)
        {
            InitializeComponent();

            LockPassword = lockPassword;
            // Same cursor rule as SetUnlockPassword, so a page opened with an existing password
            // can be written without re-entry.
            _byteToSet = LockPassword.IsPasswordEnabled ? 4 : 0;

            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registered on appearing and removed on disappearing, so device replies update only
            // the visible page.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                switch (message.Event)
                {
                    case "UnlockPasswordRead":
                        Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                        Util.ToastResult(message.Event, true, 2500);
                        SetUnlockPassword(message.ReadBytes);
                        break;

                    case "UnlockPasswordWrite":
                        // Write replies report IsValidWrite, while read replies always toast as
                        // successful.
                        Util.ToastResult(message.Event, message.IsValidWrite, 2500);
                        break;
                }
            });
        }
    }
}
