/*
 * Collects the shop, email, order ID and bike name needed to activate a device, asks about app
 * tracking, and sends an activation request to the server. The shop list loads in the background
 * when the view model is built and feeds both the autocomplete filter and, in SydeLio builds, a
 * warning when the typed shop is not in the list. The path runs ActivateNowCommand,
 * ExecuteActivateNowCommand, ExecuteActivateAfterTracking, Activate, ActivateNow and then
 * RequestActivation, with a confirmation sent back afterwards without awaiting it. The result goes
 * to OnEndAuthCallBack, which going back also uses to report Register.
 */
using Acr.UserDialogs;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.Texts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace SydeLio.ViewModels
{
    public class ActivateNowViewModel : SimpleBaseViewModel
    {
        public List<Shop> Shops { get; set; } = new List<Shop>();

        public bool IsShopNameVisible => BuildDef.IsSydeLio;
        /// <summary>
        /// In SydeLio builds the rider types the shop, so it starts empty. Other builds use their
        /// fixed shop name, and the shop check below is skipped.
        /// </summary>
        public string ShopName { get; set;} = BuildDef.IsSydeLio? "": BuildDef.ShopName;
        public bool IsVisibleNeedHelpButton => BuildDef.ActivateNowPage_NeedHelpButton_IsVisible;
        public string ShopNameLabel { get; set; } = LocalizationResourceManager.Instance["ShopNameLabel"];
        public string EmailLabel { get; set; } = LocalizationResourceManager.Instance["EmailLabel"];
        /// <summary>
        /// RalteVan builds use their own label keys for the order ID and for the product name.
        /// </summary>
        public string OrderIdLabel { get; set; } = (BuildDef.IsRalteVan? LocalizationResourceManager.Instance["OrderIDMwLabel"]: LocalizationResourceManager.Instance["OrderIDLabel"]);
        public string BikeNameLabel { get; set; } = (BuildDef.IsRalteVan? LocalizationResourceManager.Instance["ProductNameLabel"]: LocalizationResourceManager.Instance["BikeNameLabel"]);
        public string Email { get; set; }
        public string OrderId { get; set; }
        public string BikeNameEntry { get; set; }
        public string ActivationWay { get; set; }
        /// <summary>
        /// Expression-bodied commands build a new Command object every time the property is read.
        /// </summary>
        public Command TapReadUserManulCommand => new Command(async () =>
        {
            await Launcher.OpenAsync(new Uri(Link.USER_MANUAL_ACTIVATION));
        });

        /// <summary>
        /// The binding parameter is text that bool.Parse must accept, such as "True" or "false".
        /// Any other text throws in ExecuteActivateNowCommand.
        /// </summary>
        public Command ActivateNowCommand => new Command<string>(async (a)=>
        {
            await ExecuteActivateNowCommand(a);
        });
        public Command GoBackCommand => new Command(() => ExecuteGoBackCommand());

        public DeviceDB DeviceToActivate { get; set; }

        public Action<Authentication> OnEndAuthCallBack { get; set; }

        private bool AllowTracking { get; set; }

        public ActivateNowViewModel(DeviceDB device, Action<Authentication> callBackFunction)
        {
            DeviceToActivate = device;
            OnEndAuthCallBack = callBackFunction;
            // Loading is not awaited. Until it finishes, Shops stays the empty list, so the
            // SydeLio shop check finds no match and filtering returns empty lists.
            Task.Run(async () => await GetShops());
        }
        
        public void ExecuteGoBackCommand()
        { 
            Log.Debug("Activate now ExecuteGoBackCommand");
            OnEndAuthCallBack(Authentication.Register);
        }

        public async Task GetShops()
        {
                Shops = await SelreVioApi.GetShops();
        }

        public async Task ExecuteActivateNowCommand(string tracking)
        {
            bool isTracking = bool.Parse(tracking);
            Log.Debug($"ExecuteActivateNowCommand {ShopName} commandTracking");
            if (isTracking)
            {
                // Activation continues inside the callback with whatever status the tracking
                // prompt produced.
                await IPermissions.Permission.RequestAppTrackingTransparency(async status =>
                {
                    await ExecuteActivateAfterTracking(status);
                });

            }
            else
            {
                // Skipping the prompt counts as Denied, so allow_tracking is sent as false.
                await ExecuteActivateAfterTracking(PermissionStatus.Denied);
            }
        }

        public async Task ExecuteActivateAfterTracking(PermissionStatus permission)
        {
            // This must be set before Activate runs, because RequestActivation copies it into the
            // request.
            AllowTracking = permission == PermissionStatus.Granted;
            Log.Debug($"Activation tracking permissions {AllowTracking}");
            if (BuildDef.IsSydeLio)
            {
                // String == is an exact, case-sensitive comparison, so typing "bike shop" when the
                // list holds "Bike Shop" still brings up the warning.
                if (!Shops.Exists(x => x.name == ShopName))
                {
                    bool result = await UserDialogs.Instance.ConfirmAsync(string.Format(LocalizationResourceManager.Instance["CheckShopName"], ShopName, OrderId, Email), LocalizationResourceManager.Instance["PopupWarningTitle"], LocalizationResourceManager.Instance["PopupIAmSure"], LocalizationResourceManager.Instance["PopupLetMeVerify"]);
                    // A false result means the rider chose to verify. The manual opens and nothing
                    // is sent.
                    if (!result)
                    {
                        await Launcher.OpenAsync(new Uri(Link.USER_MANUAL_ACTIVATION));
                        return;
                    }
                }
            }
            // Activate runs on the thread pool without being awaited, so this method returns
            // before activation ends and its bool result is dropped.
            Task.Run(async () => await Activate());
        }

        public List<string> GetFilteredShops(string text)
        {
            // Blank input gives null rather than an empty list, so callers must handle null.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            // Prefix match under the current culture, ignoring case: "ab" matches "Abbey Cycles"
            // but not "Cab Shop".
            return Shops.Where(x => x.name.StartsWith(text, StringComparison.CurrentCultureIgnoreCase)).Select(x => x.name).ToList();
        }

        public bool CheckFieldsActivateNow()
        {
            // Bike name is optional. Email, shop and order ID are required, and the email must
            // also pass Util.IsValidEmail.
            if (!string.IsNullOrWhiteSpace(Email) && Util.IsValidEmail(Email)
                && !string.IsNullOrWhiteSpace(ShopName) && !string.IsNullOrWhiteSpace(OrderId))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<bool> Activate()
        {
            // Fields are validated only here, after the tracking prompt and the shop warning have
            // already run.
            if (!CheckFieldsActivateNow())
            {
                Util.ToastAlert(LocalizationResourceManager.Instance["ToastCheckRegistrationInfo"]);
                return false;
            }
            var dialogs = UserDialogs.Instance;
            dialogs.ShowLoading(LocalizationResourceManager.Instance["ActivationLoading"]);

            Authentication akt = await ActivateNow();
            // The loading indicator stays visible until ActivateNow returns, including while its
            // Trial alert is waiting for the rider.
            dialogs.HideLoading();
            // The name is set on the device whatever the outcome, and before the callback runs.
            DeviceToActivate.GivenName = BikeNameEntry;
            OnEndAuthCallBack(akt);
            return true;
        }
        
        public async Task<ActivationResponse> RequestActivation()
        {
            Activation ra = new Activation
            {
                email = Email,
                shop_name = ShopName,
                order_id = OrderId,
                bike_name = BikeNameEntry,
                device_id = DeviceToActivate.DeviceId,
                device_name = DeviceToActivate.DeviceName,
                mac = DeviceToActivate.MacStr,
                fw_version = DeviceToActivate.FwVersion,
                allow_tracking = this.AllowTracking
            };
            return await SelreVioApi.RequestActivation(ra);
        }
        private async Task ConfirmActivation(int activationId, Authentication auth)
        {
            ActivationUpdateStatus aus = new ActivationUpdateStatus
            {
                status = (int)ApiDefs.ElsaRiaActivationStatusMap.GetValueOrDefault(auth, ElsaRiaActivationStatus.Pending)
            };

            await SelreVioApi.ConfirmActivation(activationId, aus);
        }


        /// <summary>
        /// Three outcomes are possible. No response gives None, a response with no code gives Trial
        /// after an info alert, and a code is checked locally to give the result.
        /// </summary>
        public async Task<Authentication> ActivateNow()
        {
            ActivationResponse ar = await RequestActivation();
            if (ar == null)
            {
                return Authentication.None;
            }
            else if (ar.code == null)
            {
                await UserDialogs.Instance.AlertAsync(LocalizationResourceManager.Instance["ToastRegistrationReceived"], LocalizationResourceManager.Instance["PopupInfoTitle"], LocalizationResourceManager.Instance["PopupOkAction"]);
                return Authentication.Trial;
            }
            else
            {
                // The key is the MAC string followed by the platform name, for example MacStr +
                // "Android".
                Authentication auth = Crypto.AuthenticateDevice(DeviceToActivate.MacStr + Device.RuntimePlatform, ar.code);
                Log.Debug("Activation code received");
                // The confirmation is discarded rather than awaited, so the result is returned at
                // once while the server is told about it.
                _ = ConfirmActivation(ar.id, auth);
                return auth;
            }
        }
    }
}
