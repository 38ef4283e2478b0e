using System;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Texts;
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EggProtocolSettingsPage : ContentPage
    {
        private static string TAG = typeof(EggProtocolSettingsPage).Name;
        
        private EggProtocolSettingsViewModel viewModel;
        /// <summary>
        /// A per-instance id tells apart the log lines from different page instances.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();
        public EggProtocolSettingsPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new EggProtocolSettingsViewModel(this);
        }
        
        protected override void OnAppearing() 
        {
            base.OnAppearing();
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void SubscribeToMessages()
        {
            Log.Debug($"{TAG} SubscribeToMessages {TAG_ID}");
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                // Only the five settings events are logged with their payload; other events reach
                // the switch without logging.
                if (message.Event == "EggProtocolSettingsRoadRead"
                    || message.Event == "EggProtocolSettingsOffRoadRead"
                    || message.Event == "EggProtocolSettingsInit"
                    || message.Event == "EggProtocolSettingsRoadWrite"
                    || message.Event == "EggProtocolSettingsOffRoadWrite")
                {
                    Log.Debug(
                        $"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                }
                switch (message.Event)
                {
                    case "EggProtocolSettingsRoadRead":
                    {
                        var road = viewModel.ExtractFromRead(message, DBKey.SYDELIO_SETTINGS_ROAD);
                        // A null result keeps the values already shown instead of clearing them.
                        if (road != null)
                            viewModel.Road = road;
                        break;
                    }
                    case "EggProtocolSettingsOffRoadRead":
                    {
                        var offRoad = viewModel.ExtractFromRead(message, DBKey.SYDELIO_SETTINGS_OFFROAD);
                        if (offRoad != null)
                            viewModel.OffRoad = offRoad;
                        break;
                    }
                    // Initialization returns a single settings set. It is shown for both modes,
                    // and the same raw bytes are stored under both keys, so both modes start from
                    // identical values.
                    case "EggProtocolSettingsInit":
                    {
                        var road = viewModel.ExtractFromRead(message, DBKey.SYDELIO_SETTINGS_ROAD);
                        // A null extraction leaves the displayed values and the stored settings
                        // unchanged.
                        if (road != null)
                        {
                            viewModel.Road = road;
                            viewModel.OffRoad = road;
                            DBCache.SaveSettings(DBKey.SYDELIO_SETTINGS_ROAD, message.ReadBytes);
                            DBCache.SaveSettings(DBKey.SYDELIO_SETTINGS_OFFROAD, message.ReadBytes);
                        }
                        break;
                    }
                    case "EggProtocolSettingsRoadWrite":
                        // The confirmation is checked against the values currently bound for this
                        // mode, so edits made before it arrives are what gets compared and saved.
                        viewModel.WriteConfirmationReceived(message, viewModel.Road, DBKey.SYDELIO_SETTINGS_ROAD);
                        break;
                    case "EggProtocolSettingsOffRoadWrite":
                        viewModel.WriteConfirmationReceived(message, viewModel.OffRoad, DBKey.SYDELIO_SETTINGS_OFFROAD);
                        break;
                    // This lets the page drop its registration while in the background, without
                    // waiting for OnDisappearing.
                    case "UnsubscribeInBackground":
                        UnsubscribeToMessages();
                        break;
                    default:
                        break;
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
