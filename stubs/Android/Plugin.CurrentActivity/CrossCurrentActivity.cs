// Stand-in for Plugin.CurrentActivity: the activity on top of the stand-in phone's screen.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Application application);
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        static readonly Lazy<ICurrentActivity> current = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => current.Value;
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        Activity activity;
        Application application;

        // After Init(Application) the activity follows the phone's activity lifecycle: the one on top.
        public Activity Activity
        {
            get => application != null ? ActivityThread.TopActivity ?? activity : activity;
            set => activity = value;
        }

        public Context AppContext => application ?? Application.Context;

        public void Init(Application application) => this.application = application;

        public void Init(Activity activity, Bundle bundle)
        {
            Init(activity.Application);
            this.activity = activity;
        }
    }
}
