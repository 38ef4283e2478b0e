/*
 * Hosts the Xamarin.Forms app on Android and drives its background services from activity
 * lifecycle events. OnCreate initializes the UI libraries, loads App, registers a messenger
 * handler and builds start and stop intents for the location foreground service. Each resume stops
 * the location service, then on a pool thread polls for up to five seconds until the process
 * reports foreground importance before starting three background services through ServiceCommand.
 * Pausing while connected starts the location foreground service if notification permission is
 * granted. Destroy, or a "CloseAppFromNotification" message, unsubscribes, stops the location
 * service and the three services, and finishes the activity.
 */
using SydeLio.IPermissions;
using SydeLio.Utils;
using SydeLio.Droid.Services;
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

using AndroidX.AppCompat.App;

using Xamarin.Essentials;
using WebAuthenticatorCallbackActivity = Xamarin.Essentials.WebAuthenticatorCallbackActivity;

using Forms = Xamarin.Forms.Forms;
using Xamarin.Forms.Platform.Android;

using OxyPlot.Xamarin.Forms.Platform.Android;

using FFImageLoading.Forms.Platform;

using Plugin.CurrentActivity;

using CommunityToolkit.Mvvm.Messaging;
using Android.Runtime;

namespace SydeLio.Droid
{
    /// <summary>
    /// SingleInstance means a relaunch is delivered to OnNewIntent on the existing instance, and
    /// the ConfigurationChanges flags keep rotation from recreating the activity and rerunning
    /// OnCreate.
    /// </summary>
    [Activity(MainLauncher = true, Icon = "@mipmap/ic_launcher_sydelio", RoundIcon = "@mipmap/ic_launcher_sydelio_round",
        Theme = "@style/splashscreen_sydelio",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleInstance)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Used as the DataScheme of the nested callback activity's intent filter below.
        /// </summary>
        const string CALLBACK_SCHEME = "sydelio";
        const string TAG = "MainActivity";

        /// <summary>
        /// Both intents are built in OnCreate and stay null until then; the lifecycle methods and
        /// the message handler reuse them.
        /// </summary>
        private Intent startServiceLocationIntent;
        private Intent stopServiceLocationIntent;

        /// <summary>
        /// Receives browser redirects with the "sydelio" scheme for WebAuthenticator. It is
        /// exported so the browser can start it, and NoHistory keeps it off the back stack.
        /// </summary>
        [Activity(Exported = true, NoHistory = true, LaunchMode = LaunchMode.SingleTop)]
        [IntentFilter(new[] { Intent.ActionView },
            Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
            DataScheme = CALLBACK_SCHEME)]
        public class WebAuthenticationCallbackActivity : WebAuthenticatorCallbackActivity
        {
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials must see the result so permission requests awaited through it can
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Night mode and the main theme are set before base.OnCreate so the content replaces
            // the splash theme from the attribute and always uses light mode.
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
            SetTheme(Resource.Style.MainTheme);
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            Acr.UserDialogs.UserDialogs.Init(this);

            Log.Debug("OnCreate","");

            base.OnCreate(bundle);

            // The flags and the mask are the same four values, so all four are switched on.
            this.Window.SetFlags(WindowManagerFlags.DismissKeyguard | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn | WindowManagerFlags.KeepScreenOn, WindowManagerFlags.DismissKeyguard | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn | WindowManagerFlags.KeepScreenOn);
            // The launch intent goes through the same handling as a relaunch.
            OnNewIntent(Intent);
            CrossCurrentActivity.Current.Init(this.Application);

            Forms.SetFlags("Shapes_Experimental");
            Forms.Init(this, bundle);
            OxyPlot.Xamarin.Forms.Platform.Android.PlotViewRenderer.Init();
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle); // Required for Essentials init
            CachedImageRenderer.Init(true);
            
            // Clears every recipient on the default messenger, so any handlers already registered
            // in this process are dropped before App and SubscribeToMessages register again.
            WeakReferenceMessenger.Default.Reset();

            LoadApplication(new App());

            // UnsubscribeMessages later removes this under the same TAG.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);

            // The two intents differ only in their action; StopService matches by component, so
            // the stop intent stops the service whatever its action.
            startServiceLocationIntent = new Intent(this, typeof(LocationForegroundService));
            startServiceLocationIntent.SetAction(Constants.ACTION_START_SERVICE);
            stopServiceLocationIntent = new Intent(this, typeof(LocationForegroundService));
            stopServiceLocationIntent.SetAction(Constants.ACTION_STOP_SERVICE);

            Log.Debug("OnCreate finish", "");
        }

        protected override void OnStart()
        {
            base.OnStart();
            Log.Debug("OnStart" ,"");
        }

        protected override void OnResume()
        {
            base.OnResume();

            Log.Debug("OnResume","");

            Xamarin.Essentials.Platform.OnResume(null);
            // Ends the foreground location tracking that OnPause may have started, since the app
            // is visible again.
            StopService(stopServiceLocationIntent);

           // Polling runs off the UI thread so the delays below don't block resume.
           Task.Run(() =>
           {
               StartBackgroundServices();
           });
        }

