// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: loads the Forms Application into the activity,
// sends it start/sleep/resume as the real platform does, and gives the back button to the pages.
using System;
using System.ComponentModel;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        enum LifecycleState { Uninitialized, OnCreate, OnStart, OnResume, OnPause, OnStop, OnRestart }

        Xamarin.Forms.Application application;
        LifecycleState previousState, currentState;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>The pages as the stand-in platform shows them (the text screen draws it).</summary>
        public Platform Platform { get; private set; }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.SetCurrentApplication(application);
            application.PropertyChanged += AppOnPropertyChanged;
            SetMainPage();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Application.ClearCurrent();
            ChangeState(LifecycleState.OnCreate);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            ChangeState(LifecycleState.OnRestart);
        }

        protected override void OnStart()
        {
            base.OnStart();
            ChangeState(LifecycleState.OnStart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            ChangeState(LifecycleState.OnResume);
        }

        protected override void OnPause()
        {
            base.OnPause();
            ChangeState(LifecycleState.OnPause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            ChangeState(LifecycleState.OnStop);
        }

        protected override void OnDestroy()
        {
            Platform?.Dispose();
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (Platform != null && Platform.HandleBackPressed())
                return;
            base.OnBackPressed();
        }

        async void ChangeState(LifecycleState state)
        {
            previousState = currentState;
            currentState = state;
            if (application == null)
                return;
            if (previousState == LifecycleState.OnCreate && currentState == LifecycleState.OnStart)
                application.SendStart();
            else if (previousState == LifecycleState.OnStop && currentState == LifecycleState.OnRestart)
                application.SendResume();
            else if (previousState == LifecycleState.OnPause && currentState == LifecycleState.OnStop)
                await application.SendSleepAsync();
        }

        void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                SetMainPage();
        }

        void SetMainPage()
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before this");
            Platform ??= new Platform(application);
            Platform.SetPage(application.MainPage);
        }
    }
}
