using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Utils;

namespace SydeLio.Droid.Services
{
    /// <summary>
    /// Keeps the app, and so the trip's location tracking and the background tasks, running while
    /// it is in the background and a bike is connected. A foreground service must show a
    /// notification: tapping it returns to MainActivity, its Close action closes the app.
    /// </summary>
    [Service(Name = "sydelio.droid.services.LocationForegroundService", Exported = false, ForegroundServiceType = ForegroundService.TypeLocation)]
    public class LocationForegroundService : Service
    {
        const string TAG = nameof(LocationForegroundService);
        const int NOTIFICATION_ID = 1001;
        const string CHANNEL_ID = "location_tracking";
        const string ACTION_CLOSE_APP = "SydeLio.action.CLOSE_APP";

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent?.Action == ACTION_CLOSE_APP)
            {
                Util.sendInfoLogMessage($"{TAG} close app");
                WeakReferenceMessenger.Default.Send("CloseAppFromNotification");
                return StartCommandResult.NotSticky;
            }
            if (intent?.Action == Constants.ACTION_STOP_SERVICE)
            {
                StopForeground(StopForegroundFlags.Remove);
                StopSelf();
                return StartCommandResult.NotSticky;
            }
            StartForeground(NOTIFICATION_ID, BuildNotification());
            Util.sendInfoLogMessage($"{TAG} started");
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            // StopService does not deliver ACTION_STOP_SERVICE, so the notification goes here.
            StopForeground(StopForegroundFlags.Remove);
            Util.sendInfoLogMessage($"{TAG} destroyed");
            base.OnDestroy();
        }

        private Notification BuildNotification()
        {
            var manager = (NotificationManager)GetSystemService(NotificationService);
            manager.CreateNotificationChannel(new NotificationChannel(CHANNEL_ID, "Location tracking", NotificationImportance.Low));

            // has_service_been_started tells MainActivity.OnNewIntent that this is a return, not a first launch.
            var openIntent = new Intent(this, typeof(MainActivity)).PutExtra("has_service_been_started", true);
            var closeIntent = new Intent(this, typeof(LocationForegroundService)).SetAction(ACTION_CLOSE_APP);
            var flags = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;

            return new Notification.Builder(this, CHANNEL_ID)
                .SetContentTitle(Xamarin.Essentials.AppInfo.Name)
                .SetContentText("Connected to the bike, recording in the background")
                .SetSmallIcon(Resource.Mipmap.ic_launcher_sydelio)
                .SetOngoing(true)
                .SetContentIntent(PendingIntent.GetActivity(this, 0, openIntent, flags))
                .AddAction(new Notification.Action(0, "Close", PendingIntent.GetService(this, 1, closeIntent, flags)))
                .Build();
        }
    }
}
