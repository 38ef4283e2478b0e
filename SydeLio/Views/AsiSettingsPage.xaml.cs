using SydeLio.Controls;
using SydeLio.Messages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using Xamarin.CommunityToolkit.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Utils.Definitions;
using SydeLio.ViewModels;
using Xamarin.Forms;
using Acr.UserDialogs;
using System;
using static SydeLio.Controls.SettingControlButtonPanel;
using System.Linq;
using SydeLio.ModelsApi;
using Xamarin.CommunityToolkit.Effects;

namespace SydeLio.Views
{
    public partial class AsiSettingsPage : ContentPage, IDisplayWriteModelGenerator, ISettingActionButtons
    {
        public bool IsShowingProfile;
        private Guid TAG_ID = Guid.NewGuid();
        private static string TAG = "AsiSettingsPage";
        private static bool isVerifyingWrite = false;
        private static bool verifiedRoad = false;
        private static bool verifiedOffRoad = false;
        private AsiSettingsViewModel viewModel;

        private SettingBytes _roadBytes;
        private SettingBytes _offRoadBytes;

        public AsiSettingsPage()
        {
            InitializeComponent();

            // Added in code after InitializeComponent because Container only exists once the XAML
            // is loaded.
            Container.Children.Add(new SettingControlButtonPanel(SettingControlType.ReadWrite, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));

            LoadFromSettings();
        }

        private void LoadFromSettings()
        {
            if (IsShowingProfile)
            {
                Log.Debug($"{TAG} LoadFromSettings not possible, is showing profile");
                return;
            }

            var roadBytes = Utils.DBCaches.DBCache.Get(Utils.Texts.DBKey.ASI_SETTINGS_ROAD);
            var offRoadBytes = Utils.DBCaches.DBCache.Get(Utils.Texts.DBKey.ASI_SETTINGS_OFFROAD);
            // Both modes must be cached to use the cache. If either is missing, both fall back to
            // defaults, so cached and default values are never mixed.
            if (roadBytes == null || offRoadBytes == null)
            {
                Log.Debug($"{TAG} Creating with default settings");
                viewModel = new AsiSettingsViewModel(Navigation, AsiDefinitions.RoadDefault, AsiDefinitions.OffRoadDefault);
            }
            else
            {
                Log.Debug($"{TAG} Creating with DB settings");
                viewModel = new AsiSettingsViewModel(Navigation, roadBytes, offRoadBytes);
            }
            BindingContext = viewModel;
        }

        public AsiSettingsPage(SettingBytes road, SettingBytes offroad)
        {
            // Set before anything else so LoadFromSettings, which also runs from OnAppearing,
            // never overwrites the profile being shown.
            IsShowingProfile = true;

            _roadBytes = road;
            _offRoadBytes = offroad;

            InitializeComponent();
            // Profile values are stored as hex strings and decoded to bytes here. The page is
            // read-only and gets no button panel from this constructor; SetPageActions can add
            // one.
            viewModel = new AsiSettingsViewModel(Navigation, road.value.HexBytes(), offroad.value.HexBytes());
            viewModel.IsEditable = false;
            BindingContext = viewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads from the cache on every appearance, replacing the view model and binding
            // context, so edits not yet written are dropped. In profile mode this returns early
            // and the profile values stay.
            LoadFromSettings();

            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenterHelper.Unsubscribe(TAG, this);
        }
        private void ReadButton_Pressed()
        {
            Util.sendInfoLogMessage($"{TAG}ReadOnce");
            // Clone gives each send its own request instead of the shared template.
            MessageService.SendOnce(Request.AsiSettingsRoadRead.Clone(), Request.AsiSettingsOffRoadRead.Clone());
        }

        private async void WriteButton_Pressed()
        {
            Util.sendInfoLogMessage($"{TAG}WriteOnce");

            // Nothing is sent while any field is invalid.
            if (!viewModel.ValidInputs)
            {
                await DisplayAlert(LocalizationResourceManager.Instance["PopupErrorTitle"], LocalizationResourceManager.Instance["PopupInvalidInputs"], LocalizationResourceManager.Instance["PopupOkAction"]);
                return;
            }

            // Cancelling this warning aborts both writes, not just the one whose field weakening
            // triggered it.
            if(viewModel.ShowFieldWeakeningWarning())
            {
                if(!await UserDialogs.Instance.ConfirmAsync(LocalizationResourceManager.Instance["PopupASIFieldWeakeningWarning"], LocalizationResourceManager.Instance["PopupWarningTitle"], LocalizationResourceManager.Instance["PopupOkAction"], LocalizationResourceManager.Instance["PopupCancelAction"]))
                {
                    return;
                }
            }

            // Road and off-road go out as separate requests. Each is confirmed by its own write
            // event, so one can succeed while the other fails.
            MessageService.SendOnce(viewModel.GetRoadWriteRequest());
            MessageService.SendOnce(viewModel.GetOffRoadWriteRequest());
        }

