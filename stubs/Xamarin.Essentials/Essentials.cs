// Replacement for Xamarin.Essentials (the served build throws for phone features): the phone's part of the
// members SydeLio calls. Data lives under SYDELIO_DATA_DIR (default ~/.local/share/SydeLio); what would open
// another app (browser, mail, dialer, share sheet, file picker) is shown on the text screen instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        // The app package's version is the Android head's (or else the shared assembly's) version.
        static readonly Assembly app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "SydeLio.Android")
            ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "SydeLio");

        public static string Name => "SydeLio";
        public static string VersionString =>
            (app?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "1.0.0").Split('+')[0];
        public static Version Version => Version.TryParse(VersionString, out var v) ? v : new Version(1, 0, 0);

        public static void ShowSettingsUI() => TextScreen.Show($"[settings] the phone's settings page of {Name}");
    }

    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";

        /// <summary>Records the running version in the version history kept in Preferences.</summary>
        public static void Track()
        {
            var versions = Preferences.Get(VersionsKey, "").Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!versions.Contains(AppInfo.VersionString))
            {
                versions.Add(AppInfo.VersionString);
                Preferences.Set(VersionsKey, string.Join("|", versions));
            }
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    // The phone stand-in: an Android 13 (API 33) phone.
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => "13";
        public static Version Version => new Version(13, 0);
        public static string Model => "Phone stand-in";
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        /// <summary>Pixels.</summary>
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        // A 1080 x 2340 pixel portrait screen at 440 dpi.
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public static class FileSystem
    {
        static string Folder(string name)
        {
            var root = Environment.GetEnvironmentVariable("SYDELIO_DATA_DIR");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SydeLio");
            return Directory.CreateDirectory(Path.Combine(root, name)).FullName;
        }

        public static string AppDataDirectory => Folder("files");
        public static string CacheDirectory => Folder("cache");
    }

    // A string table kept as a JSON file in the app data folder.
    class FileStore
    {
        readonly string fileName;
        public FileStore(string fileName) { this.fileName = fileName; }
        string Path => System.IO.Path.Combine(FileSystem.AppDataDirectory, fileName);

        public Dictionary<string, string> Load() =>
            File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path)) : new Dictionary<string, string>();

        public void Change(Action<Dictionary<string, string>> change)
        {
            lock (this)
            {
                var values = Load();
                change(values);
                File.WriteAllText(Path, JsonSerializer.Serialize(values));
            }
        }

        public string Get(string key)
        {
            lock (this)
                return Load().TryGetValue(key, out var value) ? value : null;
        }
    }

    public static class Preferences
    {
        static readonly FileStore store = new FileStore("preferences.json");

        static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var value = store.Get(key);
            return value == null ? defaultValue : parse(value);
        }

        static void Put(string key, string value) => store.Change(v => { if (value == null) v.Remove(key); else v[key] = value; });

        public static bool ContainsKey(string key) => store.Get(key) != null;
        public static void Remove(string key) => store.Change(v => v.Remove(key));
        public static void Clear() => store.Change(v => v.Clear());

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, s => s);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));
        public static long Get(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));
        public static double Get(string key, double defaultValue) => Get(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));

        public static void Set(string key, string value) => Put(key, value);
        public static void Set(string key, bool value) => Put(key, value.ToString());
        public static void Set(string key, int value) => Put(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value) => Put(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, double value) => Put(key, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        static readonly FileStore store = new FileStore("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            store.Change(v => v[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var removed = false;
            store.Change(v => removed = v.Remove(key));
            return removed;
        }

        public static void RemoveAll() => store.Change(v => v.Clear());
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => Xamarin.Forms.Device.InvokeOnMainThreadAsync(action);
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            TextScreen.Show($"[clipboard] {text}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            TextScreen.Show($"[open] {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static async Task<bool> TryOpenAsync(string uri)
        {
            await OpenAsync(uri);
            return true;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            TextScreen.Show($"[email] to {string.Join(", ", message.To ?? new List<string>())}: {message.Subject}\n{message.Body}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            TextScreen.Show($"[call] {number}");
        }
    }

    public class FileBase
    {
        public FileBase(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            TextScreen.Show($"[share] {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }

    public class FilePickerFileType
    {
        readonly IDictionary<DevicePlatform, IEnumerable<string>> fileTypes;
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { this.fileTypes = fileTypes; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    public static class FilePicker
    {
        /// <summary>Asks for the file's path on the text screen; an empty answer cancels (null).</summary>
        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = await TextScreen.AskAsync($"[pick a file] {options?.PickerTitle}\n  type the file's path, an empty line to cancel");
            if (string.IsNullOrEmpty(path))
                return null;
            if (!File.Exists(path))
            {
                TextScreen.Show($"[pick a file] no such file: {path}");
                return null;
            }
            return new FileResult(Path.GetFullPath(path));
        }
    }

    public enum PermissionStatus { Unknown, Denied, Granted }

    // The phone stand-in has every permission granted.
    public static class Permissions
    {
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }
        public class StorageWrite : BasePermission { }
    }

    public enum DistanceUnits { Kilometers, Miles }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public Location(double latitude, double longitude, double altitude) : this(latitude, longitude) { Altitude = altitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units) =>
            CalculateDistance(locationStart.Latitude, locationStart.Longitude, locationEnd.Latitude, locationEnd.Longitude, units);

        /// <summary>Great-circle (haversine) distance on a sphere of radius 6371 km.</summary>
        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Rad(latitudeEnd - latitudeStart) / 2), 2)
                + Math.Cos(Rad(latitudeStart)) * Math.Cos(Rad(latitudeEnd)) * Math.Pow(Math.Sin(Rad(longitudeEnd - longitudeStart) / 2), 2);
            var km = 2 * 6371 * Math.Asin(Math.Sqrt(h));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
    }

    public class WebAuthenticatorResult
    {
        public DateTimeOffset? ExpiresIn { get; set; }
    }

    public static class WebAuthenticator
    {
        /// <summary>The sign-in service is not available here: the sign-in is refused (cancelled).</summary>
        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            TextScreen.Show($"[sign-in] {url} is not available");
            return Task.FromException<WebAuthenticatorResult>(new TaskCanceledException("Sign-in is not available"));
        }
    }
}
