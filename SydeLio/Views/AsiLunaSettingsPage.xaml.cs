using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Helpers;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class AsiLunaSettingsPage : ContentPage, IDisplayWriteModelGenerator
    {
        AsiLunaSettingsViewModel viewModel;
        private static string TAG = "AsiLunaSettingsPage";
        /// <summary>
        /// TAG is shared by every instance, so this ID tells pages apart in the logs.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        public AsiLunaSettingsPage()
        {
            InitializeComponent();

            var lunaRoad = DBCache.Get(Utils.Texts.DBKey.ASI_LUNA_SETTINGS_ROAD);
            var lunaOffRoad = DBCache.Get(Utils.Texts.DBKey.ASI_LUNA_SETTINGS_OFFROAD);

            // Cached values are used only when both modes are cached; if either is missing, both
            // modes fall back to defaults so the two never mix.
            if (lunaRoad == null || lunaOffRoad == null)
                viewModel = new AsiLunaSettingsViewModel(AsiDefinitions.LunaRoadDefault, AsiDefinitions.LunaOffRoadDefault);
            else
                viewModel = new AsiLunaSettingsViewModel(lunaRoad, lunaOffRoad, 0);

            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Messages are handled only while the page is visible.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        /// <summary>
        /// Shows values taken from extractors without touching the cache; IsEditable false hides
        /// the Read and Write buttons.
        /// </summary>
        public AsiLunaSettingsPage(AsiLunaSettingsExtractor road, AsiLunaSettingsExtractor offRoad)
        {
            InitializeComponent();

            viewModel = new AsiLunaSettingsViewModel(road.Extract, offRoad.Extract);
            viewModel.IsEditable = false;

            BindingContext = viewModel;
        }

        /// <summary>
        /// Both frames come from the values shown at call time, road first, then off-road.
        /// </summary>
        public RequestModel[] GetDisplayWriteModels()
        {
            return new RequestModel[] {
                RequestHelper.CloneRequest(Request.AsiLunaSettingsRoadWrite, viewModel.getDataFrame(viewModel.Road), false),
                RequestHelper.CloneRequest(Request.AsiLunaSettingsOffRoadWrite, viewModel.getDataFrame(viewModel.OffRoad), false)
            };
        }

        /// <summary>
        /// Keyed by the read requests but built from the current values, so a read-back is matched
        /// against what was just written.
        /// </summary>
        public Dictionary<RequestModel, byte[]> GetExpectedFrames()
        {
            return new Dictionary<RequestModel, byte[]>
            {
                { Request.AsiLunaSettingsRoadRead, viewModel.getDataFrame(viewModel.Road) },
                { Request.AsiLunaSettingsOffRoadRead, viewModel.getDataFrame(viewModel.OffRoad) },
            };
        }

        void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, message) =>
            {
                switch (message.Event)
                {
                    case Events.AsiLunaSettingsRoadRead:
                    case Events.AsiLunaSettingsOffRoadRead:
                    case Events.AsiLunaSettingsRoadWrite:
                    case Events.AsiLunaSettingsOffRoadWrite:
                        Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                        break;
                }

                // The first switch only logs; this one acts on the same events.
                switch (message.Event)
                {
                    case Events.AsiLunaSettingsRoadRead:
                        var r1 = viewModel.ExtractFromRead(message, Utils.Texts.DBKey.ASI_LUNA_SETTINGS_ROAD);
                        // A null result leaves the current road values in place.
                        if (r1 == null)
                            break;
                        viewModel.Road = r1;
                        break;

                    case Events.AsiLunaSettingsOffRoadRead:
                        var r2 = viewModel.ExtractFromRead(message, Utils.Texts.DBKey.ASI_LUNA_SETTINGS_OFFROAD);
                        // A null result leaves the current off-road values in place.
                        if (r2 == null)
                            break;
                        viewModel.OffRoad = r2;
                        break;

                    case Events.AsiLunaSettingsRoadWrite:
                        viewModel.WriteConfirmationReceived(message, viewModel.Road, Utils.Texts.DBKey.ASI_LUNA_SETTINGS_ROAD);
                        break;

                    case Events.AsiLunaSettingsOffRoadWrite:
                        viewModel.WriteConfirmationReceived(message, viewModel.OffRoad, Utils.Texts.DBKey.ASI_LUNA_SETTINGS_OFFROAD);
                        break;

                    case Events.UnsubscribeInBackground:
                        UnsubscribeToMessages();
                        break;
                }
            });
        }

        void UnsubscribeToMessages() {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
    }
}
