using CommunityToolkit.Mvvm.Messaging;
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using SydeLio.Controls;
using SydeLio.Languages;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using Request = SydeLio.Utils.Requests.Request;
using System.Linq;
using System.Collections.Generic;
using System;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Li2SettingsPage : ContentPage, IDisplayWriteModelGenerator, ISettingActionButtons
    {
        private Li2SettingsViewModel _vm;
        private SettingBytes _settingBytes;
        private static string TAG = "Li2SettingsPage";
        private Guid TAG_ID = Guid.NewGuid();

        public Li2SettingsPage()
        {
            InitializeComponent();
            Container.Children.Add(new SettingControlButtonPanel(SettingControlButtonPanel.SettingControlType.ReadWrite,
                ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));
            BindingContext = _vm = new Li2SettingsViewModel();

            // Shows the last persisted live read until the controller answers a fresh read.
            var persistedLiveRead = DBCache.Get(DBKey.LI2_LIVE_READ);
            if (persistedLiveRead != null)
            {
                _vm.SetLiveModelFromBinary(persistedLiveRead);
            }
        }

        /// <summary>
        /// This constructor adds no button panel; a caller that needs one adds it through
        /// SetPageActions.
        /// </summary>
        public Li2SettingsPage(SettingBytes liveBytes)
        {
            InitializeComponent();
            BindingContext = _vm = new Li2SettingsViewModel();
            _settingBytes = liveBytes;
            _vm.SetLiveModelFromBinary(liveBytes.value.HexBytes());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Log.Debug(TAG+" OnAppearing", "", "", 0);
            // Messages are only handled while the page is visible; OnDisappearing undoes this
            // subscription.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        void ReadButton_Pressed()
        {
            Util.sendInfoLogMessage("" + TAG + "ReadOnce", "ReadButton_Pressed", "/Users/devuser/proj/sydelioxamarin/SydeLio/SydeLio/Views/Li2SettingsPage.xaml.cs", 73);
            MessageService.SendOnce(new[] { Request.Li2LiveRead });
        }

        private bool AreInputsInvalid()
        {
            // Always returns false, so the alert branch in WriteButton_Pressed is never reached.
            return false;
        }

        private async void WriteButton_Pressed()
        {
            if (AreInputsInvalid())
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PopupCheckValuesMessage, AppResources.PopupErrorTitle,
                    AppResources.PopupOkAction);
                return;
            }
            MessageService.SendOnce(Request.Li2LiveWrite, _vm.GetLi2SettingsModel());
        }

        private async void UploadButton_Pressed()
        {
            // _settingBytes is only set by the constructor that takes live bytes; the
            // parameterless constructor leaves it null, so uploading from a page built that way
            // throws here.
            _settingBytes.value = _vm.GetLi2SettingsModel().HexStr();
            await SelreVioApi.UpdateSettingBytes(new List<SettingBytes> { _settingBytes });
        }

        private void SubscribeToMessages()
        {
            IMessengerExtensions.Register<ByteArrayEventMessage>(WeakReferenceMessenger.Default, this, async (r, message) =>
            {
                if (message.Event == "Li2LiveRead" || message.Event == "Li2LiveWrite")
                {
                    Log.Debug($"{TAG} Received {message.Event } message with payload {message.ReadBytes.BytesToHexString()} {TAG_ID}",  "", "", 0);
                }

                switch (message.Event)
                {
                    case "Li2LiveRead":
                        // The first 2 bytes of a read response are a prefix, and the CRC check
                        // covers the frame from that offset; the settings model is built from the
                        // bytes after those 2.
                        bool isContentValid = FrameHelper.CheckCRC16(message.ReadBytes, 2);
                        Util.ToastResult(message.Event, isContentValid);
                        // The model is updated only when the CRC check passes; the toast reports
                        // the result either way.
                        if (isContentValid)
                            _vm.SetLiveModelFromBinary(message.ReadBytes.Skip(2).ToArray());
                        break;
                    case "Li2LiveWrite":
                        // A write response counts as successful only when its first byte is 0.
                        isContentValid = message.ReadBytes[0] == 0;
                        Util.ToastResult(message.Event, isContentValid);
                        Util.sendInfoLogMessage(TAG + " write response: " + message.ReadBytes.BytesToHexString(), "SubscribeToMessages", "/Users/devuser/proj/sydelioxamarin/SydeLio/SydeLio/Views/Li2SettingsPage.xaml.cs", 126);
                        break;
                    // Lets the page drop its subscription while it is still shown, when the app
                    // moves to the background.
                    case "UnsubscribeInBackground":
                        UnsubscribeToMessages();
                        break;
                }
            });
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}", "", "", 0);
        }

        public Dictionary<RequestModel, byte[]> GetExpectedFrames() => _vm.GetExpectedFrames();

        public RequestModel[] GetDisplayWriteModels() => _vm.GetDisplayWriteModels();

        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            // Each call appends another panel to Container, so calling it twice shows two sets of
            // buttons.
            Container.Children.Add(new SettingControlButtonPanel(type,
                ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));
        }
}
}
