// Stand-in for Android.App (Mono.Android): activities, services, the activity manager and notifications of a plain
// stand-in phone; ActivityThread is the system side the launcher drives.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public enum Importance { Foreground = 100, ForegroundService = 125, Visible = 200, Service = 300, Cached = 400, Gone = 1000 }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    [Flags]
    public enum StopForegroundFlags { Remove = 1, Detach = 2 }

    public enum NotificationImportance { Low = 2, Default = 3, High = 4 }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x04000000, UpdateCurrent = 0x08000000 }

    public class ForegroundServiceStartNotAllowedException : InvalidOperationException
    {
        public ForegroundServiceStartNotAllowedException(string message) : base(message) { }
    }

    public class Application : ContextWrapper
    {
        internal static readonly Application Instance = new Application();

        public static Context Context => Instance;
    }

    enum ActivityState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

    public class Activity : ContextThemeWrapper
    {
        internal ActivityState State;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public Application Application => Application.Instance;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => State == ActivityState.Destroyed;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnRestart() { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnUserLeaveHint() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            ActivityThread.Finished(this);
        }

        /// <summary>The stand-in phone answers at once: every permission the manifest declares is granted.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(ActivityThread.CheckPermission).ToArray();
            ActivityThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        // The system's calls into the activity (hidden "perform" methods on a phone), made on the main thread.
        internal void PerformCreate(Bundle bundle) { OnCreate(bundle); State = ActivityState.Created; }
        internal void PerformRestart() => OnRestart();
        internal void PerformStart() { OnStart(); State = ActivityState.Started; }
        internal void PerformResume() { State = ActivityState.Resumed; OnResume(); }
        internal void PerformPause() { State = ActivityState.Paused; OnPause(); }
        internal void PerformStop() { OnStop(); State = ActivityState.Stopped; ActivityThread.LastVisible = DateTime.UtcNow; }
        internal void PerformDestroy() { OnDestroy(); State = ActivityState.Destroyed; }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformUserLeaveHint() => OnUserLeaveHint();
    }

    public abstract class Service : ContextWrapper
    {
        internal int LastStartId;
        internal bool IsForeground;

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification)
        {
            IsForeground = true;
            ActivityThread.Notifications.Notify(id, notification);
            ActivityThread.ForegroundNotificationId[GetType()] = id;
        }

        public void StopForeground(StopForegroundFlags flags)
        {
            IsForeground = false;
            if (flags.HasFlag(StopForegroundFlags.Remove) && ActivityThread.ForegroundNotificationId.Remove(GetType(), out var id))
                ActivityThread.Notifications.Cancel(id);
        }

        public void StopSelf() => ActivityThread.StopService(new Intent(this, GetType()));
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public string ProcessName { get; set; }
            public Importance Importance { get; set; }
        }

        public IList<RunningAppProcessInfo> RunningAppProcesses =>
            new List<RunningAppProcessInfo> { new RunningAppProcessInfo { ProcessName = ActivityThread.PackageName, Importance = ActivityThread.Importance } };
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class StatusBarNotification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public Notification Notification { get; internal set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly SortedDictionary<int, Notification> shown = new SortedDictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel) { lock (shown) channels[channel.Id] = channel; }
        public NotificationChannel GetNotificationChannel(string id) { lock (shown) return channels.GetValueOrDefault(id); }

        public void Notify(int id, Notification notification)
        {
            lock (shown)
            {
                if (notification.ChannelId == null || !channels.ContainsKey(notification.ChannelId))
                    throw new InvalidOperationException($"Bad notification: no channel {notification.ChannelId}");
                shown[id] = notification;
            }
        }

        public void Cancel(int id) { lock (shown) shown.Remove(id); }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (shown)
                return shown.Select(s => new StatusBarNotification { Id = s.Key, Notification = s.Value }).ToArray();
        }
    }

    public class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public string ChannelId { get; private set; }
        public Bundle Extras { get; } = new Bundle();
        public PendingIntent ContentIntent;
        public Action[] Actions = new Action[0];
        public bool Ongoing { get; private set; }
        public int SmallIcon { get; private set; }

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }

            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context, string channelId) { n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { n.Extras.PutString(ExtraTitle, title); return this; }
            public Builder SetContentText(string text) { n.Extras.PutString(ExtraText, text); return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder AddAction(Action action) { n.Actions = n.Actions.Append(action).ToArray(); return this; }
            public Notification Build() => n;
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        readonly Intent intent;
        readonly bool service;

        PendingIntent(Context context, Intent intent, bool service) { this.context = context; this.intent = intent; this.service = service; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, false);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, true);

        /// <summary>What a tap on the notification (or its action) does.</summary>
        public void Send()
        {
            if (service)
                context.StartService(intent);
            else
                context.StartActivity(intent);
        }
    }
}
