/*
 * Wraps the app's calls to one REST backend. Every URL is built once from a configured host and
 * API version. Init must run first: it creates the shared HttpClient with bearer and language
 * headers, and rebuilds it whenever the app's user changes, so new credentials take effect. Most
 * methods follow the same pattern: send JSON or form data, check the status code, deserialize on
 * success, and turn failures into a toast or log line plus a null, false or empty result instead
 * of an exception. Token calls return models that other code stores, and AddTokenHeaders later
 * reads those stored values when the client is rebuilt.
 */
using SydeLio.ModelsApi;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Extensions.HttpClientExtensions;
using SydeLio.Utils.Extensions.HttpContentExtensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static SydeLio.Utils.Util;

namespace SydeLio.Services
{
    /// <summary>
    /// Static gateway holding the request logic and the single shared HttpClient. DoCodeAuthorize
    /// is the only instance method; everything else is called on the type.
    /// </summary>
    public class SelreVioApi
    {
        /// <summary>
        /// Static initializers run in textual order, so host and ApiVersion must stay above every
        /// endpoint built from them. Moved below, they would still be null when the endpoints are
        /// built, giving URLs like "/en/api//sydelio/shops/".
        /// </summary>
        static string host = BuildConfig.Flags.EndpointAPI;
        static string ApiVersion = BuildConfig.Flags.ApiVersion;

        //get all Shops
        static string shops_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/shops/";

        //activation endpoint
        static string activation_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/activations/";

        /// <summary>
        /// Format template rather than a finished URL: the "{0}" placeholder is filled with an
        /// activation id by string.Format in ConfirmActivation.
        /// </summary>
        static string confirm_activation_endpoint = activation_endpoint + "{0}/";

        static string enquiry_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/enquiry/";

        static string display_data_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/display-data/";

        static string shop_settings_profile_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/shop-settings-profile/";

        static string settings_profile_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/settings-profiles/";

        static string setting_bytes_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/setting-bytes/";

        /// <summary>
        /// The OAuth endpoints here and below sit directly under host with no API version segment,
        /// unlike the data endpoints above.
        /// </summary>
        static string authorization_endpoint = $"{host}/en/o/authorize/";

        /// <summary>
        /// Posted to with a JSON body naming the file and device MAC, not fetched with GET; see
        /// GetSecureFile.
        /// </summary>
        static string secure_file_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/settings-file/";

        static string firmware_releases_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/firmware-release/";

        static string increase_firmware_downloads_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/increase-firmware-downloads/";

        static string factory_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/factory-devices/";

        static string factory_params_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/factory-testing-params/";

        //TOKEN ENDPOINT FOR OAUTH
        static string token_endpoint = host + $"/en/o/token/";
        /// <summary>
        /// Target of RevokeToken; it takes the token and client id as form fields.
        /// </summary>
        static string token_revoke_endpoint = host + $"/en/o/revoke_token/";

        //media endpoint
        static string media_endpoint = $"{host}/media/filer/";

        // get/ modify user data
        static string user_endpoint = $"{host}/en/api/{ApiVersion}/sydelio/user/";

        /// <summary>
        /// Sent as the redirect_uri form field by DoCodeAuthorize; it is the host root with the
        /// "/en/" language prefix.
        /// </summary>
        static string redirect_uri = host + "/en/";

        /// <summary>
        /// Space-separated OAuth scope list, sent as the scope field in the authorize request.
        /// </summary>
        static string scopes_rw = "read write";

        //set up different endpoint for password recovery
        static string password_recovery_endpoint = $"{host}/en/api/{ApiVersion}/password-reset/";

        //create HttpClient
        private static HttpClient ClientApi;

