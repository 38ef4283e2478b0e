/*
 * Lets the user turn on, turn off or manage a password lock and shows only the buttons that match
 * its current state. When the page appears it checks firmware support and sends a password read.
 * The reply comes back through the messenger and fills LockPassword, reloads the cached display
 * settings and raises change notifications so the computed button properties update. Activate and
 * manage both open UnlockPasswordPage with the same LockPassword instance. Deactivate asks for
 * confirmation, writes the password and resets the immobilizer through the display settings page's
 * view model. Every write reply triggers a new read, so the buttons follow the device.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Languages;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views.AdvancedSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnlockPasswordEnablePage : ContentPage
    {
        private static string TAG = nameof(UnlockPasswordEnablePage);
        private readonly Guid TAG_ID = Guid.NewGuid();
        
        /// <summary>
        /// One instance for the page's lifetime. Each read overwrites it in place, and
        /// UnlockPasswordPage receives this same object.
        /// </summary>
        private PasswordLockModel LockPassword = new PasswordLockModel();

        /// <summary>
        /// Stays false until the first read reply arrives, so all three buttons stay hidden until
        /// then.
        /// </summary>
        private bool _initialPasswordReadComplete;

        public bool IsActivateButtonVisible
        {
            // Once the read is done, exactly one of the activate and deactivate buttons is
            // visible.
            get { return _initialPasswordReadComplete && !IsDeactivateButtonVisible; }
        }

        public bool IsDeactivateButtonVisible
        {
            // Needs both the password flag from the read and an immobilizer value of 1 in the
            // cached display settings.
            get { return _initialPasswordReadComplete && LockPassword.IsPasswordEnabled && _lastDisplaySettings.Immobilizer == 1; }
        }

        public bool IsManageButtonVisible
        {
            get { return IsDeactivateButtonVisible; }
        }

        public System.Windows.Input.ICommand ActivatePasswordCommand
        {
            get
            {
                // Each get builds a new Command. Activate and manage run the same handler.
                return new Command(OpenManagePasswordPage);
            }
        }

        public System.Windows.Input.ICommand DeactivatePasswordCommand
        {
            get
            {
                return new Command(DeactivatePassword);
            }
        }

        public System.Windows.Input.ICommand ManagePasswordCommand
        {
            get
            {
                return new Command(OpenManagePasswordPage);
            }
        }
        
        private void OpenManagePasswordPage(object obj)
        {
            Navigation.PushAsync(new UnlockPasswordPage(LockPassword));
        }

        private async void DeactivatePassword(object obj)
        {
            var shouldContinue = await UserDialogs.Instance.ConfirmAsync(
                AppResources.PasswordRemoveLockConfirmationText,
                AppResources.PasswordRemoveLockConfirmationTitle,
                AppResources.PopupYesContinueAction,
                AppResources.PopupCancelAction);
            if (!shouldContinue)
            {
                return;
            }
            // The combination is set to four 0xff bytes and sent in one write. The write reply is
            // handled in HandleMessage, which reads the password again.
            LockPassword.Combination = new byte[] { 0xff, 0xff, 0xff, 0xff };
            Util.SendRequestOnce(Request.UnlockPasswordWrite, LockPassword.ToBinaryFrame());

            if (FirmwareVersionUtils.IsFeatureCompatible("DisplaySettingsFirmware"))
            {
                var displayWriteReq = Request.DisplaySettingsId29V01Write;
            }
            else
            {
                var displayWriteReq = Request.DisplaySettingsId05V01Write;
            }
            // Selects the first immobilizer entry, writes the display settings, then reads them
            // back. This goes through DisplaySettingsPage.PersistentPage, so that page must
            // already exist.
            DisplaySettingsPage.PersistentPage._viewModel.SelectedImmobilizer = Defs.ImmobilizerEntries[0];
            DisplaySettingsPage.PersistentPage._viewModel.sendWriteSettings();
            DisplaySettingsPage.PersistentPage._viewModel.ExecuteReadBtnCommand();
        }

        /// <summary>
        /// This is read from the cache when the page is built and again on each password read on
        /// this page. If the extractor yields null, the defaults are used.
        /// </summary>
        public DisplaySettingsFrameModel _lastDisplaySettings = new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS), 2).DisplaySettings
                                                           ?? Defs.DisplaySettingsDefault;

        /// <summary>
        /// Binding to the page itself lets the XAML read the visibility and command properties
        /// defined here.
        /// </summary>
        public UnlockPasswordEnablePage()
        {
            InitializeComponent();
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registration happens on every appearing and is removed in OnDisappearing, so replies
            // are handled only while the page is shown.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
            if (!FirmwareVersionUtils.IsFeatureCompatible("PasswordUnlock"))
            {
                string alertBody = string.Format("This feature requires minimum firmware version {0}", FirmwareVersionUtils.GetMinimumVersion("PasswordUnlock"));
                // No read is sent on this path, so the buttons stay hidden.
                DisplayAlert(AppResources.PopupAlertTitle, alertBody, AppResources.PopupOkAction);
            }
            else
            {
                MessageService.SendOnce(new RequestModel[] {Request.UnlockPasswordRead});
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, HandleMessage);
        }

        private void HandleMessage(object r, ByteArrayEventMessage message)
        {
            switch(message.Event)
            {
               case "UnlockPasswordRead":
                    Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                    Util.ToastResult(message.Event, true);
                    // The first two bytes of the payload are skipped before the password frame is
                    // parsed.
                    LockPassword.FromBinaryFrame(message.ReadBytes.Skip(2).ToArray());
                    // Reloads the cache so the immobilizer check sees display settings read after
                    // the page was built.
                    _lastDisplaySettings = new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS), 2).DisplaySettings
                                           ?? Defs.DisplaySettingsDefault;
                    _initialPasswordReadComplete = true;
                    // These properties are computed rather than stored, so bindings only update
                    // when notified here.
                    OnPropertyChanged(nameof(IsActivateButtonVisible));
                    OnPropertyChanged(nameof(IsDeactivateButtonVisible));
                    OnPropertyChanged(nameof(IsManageButtonVisible));
                    break;
               case "UnlockPasswordWrite":
                    Util.ToastResult(message.Event, message.IsValidWrite);
                    // Sends a read after every write reply, whether or not the write succeeded, so
                    // the visible buttons show the device's actual state.
                    MessageService.SendOnce(new RequestModel[] { Request.UnlockPasswordRead });
                    break;
            }
        }

    }
}
