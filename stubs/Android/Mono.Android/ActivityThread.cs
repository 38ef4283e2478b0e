// Stand-in for the phone's system side (Android's ActivityThread and activity/service managers): it installs the
// app from its AndroidManifest.xml, runs the main thread, drives activity lifecycles and keeps one instance of each
// started service. The launcher and tests call it; the app only reaches it through Context and Activity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public static class ActivityThread
    {
        static readonly object gate = new object();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static readonly List<Activity> activities = new List<Activity>();
        static readonly ActivityManager activityManager = new ActivityManager();
        static HashSet<string> permissions = new HashSet<string>();
        internal static readonly NotificationManager Notifications = new NotificationManager();
        internal static readonly Dictionary<Type, int> ForegroundNotificationId = new Dictionary<Type, int>();

        internal static DateTime LastVisible;

        public static string PackageName { get; private set; } = "";

        /// <summary>The permissions the installed app declares; the stand-in phone grants them all.</summary>
        public static IReadOnlyCollection<string> GrantedPermissions => permissions;

        /// <summary>Installs the app: package name and permissions from its manifest.</summary>
        public static void Install(string manifestPath)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(manifestPath).Root;
            PackageName = (string)manifest.Attribute("package");
            permissions = manifest.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToHashSet();
        }

        /// <summary>Starts the app's main thread (its looper) once.</summary>
        public static void StartMainThread()
        {
            if (Looper.MainLooper != null)
                return;
            using var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Looper.PrepareMainLooper();
                ready.Set();
                Looper.Loop();
            }) { Name = "main", IsBackground = true };
            thread.Start();
            ready.Wait();
        }

        public static void Post(Action action, long delayMillis = 0) => new Handler(Looper.MainLooper).PostDelayed(action, delayMillis);

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void RunOnMainThread(Action action) => RunOnMainThread<object>(() => { action(); return null; });

        public static T RunOnMainThread<T>(Func<T> func)
        {
            if (Looper.MainLooper.IsCurrentThread)
                return func();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null)
                throw new TargetInvocationException(error);
            return result;
        }

        public static IReadOnlyList<Activity> Activities { get { lock (gate) return activities.ToList(); } }
        public static Activity TopActivity { get { lock (gate) return activities.LastOrDefault(); } }
        public static IReadOnlyList<Service> RunningServices { get { lock (gate) return services.Values.ToList(); } }

        public static Importance Importance
        {
            get
            {
                lock (gate)
                {
                    if (activities.Any(a => a.State == ActivityState.Resumed))
                        return Importance.Foreground;
                    if (services.Values.Any(s => s.IsForeground))
                        return Importance.ForegroundService;
                    if (activities.Any(a => a.State == ActivityState.Started || a.State == ActivityState.Paused))
                        return Importance.Visible;
                    return services.Count > 0 ? Importance.Service : Importance.Cached;
                }
            }
        }

        /// <summary>What the home screen's icon does: launches the app's activity with a launcher intent.</summary>
        public static void LaunchApp(Type activityType)
        {
            // as on the phone, the app's MyDocuments/Personal folder is its files dir (.NET on Linux reads XDG_DOCUMENTS_DIR)
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataDir("files").AbsolutePath);
            var intent = new Intent(Application.Context, activityType).SetAction(Intent.ActionMain);
            StartActivity(intent);
        }

        internal static void StartActivity(Intent intent)
        {
            var type = intent.Component?.Type;
            var attribute = type?.GetCustomAttribute<ActivityAttribute>();
            if (attribute == null)
                throw new InvalidOperationException($"No Activity found to handle {intent.Action} {type}");
            Post(() =>
            {
                Activity top = TopActivity, existing;
                lock (gate)
                    existing = attribute.LaunchMode != LaunchMode.Multiple ? activities.LastOrDefault(a => a.GetType() == type) : null;
                if (existing != null)
                {
                    if (existing != top)
                        Pause(top);
                    BringUp(existing, intent);
                    return;
                }
                Pause(top);
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                lock (gate)
                    activities.Add(activity);
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
                if (top != null && top.State == ActivityState.Paused)
                    top.PerformStop();
            });
        }

        static void Pause(Activity activity)
        {
            if (activity?.State == ActivityState.Resumed)
                activity.PerformPause();
        }

        static void BringUp(Activity activity, Intent intent)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.PerformRestart();
                activity.PerformStart();
            }
            if (intent != null)
                activity.PerformNewIntent(intent);
            if (activity.State != ActivityState.Resumed)
                activity.PerformResume();
        }

        /// <summary>The home button: the app leaves the screen (pause, stop) but keeps running.</summary>
        public static void MoveTaskToBack()
        {
            Post(() =>
            {
                var top = TopActivity;
                if (top == null || top.State != ActivityState.Resumed)
                    return;
                top.PerformUserLeaveHint();
                top.PerformPause();
                top.PerformStop();
            });
        }

        /// <summary>The app is opened again from the recent apps list.</summary>
        public static void MoveTaskToFront()
        {
            Post(() =>
            {
                var top = TopActivity;
                if (top != null)
                    BringUp(top, null);
            });
        }

        /// <summary>The phone's back button.</summary>
        public static void PressBack() => Post(() => TopActivity?.OnBackPressed());

        internal static void Finished(Activity activity)
        {
            Post(() =>
            {
                if (activity.State == ActivityState.Destroyed)
                    return;
                Pause(activity);
                if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
                    activity.PerformStop();
                lock (gate)
                    activities.Remove(activity);
                activity.PerformDestroy();
                var top = TopActivity;
                if (top != null)
                    BringUp(top, null);
            });
        }

        internal static ComponentName StartService(Intent intent, bool foreground)
        {
            var type = intent.Component?.Type;
            if (type == null)
                throw new ArgumentException("Service Intent must be explicit: " + intent.Action);
            if (type.GetCustomAttribute<ServiceAttribute>() == null)
                return null;
            // Android 12+: no foreground service from the background, except shortly after the app left the screen.
            if (foreground && Importance > Importance.Visible && DateTime.UtcNow - LastVisible > TimeSpan.FromSeconds(10))
                throw new ForegroundServiceStartNotAllowedException($"startForegroundService() not allowed: the app is in the background ({type.Name})");
            Service service;
            bool created;
            int startId;
            lock (gate)
            {
                created = !services.TryGetValue(type, out service);
                if (created)
                    services[type] = service = (Service)Activator.CreateInstance(type);
                startId = ++service.LastStartId;
            }
            Post(() =>
            {
                if (created)
                    service.OnCreate();
                if (IsRunning(service))
                    service.OnStartCommand(intent, 0, startId);
            });
            if (foreground)
                Post(() =>
                {
                    if (IsRunning(service) && !service.IsForeground)
                        Looper.UncaughtExceptionHandler?.Invoke(new InvalidOperationException($"Context.startForegroundService() did not then call Service.startForeground(): {type.Name}"));
                }, 5000);
            return intent.Component;
        }

        static bool IsRunning(Service service)
        {
            lock (gate)
                return services.ContainsValue(service);
        }

        internal static bool StopService(Intent intent)
        {
            var type = intent.Component?.Type;
            if (type == null)
                throw new ArgumentException("Service Intent must be explicit: " + intent.Action);
            Service service;
            lock (gate)
            {
                if (!services.Remove(type, out service))
                    return false;
            }
            Post(() =>
            {
                service.OnDestroy();
                if (ForegroundNotificationId.Remove(type, out var id))
                    Notifications.Cancel(id);
            });
            return true;
        }

        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.ActivityService => activityManager,
            Context.NotificationService => Notifications,
            _ => null
        };

        internal static Permission CheckPermission(string permission) => permissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        internal static Java.IO.File DataDir(string name)
        {
            var root = Environment.GetEnvironmentVariable("SYDELIO_DATA_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SydeLio");
            return new Java.IO.File(Directory.CreateDirectory(Path.Combine(root, name)).FullName);
        }
    }
}