        /// <summary>
        /// Must run before any method that uses the shared client, because ClientApi stays null
        /// until ConfigureClient first runs. Removing the handler before adding it means repeated
        /// Init calls leave exactly one subscription, not a handler that fires several times.
        /// </summary>
        public static void Init() {
            AppState.Instance.OnUserChanged -= Instance_OnUserChanged;
            AppState.Instance.OnUserChanged += Instance_OnUserChanged;
            ConfigureClient();
        }

        /// <summary>
        /// Runs when AppState raises OnUserChanged. The bearer header is fixed into the client when
        /// it is created, so the client must be rebuilt to pick up the new user's token.
        /// </summary>
        static void Instance_OnUserChanged(object sender, EventArgs e) {
            Log.Debug("Instance_OnUserChanged");
            SelreVioApi.ConfigureClient();
        }

        /// <summary>
        /// Replaces the shared client rather than editing its headers. Because AddTokenHeaders uses
        /// Add, calling it twice on one client would stack a second Authorization value; a fresh
        /// client avoids that. The 10-second timeout applies to every request made through
        /// ClientApi.
        /// </summary>
        public static void ConfigureClient() {
            Log.Debug("Configuring client");
            ClientApi?.Dispose();
            ClientApi = new HttpClient();
            AddTokenHeaders(ClientApi);
            ClientApi.Timeout = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// Chooses the bearer token: the build-time token by default, or the stored access token
        /// when the saved auth data is valid and not yet expired. For example, an expired stored
        /// token falls back to BuildConfig.Flags.Token. The token is read once here, so later
        /// refreshes need another ConfigureClient call.
        /// </summary>
        public static void AddTokenHeaders(HttpClient client) {
            var tok = BuildConfig.Flags.Token;

            //check for refreshed token to use in preference in header
            if (SecureSettings.AuthData.IsValid() && !SecureSettings.AuthData.IsExpired()) {
                tok = SecureSettings.AuthData.AccessToken;
            }

            // The header value is the literal "Bearer " followed by the token; if tok is empty the
            // header is still sent.
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + tok);
            
            //add this django header to limit response language which can cause parsing errors
            client.DefaultRequestHeaders.Add("Cookie", "django_language=en");
        }

        /// <summary>
        /// Posts an OAuth authorization-code request as form data on its own short-lived client,
        /// not ClientApi, so it carries no bearer header. The reply is awaited but not read or
        /// returned, and nothing catches exceptions, so a network failure reaches the caller.
        /// </summary>
        public async Task DoCodeAuthorize()
        {
            var formData = new Dictionary<string, string>
            {
                {"response_type", "code" },
                {"client_id", BuildConfig.Flags.ClientID },
                {"client_secret", BuildConfig.Flags.ClientSecret },
                {"scope", scopes_rw},
                {"redirect_uri", redirect_uri }
            };
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(10);

            var requestMsg = new HttpRequestMessage(HttpMethod.Post, authorization_endpoint)
            {
                Content = new FormUrlEncodedContent(formData)
            };
            var response = await client.SendAsync(requestMsg);

        }

        /// <summary>
        /// Exchanges a refresh token at the token endpoint. It sends the refresh_token grant with
        /// the app's OAuth client id as form data. Returns the deserialized token model on a 2xx
        /// reply. A network exception shows a connection toast and returns null; a rejected request
        /// (for example 401) only logs and also returns null, so the caller cannot tell the two
        /// cases apart from the result.
        /// </summary>
        public static async Task<Models.AuthTokenModel> GetRefreshToken(string refreshToken)
        {
            var formData = new Dictionary<string, string> {
                { "grant_type", "refresh_token" },
                {"refresh_token", refreshToken },
                {"client_id", BuildConfig.Flags.SydeLioAppLoginOauthId }
            };

            HttpResponseMessage result;
            try
            {
                // Uses the shared client, so the current Authorization header goes along with the
                // form body.
                result = await ClientApi.PostFormAsync(token_endpoint, formData);
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("GetRefreshToken exception: " + e.Message);
                return null;
            }

            if (result.IsSuccessStatusCode)
            {
                var auth = await result.Content.DeserializeJson<Models.AuthTokenModel>();
                Log.Debug($"RefreshToken {result.StatusCode}");
                return auth;
            }
            else
            {
                Log.Debug($"GetRefreshToken {result.StatusCode} {result.ReasonPhrase}");
                return null;
            }
        }

