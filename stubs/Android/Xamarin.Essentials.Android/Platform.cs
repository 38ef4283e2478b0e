// Stand-in for the Android-only members of Xamarin.Essentials: Platform (the activity Essentials works with) and
// WebAuthenticatorCallbackActivity (the browser's sign-in redirect).
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static Context AppContext => CurrentActivity?.Application ?? Application.Context;

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        // The stand-in phone answers permission requests at once, so no Essentials request is left waiting for these.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public static void OnResume(Activity activity = null)
        {
            if (activity != null)
                CurrentActivity = activity;
        }
    }

    /// <summary>Receives the browser's redirect at the end of a web sign-in. The sign-in of the stand-in
    /// Xamarin.Essentials ends at once, so nothing waits for the redirect and the activity just closes.</summary>
    public class WebAuthenticatorCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Finish();
        }
    }
}
