/*
 * Holds the build's flag set and app version in static fields and formats a version label that
 * gains "Dev" when the flags force debug or the app runs in debug mode.
 */
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using Xamarin.Essentials;

namespace SydeLio.Utils
{
    public static class BuildConfig
    {
        public static BuildConfigModel Flags = BuildDef.ReleaseFlags;

        public static string Version = AppInfo.VersionString;

        public static string GetAppVersionWithDebug() {
            string DebugAddition = "";
            if (Flags.ForceDebug || App.isDebugMode)
                DebugAddition = "Dev";
            
            // Without debug the label is "v", the version and a trailing space, with nothing after
            // it.
            return $"v{Version} {DebugAddition}";
        }
    }
}
