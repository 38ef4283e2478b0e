/*
 * Keeps a single device-location listener and republishes each fix. StartListening checks the
 * tracking setting and location permission. It then starts the geolocator on the main thread, and
 * only after the start completes does it attach the position and error handlers. Each fix is
 * stored behind a lock in Position and raised through OnPositionUpdated. StopListening detaches
 * the handlers before stopping the geolocator.
 */
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading.Tasks;
using SydeLio.Utils;

// See https://stackoverflow.com/questions/41768818/xamarin-background-location-service

namespace SydeLio.Services
{
    public class LocationService
    {
        static LocationService _instance;

        public static LocationService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LocationService();
                }
                return _instance;
            }
        }

        Position _position;
        /// <summary>
        /// Reads and writes are locked, so other threads see a whole Position reference while the
        /// geolocator callbacks replace it.
        /// </summary>
        public Position Position
        {
            get
            {
                lock (_positionLock)
                {
                    return _position;
                }
            }
            set
            {
                lock (_positionLock)
                {
                    _position = value;
                }
            }
        }

        object _positionLock = new object();

        DateTime fakeTimerStart = DateTime.Now;

        /// <summary>
        /// Read and written only inside the main-thread callback, so a second StartListening that
        /// runs while the first start is still awaited returns without starting again.
        /// </summary>
        bool isStartingToListen = false;

        private async Task StartGeolocatorListening()
        {
            // Accuracy is set even when already listening, though only on the next start does it
            // affect the running listener.
            CrossGeolocator.Current.DesiredAccuracy = 10;

            // Returns before subscribing, so a call made while already listening adds no second
            // set of handlers.
            if (CrossGeolocator.Current.IsListening)
            {
                return;
            }

            // Asks for updates every second with no minimum distance and background updates
            // allowed; the settings ask for deferral after 10 m or 1 s and no automatic pausing.
            await CrossGeolocator.Current.StartListeningAsync(
                TimeSpan.FromSeconds(1),
                /* minDistance (meters) */
                0,
                /*deferred*/
                false,
                new ListenerSettings
                {
                    ActivityType = ActivityType.Fitness,
                    AllowBackgroundUpdates = true,
                    DeferLocationUpdates = true,
                    DeferralDistanceMeters = 10,
                    DeferralTime = TimeSpan.FromSeconds(1),
                    ListenForSignificantChanges = false,
                    PauseLocationUpdatesAutomatically = false
                });

            CrossGeolocator.Current.PositionChanged += PositionChanged;
            CrossGeolocator.Current.PositionError += PositionError;
        }

        /// <summary>
        /// async void, so callers cannot await it and exceptions are not returned to them; it
        /// returns early when tracking is off or only when-in-use permission is not granted.
        /// </summary>
        public async void StartListening()
        {
            Log.Debug("Location StartListening");

            if (!MySettings.Default.LocationTracking)
                return;

            var locationPermissionStatus = await new Xamarin.Essentials.Permissions.LocationWhenInUse().CheckStatusAsync();
            if (locationPermissionStatus != Xamarin.Essentials.PermissionStatus.Granted)
            {
                Log.Debug("Location permission not granted. Aborting LocationService.StartListening()");
                return;
            }

            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (isStartingToListen)
                    return;

                isStartingToListen = true;
                await StartGeolocatorListening();
                isStartingToListen = false;
            });

        }

        public event EventHandler<Position> OnPositionUpdated;
        void PositionUpdated(Position position)
        {
            OnPositionUpdated?.Invoke(this, position);
        }

        void PositionChanged(object sender, PositionEventArgs e)
        {
            var position = e.Position;

            // The stored value is set before listeners are notified, so a handler reading Position
            // sees this fix unless another update has replaced it.
            Position = position;

            PositionUpdated(Position);
        }

        void PositionError(object sender, PositionErrorEventArgs e)
        {
            Log.Info(e.Error.ToString());
        }

        public async Task StopListening()
        {
            Log.Debug("Location StopListening");

            // Handlers are removed even when the geolocator is not listening, so calling this
            // repeatedly is harmless.
            CrossGeolocator.Current.PositionChanged -= PositionChanged;
            CrossGeolocator.Current.PositionError -= PositionError;

            if (!CrossGeolocator.Current.IsListening)
            { 
                return;
            }
            await CrossGeolocator.Current.StopListeningAsync();
        }
    }
}
