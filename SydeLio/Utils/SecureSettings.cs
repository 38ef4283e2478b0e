using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.State;
using Xamarin.Essentials;

namespace SydeLio.Utils
{
    /// <summary>
    /// Sign-in tokens and the user's profile, kept as JSON in the platform's secure storage. Never
    /// null: an empty model stands for "not signed in".
    /// </summary>
    public static class SecureSettings
    {
        private const string TAG = nameof(SecureSettings);
        private const string AuthDataKey = "AuthData";
        private const string UserDataKey = "UserData";

        private static AuthTokenModel _authData = new AuthTokenModel();
        private static UserData _userData = new UserData();

        /// <summary>
        /// Setting it writes it to secure storage without waiting for the write.
        /// </summary>
        public static AuthTokenModel AuthData
        {
            get => _authData;
            set
            {
                _authData = value ?? new AuthTokenModel();
                Store(AuthDataKey, _authData);
            }
        }

        public static UserData UserData
        {
            get => _userData;
            set
            {
                _userData = value ?? new UserData();
                Store(UserDataKey, _userData);
            }
        }

        /// <summary>
        /// A missing or unreadable entry leaves the empty model in place. Listeners of the app
        /// state are told once loading has finished.
        /// </summary>
        public static async Task Load()
        {
            _authData = await Read<AuthTokenModel>(AuthDataKey) ?? new AuthTokenModel();
            _userData = await Read<UserData>(UserDataKey) ?? new UserData();
            Log.Debug($"{TAG} loaded, valid={_authData.IsValid()}");
            AppState.Instance.InvokeAppStateChanged();
        }

        private static async Task<T> Read<T>(string key) where T : class
        {
            try
            {
                var json = await SecureStorage.GetAsync(key);
                return json == null ? null : JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                Util.sendInfoLogMessage($"{TAG} reading {key} failed: {ex.Message}");
                return null;
            }
        }

        private static async void Store(string key, object value)
        {
            try
            {
                await SecureStorage.SetAsync(key, JsonConvert.SerializeObject(value));
            }
            catch (Exception ex)
            {
                Util.sendInfoLogMessage($"{TAG} writing {key} failed: {ex.Message}");
            }
        }
    }
}