        /// <summary>
        /// Posts the registration model as JSON to the user endpoint and hands back the raw
        /// response, including non-success codes, for the caller to inspect. Null means the request
        /// threw, not that the server refused.
        /// </summary>
        public static async Task<HttpResponseMessage> RegisterUser(ModelsApi.UserRegistrationModel userRegistrationModel)
        {
            try
            {
                var result = await ClientApi.PostJsonAsync(user_endpoint, userRegistrationModel);
                return result;
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("RegisterUser exception: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Password-grant login. Username and password are both trimmed before sending: " alice "
        /// becomes "alice", and any leading or trailing spaces in a password are removed as well.
        /// Success gives the token model; an exception or non-2xx status gives null, with a toast
        /// only in the exception case.
        /// </summary>
        public static async Task<Models.AuthTokenModel> DoLogin(string username, string password)
        {
            var formData = new Dictionary<string, string> {
                { "client_id", BuildConfig.Flags.SydeLioAppLoginOauthId},
                { "grant_type", "password" },
                {"username", $"{username.Trim()}" },
                {"password", $"{password.Trim()}" },
            };

            HttpResponseMessage result;
            try
            {
                result = await ClientApi.PostFormAsync(token_endpoint, formData);
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("DoLogin exception: " + e.Message);
                return null;
            }

            if (result.IsSuccessStatusCode)
            {
                var auth = await result.Content.DeserializeJson<Models.AuthTokenModel>();
                Log.Debug($"Login {result.StatusCode}");
                return auth;
            }
            else
            {
                Log.Debug($"DoLogin {result.StatusCode} {result.ReasonPhrase}");
                return null;
            }
        }

        /// <summary>
        /// Asks the server to revoke a token. Returns true only on a 2xx reply, and false on either
        /// an exception (with a toast) or an error status (logged only).
        /// </summary>
        public static async Task<bool> RevokeToken(string token)
        {
            var formData = new Dictionary<string, string> {
                { "token", token },
                {"client_id", BuildConfig.Flags.SydeLioAppLoginOauthId}
            };

            HttpResponseMessage result;
            try
            {
                result = await ClientApi.PostFormAsync(token_revoke_endpoint, formData);
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("RevokeToken exception: " + e.Message);
                return false;
            }

            if (result.IsSuccessStatusCode)
            {
                // The response body is read only to include it in the debug log.
                Log.Debug($"RevokeToken {result.StatusCode} {result.Content.ReadAsStringAsync().Result}");
                return true;
            }
            else
            {
                Log.Debug($"RevokeToken {result.StatusCode} {result.ReasonPhrase}");
                return false;
            }
        }

        //get user data
        public static async Task<UserData> GetUserData()
        {
            // Starts as an empty UserData so that every failure path still returns a non-null
            // object. Callers get either the server's record or this blank default.
            var data = new UserData();
            try
            {
                // The status code is not checked, so an error page body goes on to
                // deserialization. There it throws and falls into the catch below.
                var responseData = await (await ClientApi.GetAsync(user_endpoint)).Content.ReadAsStringAsync();
                var userDataList = JsonConvert.DeserializeObject<List<UserData>>(responseData);
                // The endpoint answers with a list, and only its first element is used. An empty
                // list throws on index 0 and is handled like a network error, which leaves the
                // blank default in place.
                data = userDataList[0];
            }
            catch (Exception e)
            {
                // Shows the same connection warning for any failure, including parse errors. It
                // uses the 2500-argument Toast variant instead of ToastAlert, and the exception
                // text goes to sendInfoLogMessage rather than Log.Debug.
                Toast(LocalizationResourceManager.Instance["InternetConnectionWarning"], 2500, true);
                sendInfoLogMessage("User data loaded exception: " + e.Message);
            }
            return data;
        }


        /// <summary>
        /// Downloads a protected file by POSTing its URL and the selected device's MAC, and writes
        /// the reply body to the destination path. Returns false for null arguments, a network
        /// exception (with a toast), a non-2xx reply, or a failed file write (logged only). True
        /// means the file was saved.
        /// </summary>
        public static async Task<bool> GetSecureFile(string fileUrl, string fileFullPathDestination, bool overwrite)
        {
            if (fileUrl == null || fileFullPathDestination == null)
            {
                Log.Debug("Get file secure not possible with fileUrl=" + fileUrl + " and fileFullPath="+ fileFullPathDestination);
                return false;
            }

            HttpResponseMessage result;
            try
            {
               // If no device is selected, the null-conditional chain makes mac null, and the
               // request is still sent.
               var fdd= new FileSecurePostData
                {
                    mac = MySettings.Default.SelectedDevice?.Mac.HexStr(),
                    file = fileUrl
                };
               
                result = await ClientApi.PostJsonAsync(secure_file_endpoint, fdd);
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("GetSecureFile exception: " + e.Message);
                return false;
            }

            if (!result.IsSuccessStatusCode)
            {
                Log.Debug($"Download result code: {result.StatusCode}, {secure_file_endpoint}");
                return false;
            }

            // Kept as a separate try so that a disk write failure is logged without the connection
            // toast meant for network errors.
            try
            {
                await result.Content.ReadAsFileAsync(fileFullPathDestination, overwrite);
                Log.Debug("File saved to: " + fileFullPathDestination);
            }
            catch (Exception e)
            {
                Log.Debug("Save file error: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Plain GET of a public media file. The URL is the media endpoint plus fileUrl, so
        /// "a/b.bin" becomes "{host}/media/filer/a/b.bin". Unlike GetSecureFile, one catch covers
        /// both the request and the save, and no failure shows a toast; the result is simply false.
        /// </summary>
        public static async Task<bool> GetFile(string fileUrl, string fileFullPathDestination, bool overwrite)
        {
            if (fileUrl == null || fileFullPathDestination == null)
            {
                Log.Debug("Get file not possible with fileUrl=" + fileUrl + " and fileFullPath="+ fileFullPathDestination);
                return false;
            }

            var endpoint = media_endpoint + fileUrl;
            Log.Debug("Requesting file, " + endpoint);
            try
            {
                // new Uri needs an absolute address, so a malformed host or fileUrl throws here
                // and the method returns false.
                var result = await ClientApi.GetAsync(new Uri(endpoint));
                if (!result.IsSuccessStatusCode)
                {
                    Log.Debug($"Download result code: {result.StatusCode}, {endpoint}");
                    return false;
                }

                await result.Content.ReadAsFileAsync(fileFullPathDestination, overwrite);
                Log.Debug("File saved to: " + fileFullPathDestination);
            }
            catch (Exception e)
            {
                Log.Debug("Download and save file error: " + e.Message);
                return false;
            }
            return true;
        }

        #region Activation
        /// <summary>
        /// Starts with an empty list, so a network or parse failure returns an empty list plus a
        /// toast, never the exception. The status code is not checked before the body is
        /// deserialized.
        /// </summary>
        public static async Task<List<Shop>> GetShops()
        {
            List<Shop> shops = new List<Shop>();

            try
            {
                var responseData = await (await ClientApi.GetAsync(shops_endpoint)).Content.ReadAsStringAsync();
                Log.Debug("Content "+responseData);
                shops = JsonConvert.DeserializeObject<List<Shop>>(responseData);
            }
            catch (Exception e)
            {
                Toast(LocalizationResourceManager.Instance["InternetConnectionWarning"], 2500, true);
                sendInfoLogMessage("Shops loaded exception: " + e.Message);
            }
            return shops;
        }

        /// <summary>
        /// Posts an activation request and returns the server's ActivationResponse on success. The
        /// null results differ by cause: 400 shows a "check your registration info" toast, any
        /// other error status shows a server-problem toast with the code, and an exception shows
        /// the connection warning.
        /// </summary>
        public static async Task<ActivationResponse> RequestActivation(Activation activation)
        {
            try
            {
                // make api request
                var result = await ClientApi.PostJsonAsync(activation_endpoint, activation);
                Log.Debug($"RequestActivation StatusCode={result.StatusCode}");

                if (result.IsSuccessStatusCode)
                {
                   var deviceRegistrationResult = await result.Content.DeserializeJson<ActivationResponse>();
                    return deviceRegistrationResult;
                }
                else if(result.StatusCode == HttpStatusCode.BadRequest)
                {
                    ToastAlert(LocalizationResourceManager.Instance["ToastCheckRegistrationInfo"]);
                    return null;
                }
                else 
                {
                    ToastAlert(LocalizationResourceManager.Instance["APIServerProblem"] + " " + result.StatusCode);
                    return null;
                }
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("Request activation exception: " + e.Message);
                return null;
            }

        }



        /// <summary>
        /// Marks an activation with a new status by PUTting JSON to the id-specific URL; for
        /// activationId 42 the target is ".../activations/42/". Nothing is returned and errors are
        /// only logged, so callers cannot tell whether the update was accepted.
        /// </summary>
        public static async Task ConfirmActivation(int activationId, ActivationUpdateStatus activationStatus)
        {
            //Note could use patch here , but left as put to allow version 1 to be all effective edit (update) versus api version.
            try
            {
                var formated = string.Format(confirm_activation_endpoint, activationId);

                //pass serialised json
                var result = await ClientApi.PutJsonAsync(formated, activationStatus);
                Log.Debug($"status returned {result.StatusCode}");
            }
            catch (Exception e)
            {
                Log.Debug("Exception confirming acctivation: " + e.Message);
            }

        }
        #endregion

        #region Enquiry
        /// <summary>
        /// Posts an enquiry and returns true only on a 2xx reply; failures are logged and give
        /// false with no toast.
        /// </summary>
        public static async Task<bool> CreateEnquiry(Enquiry enquiry)
        {
            var isSuccessfull = false;
            try
            {
                // DefaultValueHandling.Ignore leaves out properties that hold their type's default
                // (null, 0, false). A field deliberately set to 0 or false is therefore not sent,
                // and the server applies its own default.
                var serializerSettings = new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Ignore };
                var result = await ClientApi.PostJsonAsync(enquiry_endpoint, enquiry, serializerSettings);
                Log.Debug($"status returned {result.StatusCode}");
                if (result.IsSuccessStatusCode)
                {
                    isSuccessfull = true;
                }
            }
            catch (Exception e)
            {
                Log.Debug("Exception creating enquiry: " + e.Message);
            }
            return isSuccessfull;


        }
        #endregion

        #region Settings

        /// <summary>
        /// Replaces setting bytes on the server with a PUT of the whole list. ToastResult runs on
        /// both success and failure, so the user always sees the outcome labelled "Write setting
        /// bytes".
        /// </summary>
        public async static Task<bool> UpdateSettingBytes(List<SettingBytes> bytes)
        {
            var isSuccessfull = false;

            try
            {
                var result = await ClientApi.PutJsonAsync(setting_bytes_endpoint, bytes);
                Log.Debug($"status returned {result.StatusCode}");
                if (result.IsSuccessStatusCode)
                {
                    isSuccessfull = true;
                }
            }
            catch (Exception e)
            {
                Log.Debug("Exception updating profile: " + e.Message);
            }

            ToastResult("Write setting bytes", isSuccessfull);
            return isSuccessfull;
        }

        /// <summary>
        /// Creates a settings profile, leaving default-valued properties out of the JSON as
        /// CreateEnquiry does. The outcome is always reported through ToastResult and returned as a
        /// bool.
        /// </summary>
        public static async Task<bool> CreateProfile(SettingsProfile profile)
        {
            var isSuccessfull = false;

            try
            {
                var serializerSettings = new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Ignore };
                //pass serialised json
                var result = await ClientApi.PostJsonAsync(settings_profile_endpoint, profile, serializerSettings);
                Log.Debug($"status returned {result.StatusCode}");
                if (result.IsSuccessStatusCode)
                {
                    isSuccessfull = true;
                }
            }
            catch (Exception e)
            {
                Log.Debug("Exception confirming acctivation: " + e.Message);
            }

            ToastResult("Create new profile", isSuccessfull);
            return isSuccessfull;

        }
        #endregion

        #region FactoryTesting
        /// <summary>
        /// Registers a factory device on a dedicated client with a 40-second timeout instead of the
        /// shared 10 seconds. It carries the same token headers and is disposed by the using
        /// declaration when the method exits. Returns the server's list of string maps on success
        /// and null on an error status or exception.
        /// </summary>
        public static async Task<List<Dictionary<string, string>>> CreateFactoryDevice(FactoryDevice factoryDevice)
        {
            try
            {
                using var factoryClient = new HttpClient();
                AddTokenHeaders(factoryClient);
                factoryClient.Timeout = TimeSpan.FromSeconds(40);
                var result = await factoryClient.PostJsonAsync(factory_endpoint, factoryDevice);
                Log.Debug($"status returned {result.StatusCode}");
                if (result.IsSuccessStatusCode)
                {
                    return await result.Content.DeserializeJson<List<Dictionary<string, string>>>();
                }
                else
                {
                    Log.Debug($"Bad reply {nameof(CreateFactoryDevice)}, status={result.StatusCode}, {result.Content}");
                }
            }
            catch (Exception e)
            {
                Log.Debug("Exception creating factory device: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Fetches factory test parameters through the shared client. It returns null on an error
        /// status or exception, with no toast either way, so callers must handle null.
        /// </summary>
        public static async Task<FactoryTestingParameters> GetFactoryTestingParameters()
        {
            try
            {
                var result = await ClientApi.GetAsync(factory_params_endpoint);
                Log.Debug($"Factory params get returned {result.StatusCode}");
                if (result.IsSuccessStatusCode)
                {
                    return await result.Content.DeserializeJson<FactoryTestingParameters>();
                }
                else
                {
                    Log.Debug($"Bad reply {nameof(GetFactoryTestingParameters)}, status={result.StatusCode}, {result.Content}");
                }
            }
            catch (Exception e)
            {
                Log.Debug("Exception fetching factory params: " + e.Message);
            }

            return null;
        }
        #endregion

        #region SettingProfile
        /// <summary>
        /// Queries settings profiles with the given parameters. The result has three meanings: a
        /// non-empty list, an empty list (the request worked but no profiles match, with a toast
        /// saying so), and null (failure). Error statuses log and toast the load-failure message.
        /// </summary>
        public static async Task<List<SettingsProfile>> GetSettingsProfiles(Dictionary<string, string> parameters)
        {
            List<SettingsProfile> settingsProfiles = null;
            try
            {
                var response = await ClientApi.GetAsync(settings_profile_endpoint, parameters);

                if (response.IsSuccessStatusCode)
                {
                    //convert to model for use
                    settingsProfiles = await response.Content.DeserializeJson<List<SettingsProfile>>();
                    if (settingsProfiles.Count == 0)
                    {
                        //result successful but not profiles available
                        Toast(LocalizationResourceManager.Instance["ToastProfilesNoAvail"]);
                    }
                }
                else
                {
                    Log.Debug(LocalizationResourceManager.Instance["ToastProfilesLoadFail"] + " " + response.StatusCode);
                    ToastAlert(LocalizationResourceManager.Instance["ToastProfilesLoadFail"]);
                }

            }
            catch (WebException e)
            {
                // Only connect failures and timeouts toast here; any other WebException status
                // returns null without a message.
                if (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.Timeout)
                {
                    ToastAlert(LocalizationResourceManager.Instance["APIServerProblem"]);
                }
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("Profiles load exception: " + e.Message);
            }

            return settingsProfiles;
            
        }
        #endregion

        #region  Firmware Release
        /// <summary>
        /// Same three-way result as GetSettingsProfiles, but the query is POSTed as JSON. An empty
        /// list means no firmware is available, and null means the request or parse failed.
        /// </summary>
        public async static Task<List<FirmwareReleaseApiModel>> GetFirmwareRelease(FirmwareReleasePostData postData)
        {
            List<FirmwareReleaseApiModel> firmwareReleases = null;

            try
            {
                var response = await ClientApi.PostJsonAsync(firmware_releases_endpoint, postData);
                if (response.IsSuccessStatusCode)
                {
                    firmwareReleases = await response.Content.DeserializeJson<List<FirmwareReleaseApiModel>>();
                    if (firmwareReleases.Count == 0)
                    {
                        //result successful but no firmware available
                        Toast(LocalizationResourceManager.Instance["ToastFirmwareReleaseNoAvail"]);
                    }
                }
                else
                {
                    Log.Debug(LocalizationResourceManager.Instance["ToastFirmwareReleaseLoadFail"] + " " + response.StatusCode);
                    ToastAlert(LocalizationResourceManager.Instance["ToastFirmwareReleaseLoadFail"]);
                }
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.Timeout)
                {
                    ToastAlert(LocalizationResourceManager.Instance["APIServerProblem"]);
                }
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("Firmwares load exception: " + e.Message);
            }

            return firmwareReleases;

        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see when the counter update finishes.
        /// Every exception is caught inside, and failures surface only as toasts.
        /// </summary>
        public async static void IncreaseFirmwareDownload(FirmwareReleaseIncreaseCountPostData postData)
        {
            try
            {
                var response = await ClientApi.PostJsonAsync(increase_firmware_downloads_endpoint, postData);
                if (response.IsSuccessStatusCode)
                {
                    Log.Debug("Successfully increased firmware downloads");
                }
                else
                {
                    ToastAlert(LocalizationResourceManager.Instance["ToastIncreaseFirmwareDownloadsFail"] + " " + response.StatusCode);
                }
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.Timeout)
                {
                    ToastAlert(LocalizationResourceManager.Instance["APIServerProblem"]);
                }
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("Increase firmware download exception: " + e.Message);
            }
        }
        #endregion

        #region password_recovery
        /// <summary>
        /// Fire-and-forget like IncreaseFirmwareDownload. The email is sent as a one-field JSON
        /// object {"email": ...}, not form data. Success is only logged, so the user gets a toast
        /// only when something fails.
        /// </summary>
        public async static void RecoverPassword(string email)
        {
            try
            {
                var formData = new Dictionary<string, string> {
                    { "email", email},
                };

                var response = await ClientApi.PostJsonAsync(password_recovery_endpoint, formData);
                if (response.IsSuccessStatusCode)
                {
                    Log.Debug($"Successfully sent password reset");
                }
                else
                {
                    ToastAlert(LocalizationResourceManager.Instance["APIServerProblem"] + " " + response.StatusCode);
                }
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.Timeout)
                {
                    ToastAlert(LocalizationResourceManager.Instance["APIServerProblem"]);
                }
            }
            catch (Exception e)
            {
                ToastAlert(LocalizationResourceManager.Instance["InternetConnectionWarning"]);
                Log.Debug("Password reset exception: " + e.Message);
            }
        }
        #endregion
    }
}
