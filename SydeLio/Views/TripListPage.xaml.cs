using SydeLio.State;
using SydeLio.ViewModels;
using System;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microcharts;
using SkiaSharp;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.Utils;

namespace SydeLio.Views
{
    public partial class TripListPage : ContentPage
    {
        /// <summary>
        /// Per-instance id, so log lines from different page instances can be told apart; TAG is
        /// shared by all instances.
        /// </summary>
        Guid TAG_ID = Guid.NewGuid();
        private static string TAG = typeof(TripListPage).Name;

        string ImportRideBtnLabel = "Import Ride";

        TripListViewModel viewModel;

        public TripListPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new TripListViewModel(Navigation);

            // Registration goes through the helper under TAG, and UnsubscribeToMessages releases
            // it with the same TAG.
            MessagingCenterHelper.Subscribe(TAG, new Action(SubscribeToMessages));

            Log.Debug(string.Format("{0} created {1}", TAG, TAG_ID), "", "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.isDebugMode || AppState.Instance.CurrentUser.CanImportRide)
            {
                // Inserting only when the first item isn't already the import button keeps
                // repeated appearances from adding duplicates. An empty toolbar gets no button;
                // the XAML always supplies two items.
                if (ToolbarItems.Count > 0 && ToolbarItems[0].Text != ImportRideBtnLabel)
                {
                    ToolbarItems.Insert(0, new ToolbarItem
                    {
                        Text = ImportRideBtnLabel,
                        Command = viewModel.ImportRideCsvCommand,
                        IconImageSource = new FontImageSource
                        {
                            FontFamily = "MaterialDesignIcons",
                            Glyph = "\uDB82\uDE4E",
                            Size = (double)Application.Current.Resources["SizeToolbarMaterialIcons"]
                        }
                    });
                }
            }

            // Loads only when the list is empty, so returning to the page keeps the existing items
            // and scroll offset. Pull-to-refresh reloads explicitly.
            if (viewModel.Items.Count == 0)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }

        }

        void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                // The first switch only logs. The second stores the stats with a label telling
                // automatic reads from manual ones. Other events are ignored.
                switch (message.Event)
                {
                    case "DisplayStatsReadAuto":
                    case "DisplayStatsReadManual":
                        Log.Debug(String.Format("{0} Received {1} message with payload {2} {3}", 
                            TAG,
                            message.Event, 
                            message.ReadBytes.BytesToHexString(), 
                            TAG_ID
                            ), "", "");
                        break;
                }
                switch (message.Event)
                {
                    case "DisplayStatsReadAuto":
                        viewModel.InsertDisplayStats(message, "Display A");
                        break;
                    case "DisplayStatsReadManual":
                        viewModel.InsertDisplayStats(message, "Display M");
                        break;
                }
            });

            WeakReferenceMessenger.Default.Register<TripListItemMessage>(this, (r, message) =>
            {
                // Any other event name is ignored.
                if (message.Event == "NewTripStarted")
                {
                    Log.Debug(String.Format("{0} Received {1} {2}", TAG, "NewTripStarted", TAG_ID), "", "");
                    viewModel.AddTrip(message.TripListItem);
                }
                else if (message.Event == "UpdateTripList")
                {
                    viewModel.UpdateTrip(message.TripListItem);
                }
            });

            // Any string message reaches this handler; only "UnsubscribeInBackground" acts.
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                if (m == "UnsubscribeInBackground")
                {
                    UnsubscribeToMessages();
                }
            });

        }

        void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug(String.Format("{0} Unsubscribed from messages {1}", TAG, TAG_ID), "", "");

        }

    }
}