        private async void StartBackgroundServices()
        {
            Log.Debug("Start child thread that spawns bg services");
            // start ProcessConnection service when android has properly re-foregrounded the activity
            ActivityManager activityManager = (ActivityManager)this.GetSystemService(ActivityService);
            // Polls every 20 ms, so about 250 checks fit in the 5000 ms window; on timeout no
            // service is started.
            var startTimer = DateTime.Now;
            while (true)
            {
                // stop waiting if its been 5 seconds
                if (DateTime.Now - startTimer > TimeSpan.FromMilliseconds(5000))
                {
                    Log.Debug("Failed to restart bg processes in time");
                    break;
                }

                if (activityManager.RunningAppProcesses == null)
                {
                    Log.Debug("RunningAppProcesses is null");
                    await Task.Delay(20);
                }
                else if (activityManager.RunningAppProcesses[0].Importance > Importance.Foreground)
                {
                    Log.Debug($"Importance is not foreground: {activityManager.RunningAppProcesses[0].Importance}");
                    await Task.Delay(20);
                }
                else
                {
                    // activity is foregrounded - start all processes
                    Log.Debug("Starting services - foreground state reached");
                    // If one start throws, ServiceCommand rethrows and the later services here
                    // aren't started.
                    ServiceCommand(BgProcess.ProcessConnection, start: true);
                    ServiceCommand(BgProcess.CommunicationProcess, start: true);
                    ServiceCommand(BgProcess.TripProcess, start: true);
                    break;
                }
            }
            Log.Debug("End child thread that spawns bg services");
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            Log.Debug("OnActivityResult","");

            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnPause()
        {
            base.OnPause();
            Log.Debug("OnPause","");
            
            // Location tracking in the background starts only while connected; otherwise pausing
            // does nothing more.
            if (!Util.IsConnected) return;

            // The null-conditional operators keep this log line from throwing when no process list
            // is returned.
            Log.Debug($"StartForegroundService OnPause connected={Util.IsConnected} importance={((ActivityManager)this.GetSystemService(ActivityService)).RunningAppProcesses?[0]?.Importance}");

            // start foreground service to track location while we're in the background
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // Runs on the main thread; if the result isn't Granted, the service isn't started.
                var permission = await SydeLio.IPermissions.Permission.CheckOrRequestNotifications(false);
                try
                {
                    if (permission == PermissionStatus.Granted)
                    {
                        StartForegroundService(startServiceLocationIntent);
                    }
                }
                catch (ForegroundServiceStartNotAllowedException)
                {
                    // Android 12 and later throw this when a foreground service can't be started
                    // from the app's current state; it's logged and swallowed.
                    Log.Debug("Hit the ForegroundServiceStartNotAllowedException; location tracking will not start");
                }
            });
        }

        protected override void OnStop()
        {
            base.OnStop();
            Log.Debug("OnStop","");
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            Log.Debug("OnDestroy","");
			// CloseApp's Finish comes after destruction has already begun here.
			CloseApp();
		}

        private void CloseApp()
        {
            UnsubscribeMessages();
            // Every string recipient on the default messenger receives this; this activity's
            // handler has been removed just before.
            WeakReferenceMessenger.Default.Send("UnsubscribeInBackground");

            StopService(stopServiceLocationIntent);
            // Stops in the reverse of the start order, with ProcessConnection last.
            StopTasks();

            // When reached from the message handler, finishing leads to OnDestroy, which runs
            // CloseApp and its stop and unsubscribe steps a second time.
            Finish();
        }

        /// <summary>
        /// Only logs; a "has_service_been_started" extra marks a relaunch rather than a first
        /// launch.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            Log.Debug("OnNewIntent", "");

            // don't handle Intent
            if (intent == null)
                return;

            Bundle bundle = intent.Extras;
            // check for has_service_been_started in order to
            // differentiate first launch from relaunch
            if (bundle != null 
                && bundle.ContainsKey("has_service_been_started"))
            {
                Log.Debug("isStarted = true", "");
            }
        }
        protected override void OnUserLeaveHint()
        {
            base.OnUserLeaveHint();
            Log.Debug("OnUserLeaveHint", "");
        }

        private void UnsubscribeMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Util.sendInfoLogMessage("Unsubscribed from message");
        }

        private void SubscribeToMessages()
        {
            //r=recipient, m=message
            WeakReferenceMessenger.Default.Register<MainActivity, string>(this, (r, m) =>
            {
				if ((m == "BleConnectionLost") || (m == "CloseAppFromNotification"))
				{
					Log.Debug($"MainActivity Received {m} message", "");
				}
                if (m == "BleConnectionLost")
                {
                    Util.sendInfoLogMessage("BleConnectionLost Stopping location service");

                    // Only the location service stops; the three background services keep running.
                    StopService(stopServiceLocationIntent);
                }
                else if (m == "CloseAppFromNotification")
                {
                    Util.sendInfoLogMessage("Close app from notification");
                    CloseApp();
                }
            });
        }

        private void StopTasks()
        {
            ServiceCommand(BgProcess.CommunicationProcess);
            ServiceCommand(BgProcess.TripProcess);
            ServiceCommand(BgProcess.ProcessConnection);
        }

        /// <summary>
        /// With start left false the call stops the service, which is how StopTasks uses it.
        /// </summary>
        public void ServiceCommand(BgProcess bgProc, bool start = false)
        {
            Type type = null;
            switch (bgProc)
            {
                case BgProcess.CommunicationProcess:
                    type = typeof(CommunicationProcess_Android);
                    break;
                case BgProcess.ProcessConnection:
                    type = typeof(ProcessConnection_Android);
                    break;
                case BgProcess.TripProcess:
                    type = typeof(TripProcess_Android);
                    break;
            }

            var intentService = new Intent(this, type);
            try
            {
                if (start)
                {
                    // Starting a service that is already running sends it another start command
                    // instead of creating a second instance.
                    StartService(intentService);
                }
                else
                {
                    StopService(intentService);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so callers see the failure.
                Log.Debug($"Exception starting or stopping service; {ex.Message} {ex}");
                throw;
            }
        }
    }
}
