using System;

using Xamarin.Forms;
using SydeLio.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Models;
using SydeLio.Utils;
using System.Timers;

namespace SydeLio.Views
{
    public partial class DashboardGarvevoPage : ContentPage
    {
        private static string TAG = "DashboardGarvevoPage";
        private DashboardGarvevoViewModel _dashboardGarvevoViewModel;

        /// <summary>
        /// Tells page instances apart in the log.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        public DashboardGarvevoPage()
        {
            InitializeComponent();
            Title = "DashboardGarvevo";
            _dashboardGarvevoViewModel = new DashboardGarvevoViewModel(Navigation);
            BindingContext = _dashboardGarvevoViewModel;
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Log.Debug("DashboardGarvevo OnAppearing");
            WeakReferenceMessenger.Default.Send("StartProcessLive");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private System.Timers.Timer _timer;
        void ActivateTimerFakeDashboard()
        {
            _timer = new System.Timers.Timer
            {
                Interval = 5000,
            };
            _timer.Elapsed += OnTimedEvent;
            _timer.Enabled = true;
        }
        private void OnTimedEvent(Object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a pool thread every 5 s until disabled.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await _dashboardGarvevoViewModel.AnimateFake();
            });
        }
        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<DashboardModel>(this, (r, msg) =>
            {
                // Dashboard messages can arrive off the UI thread, and the view model drives bound
                // views.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _dashboardGarvevoViewModel.UpdateDashboard(msg);
                });
            });
            WeakReferenceMessenger.Default.Register<String>(this, (r, m) =>
            {
                // This page's own "StartProcessLive" and "StopProcessLive" strings also reach this
                // handler, so only the background message is acted on.
                if(m== "UnsubscribeInBackground")
                {
                    UnsubscribeToMessages();
                }
            });
        }
        public void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug(string.Format("{0} Unsubscribed from messages {1}", TAG, TAG_ID));
        }
        protected override bool OnBackButtonPressed()
        {
            // Stop the live feed before leaving the page.
            WeakReferenceMessenger.Default.Send("StopProcessLive");
            UnsubscribeToMessages();
            return base.OnBackButtonPressed();

        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            this.TranslateTo(0, -300, 200);
            // Wait 0.2 s, the length of the 200 ms slide-up, so the page finishes moving off
            // screen before it is popped. Returning false runs this only once.
            Device.StartTimer(TimeSpan.FromSeconds(0.2), () => {
                WeakReferenceMessenger.Default.Send("StopProcessLive");
                Navigation.PopModalAsync(false);
                UnsubscribeToMessages();
                return false;
            });
        }
    }
}
