using System;
using SydeLio.Messages;

namespace SydeLio.State
{
    /// <summary>
    /// Process-wide state: the signed-in user and the last live status read from the display.
    /// </summary>
    public class AppState
    {
        public static AppState Instance { get; } = new AppState();

        public AppUser CurrentUser { get; } = new AppUser();

        /// <summary>
        /// Set by the trip task on every live status; null until the first one arrives.
        /// </summary>
        public LiveVehicleStatusMessage LastLiveMessage { get; set; }

        public event EventHandler OnUserChanged;
        public event EventHandler OnAppStateChanged;

        /// <summary>
        /// The menu depends on the user's permissions, so a user change is also an app state
        /// change.
        /// </summary>
        public void InvokeUserChanged()
        {
            OnUserChanged?.Invoke(this, EventArgs.Empty);
            InvokeAppStateChanged();
        }

        public void InvokeAppStateChanged()
        {
            OnAppStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