        private async void UploadButton_Pressed()
        {
            // Uploads the exact frames a write would send, CRC included, as hex. They are built
            // from the values currently on screen, not from what the bike last reported.
            _roadBytes.value = viewModel.GetRoadWriteRequest().CommandCRC.HexStr();
            _offRoadBytes.value = viewModel.GetOffRoadWriteRequest().CommandCRC.HexStr();
            await SelreVioApi.UpdateSettingBytes(new System.Collections.Generic.List<SettingBytes> { _roadBytes, _offRoadBytes });
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                // Only the four settings events are logged. Other events on this messenger fall
                // through the switch and are ignored.
                if (message.Event == "AsiSettingsRoadRead" ||
                    message.Event == "AsiSettingsOffRoadRead" ||
                    message.Event == "AsiSettingsRoadWrite" ||
                    message.Event == "AsiSettingsOffRoadWrite")
                {
                    Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                }

                switch (message.Event)
                {
                    case "AsiSettingsRoadRead":
                        {
                            var extractor = new AsiSettingsExtractor(message.ReadBytes, 2);
                            Util.ToastResult(message.Event, extractor.IsValid);
                            if (extractor.IsValid)
                            {
                                var model = extractor.Extract;
                                viewModel.Road = new AsiSettingsModeViewModel(model);
                                // Only a valid extract replaces the mode and is cached. An invalid
                                // reply just shows the failure toast.
                                viewModel.StoreSettingsRoad();
                            }
                            break;
                        }
                    case "AsiSettingsOffRoadRead":
                        {
                            var extractor = new AsiSettingsExtractor(message.ReadBytes, 2);
                            Util.ToastResult(message.Event, extractor.IsValid);
                            if (extractor.IsValid)
                            {
                                var model = extractor.Extract;
                                viewModel.OffRoad = new AsiSettingsModeViewModel(model);
                                viewModel.StoreSettingsOffRoad();
                            }

                            break;
                        }

                    case "AsiSettingsRoadWrite":
                        {
                            var result = message.IsValidWrite;
                            Util.ToastResult(message.Event, result);
                            Util.sendInfoLogMessage(message.Event + " response: " + message.ReadBytes.HexStr());
                            // The cache is only updated after the controller confirms the write. A
                            // failed write leaves the cache unchanged and the two modes can then
                            // disagree with it.
                            if (result)
                            {
                                viewModel.StoreSettingsRoad();
                            }

                            break;
                        }

                    case "AsiSettingsOffRoadWrite":
                        {
                            var result = message.IsValidWrite;
                            Util.ToastResult(message.Event, result);
                            Util.sendInfoLogMessage(message.Event + " response: " + message.ReadBytes.HexStr());
                            if (result)
                            {
                                viewModel.StoreSettingsOffRoad();
                            }
                            break;
                        }

                    // Stops handling settings replies while the app is in the background.
                    // OnAppearing subscribes again.
                    case "UnsubscribeInBackground":
                        {
                            UnsubscribeToMessages();
                            break;
                        }
                }
            });
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }

        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[] { viewModel.GetRoadWriteRequest(), viewModel.GetOffRoadWriteRequest() };
        }

        /// <summary>
        /// Keyed by the read requests, so a later read-back can be compared against the frames
        /// these values would produce.
        /// </summary>
        public System.Collections.Generic.Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            return new System.Collections.Generic.Dictionary<RequestModel, byte[]>
            {
                { Request.AsiSettingsRoadRead.Clone(), viewModel.getDataFrame(viewModel.Road) },
                { Request.AsiSettingsOffRoadRead.Clone(), viewModel.getDataFrame(viewModel.OffRoad) },
            };
        }

        public void SetPageActions(SettingControlButtonPanel.SettingControlType type)
        {
            Container.Children.Add(new SettingControlButtonPanel(type, ReadButton_Pressed, WriteButton_Pressed, UploadButton_Pressed));
        }
    }
}
