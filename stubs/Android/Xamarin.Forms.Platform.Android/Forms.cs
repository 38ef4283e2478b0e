// Stand-in for Xamarin.Forms.Forms of the Android platform: Init installs the stand-in phone's platform services
// (main-thread dispatcher, timers, ticker, device info, system styles, property store) into the real Xamarin.Forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static IReadOnlyList<string> flags;

        public static bool IsInitialized { get; private set; }
        public static IReadOnlyList<string> Flags => flags ??= new List<string>().AsReadOnly();

        public static void SetFlags(params string[] flags)
        {
            if (Forms.flags != null)
                return;
            if (IsInitialized)
                throw new InvalidOperationException($"{nameof(SetFlags)} must be called before {nameof(Init)}");
            Forms.flags = flags.ToList().AsReadOnly();
        }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetFlags(Flags);
            Ticker.SetDefault(null);
            if (!IsInitialized)
            {
                Log.Listeners.Add(new DelegateLogListener((c, m) => System.Diagnostics.Trace.WriteLine(m, c)));
                DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
                DependencyService.Register<IDeserializer, Deserializer>();
                // Like the real platform (which has no renderers here): effects, fonts and [assembly: Dependency] of the loaded assemblies.
                Assembly.Load("Xamarin.Forms.Xaml"); // its ResourcesLoader loads the resource dictionaries that have no class
                Registrar.RegisterAll(new[] { typeof(ExportFontAttribute) });
            }
            Device.SetIdiom(TargetIdiom.Phone);
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    class AndroidPlatformServices : IPlatformServices
    {
        static Handler MainHandler => new Handler(Looper.MainLooper);

        public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainHandler.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainHandler.PostDelayed(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }, (long)interval.TotalMilliseconds);
        }

        public Ticker CreateTicker() => new AndroidTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        // Text sizes of Android's default text appearances (sp).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 18,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => typeof(Button).IsAssignableFrom(targetElementType) ? 14 : typeof(Label).IsAssignableFrom(targetElementType) ? 14 : 18
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Use the app's files folder");

        // The stand-in phone has no browser: the text screen shows what would open.
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[open] {uri}");

        public void QuitApplication() => Log.Warning(nameof(AndroidPlatformServices), "Platform doesn't implement QuitApp");

        // Without native views nothing is measured; views keep their requested size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Max(0, view.WidthRequest), Math.Max(0, view.HeightRequest)));
    }

    // Animations' frame clock: about 60 frames a second on the main thread while any animation runs.
    class AndroidTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            if (enabled)
                return;
            enabled = true;
            Frame();
        }

        void Frame()
        {
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                if (!enabled)
                    return;
                SendSignals();
                Frame();
            }, 16);
        }

        protected override void DisableTimer() => enabled = false;
    }

    // The stand-in phone's screen: 1080 x 2340 px at 2.75 px per dp.
    class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }

        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);
        public override double ScalingFactor => 2.75;
    }

    // Device.Styles as the Android platform provides them.
    class ResourcesProvider : ISystemResourcesProvider
    {
        ResourceDictionary dictionary;

        public IResourceDictionary GetSystemResources()
        {
            if (dictionary != null)
                return dictionary;
            dictionary = new ResourceDictionary();
            void Add(string key, double size, FontAttributes attributes = FontAttributes.None)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
                style.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = attributes });
                dictionary[key] = style;
            }
            Add(Device.Styles.TitleStyleKey, 24, FontAttributes.Bold);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 14);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return dictionary;
        }
    }

    // Application.Properties, kept in the app's files folder as the Android platform does.
    class Deserializer : IDeserializer
    {
        const string PropertyStoreFile = "PropertyStore.forms";

        static string Path => System.IO.Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, PropertyStoreFile);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(Path))
                return Task.FromResult<IDictionary<string, object>>(null);
            try
            {
                using var stream = File.OpenRead(Path);
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                return Task.FromResult<IDictionary<string, object>>((IDictionary<string, object>)serializer.ReadObject(stream));
            }
            catch (Exception e)
            {
                Log.Warning("Xamarin.Forms PropertyStore", $"Exception while reading Application properties: {e}");
                return Task.FromResult<IDictionary<string, object>>(null);
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var temp = Path + ".tmp";
            using (var stream = File.Create(temp))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            File.Move(temp, Path, true);
            return Task.CompletedTask;
        }
    }
}
