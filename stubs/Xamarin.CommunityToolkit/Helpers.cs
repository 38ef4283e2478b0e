// Stand-in for Xamarin.CommunityToolkit (not served here): the localization helpers the app uses.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Xamarin.CommunityToolkit.Helpers
{
    /// <summary>Looks texts up in the ResourceManager given to Init, in CurrentCulture; a change of
    /// culture is announced with PropertyChanged(null), so bindings to the indexer refresh.</summary>
    public class LocalizationResourceManager : INotifyPropertyChanged
    {
        public static LocalizationResourceManager Current { get; } = new LocalizationResourceManager();

        private ResourceManager resourceManager;
        private CultureInfo currentCulture = CultureInfo.CurrentUICulture;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Init(ResourceManager resource)
        {
            resourceManager = resource;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public CultureInfo CurrentCulture
        {
            get => currentCulture;
            set
            {
                currentCulture = value ?? CultureInfo.CurrentUICulture;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            }
        }

        public string this[string text] => resourceManager?.GetString(text, currentCulture) ?? text;
    }

    /// <summary>A text rebuilt by its generator whenever the culture changes.</summary>
    public class LocalizedString : INotifyPropertyChanged
    {
        private readonly Func<string> generator;

        public LocalizedString(Func<string> generator = null)
        {
            this.generator = generator;
            LocalizationResourceManager.Current.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Localized => generator?.Invoke();
    }

    public static class XCT
    {
        public static bool IsInitialized { get; private set; }

        public static void Init() => IsInitialized = true;
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    // The app imports this namespace without using anything from it.
    internal static class NamespaceMarker { }
}

namespace Xamarin.CommunityToolkit.Effects
{
    // The app imports this namespace without using anything from it.
    internal static class NamespaceMarker { }
}
