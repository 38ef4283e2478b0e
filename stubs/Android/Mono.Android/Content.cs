// Stand-in for Android.Content, Android.Content.PM and Android.Manifest (Mono.Android): contexts and intents of the
// stand-in phone; the system side behind them is Android.App.ActivityThread.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Locale = 4, Keyboard = 16, KeyboardHidden = 32, Orientation = 128, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum Permission { Granted = 0, Denied = -1 }

    [Flags]
    public enum ForegroundService { TypeDataSync = 1, TypeLocation = 8, TypeConnectedDevice = 16 }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string NotificationService = "notification";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => ActivityThread.PackageName;
        public virtual Java.IO.File FilesDir => ActivityThread.DataDir("files");
        public virtual Java.IO.File CacheDir => ActivityThread.DataDir("cache");
        public virtual Java.IO.File GetExternalFilesDir(string type) => ActivityThread.DataDir(type == null ? "external" : System.IO.Path.Combine("external", type));

        public virtual void SetTheme(int resid) => Theme = resid;
        public int Theme { get; private set; }

        public virtual Java.Lang.Object GetSystemService(string name) => ActivityThread.GetSystemService(name);
        public virtual Permission CheckSelfPermission(string permission) => ActivityThread.CheckPermission(permission);
        public virtual void StartActivity(Intent intent) => ActivityThread.StartActivity(intent);
        public virtual ComponentName StartService(Intent service) => ActivityThread.StartService(service, false);
        public virtual ComponentName StartForegroundService(Intent service) => ActivityThread.StartService(service, true);
        public virtual bool StopService(Intent service) => ActivityThread.StopService(service);
    }

    public class ContextWrapper : Context { }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { Type = type; }

        /// <summary>The class the component names (its Java name on a phone).</summary>
        public Type Type { get; }
        public string ClassName => Type?.FullName;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

        public string Action { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, bool value) { (extras ??= new Bundle()).PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, int value) { (extras ??= new Bundle()).PutInt(name, value); return this; }
        public Intent PutExtra(string name, string value) { (extras ??= new Bundle()).PutString(name, value); return this; }
        public bool GetBooleanExtra(string name, bool defaultValue) => extras?.GetBoolean(name, defaultValue) ?? defaultValue;
        public string GetStringExtra(string name) => extras?.GetString(name);
    }
}
