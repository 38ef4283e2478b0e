/*
 * Decides whether a device needs activation and, if so, drives the activation prompt.
 * AuthenticationCheck returns Dealer when debug mode without ForceAuth, the SkipAuth flag or the
 * user's CanSkipActivation allows a bypass; otherwise it returns the stored per-device result.
 * AuthDialog shows an action sheet, and the chosen button either returns a status directly or
 * opens a modal activation page that is given the caller's callback.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SydeLio.Models;
using SydeLio.State;
using Newtonsoft.Json;
using SydeLio.Services;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using SydeLio.ModelsApi;
using SydeLio.Utils.Extensions;
using SydeLio.Views;
using SydeLio.Languages;

namespace SydeLio.Utils
{
    public static class AuthHelper
    {
        public static async Task<Enums.Authentication> AuthenticationCheck(DeviceDB selectedDevice)
        {
            // Without a settings database the result falls back to None, which AuthDialog treats
            // as eligible for the trial option.
            var isAuthenticated = App.DB_Settings?.IsAuthenticatedDevice(selectedDevice) ?? Enums.Authentication.None;
            Util.sendInfoLogMessage($"DeviceCheck is: IsAuthenticated={isAuthenticated}");

            // debug and non debug https:
            if ((App.isDebugMode && !BuildConfig.Flags.ForceAuth) || BuildConfig.Flags.SkipAuth || AppState.Instance.CurrentUser.CanSkipActivation)
            {
                return Enums.Authentication.Dealer;
            }

            // non debug
            if (isAuthenticated == Enums.Authentication.OK)
            {
                return Enums.Authentication.OK;
            }

            return isAuthenticated;
        }

        public static async Task<Enums.Authentication> AuthDialog(
            DeviceDB selectedDevice,
            INavigation navigation,
            Enums.Authentication auth,
            Action<Enums.Authentication> callBackFunction)
        {
            string[] buttons = new[] { LocalizationResourceManager.Instance["ActivateNowAction"], LocalizationResourceManager.Instance["IHaveCodeAction"] };
            // Only a device with no stored authentication gets the trial button. Showing it also
            // sets the persisted app mode to Trial before the user picks anything.
            if (auth == Enums.Authentication.None)
            {
                MySettings.Default.AppMode = Enums.Authentication.Trial;
                buttons = Extension.ConcatArrays(buttons, new[] { LocalizationResourceManager.Instance["ContinueTrialAction"] });
            }

            string result = await UserDialogs.Instance.ActionSheetAsync(
                LocalizationResourceManager.Instance["PopupActivationRequiredTitle"],
                LocalizationResourceManager.Instance["PopupCancelAction"],
                null, // not destructive
                null, // default(CancellationToken)
                buttons
                );

            // The sheet returns the chosen button's text, so it is matched against the same
            // localized strings. Cancel or dismissal falls through to None.
            if (result == LocalizationResourceManager.Instance["ContinueTrialAction"])
            {
                return Enums.Authentication.Trial;
            }

            if (result == LocalizationResourceManager.Instance["ActivateNowAction"])
            {
                ActivateNowPage instance = new(selectedDevice, callBackFunction);
                await navigation.PushModalAsync(instance);
                // Reserved is returned while the modal page, built with callBackFunction, is still
                // open, so the final outcome isn't this return value.
                return Enums.Authentication.Reserved;
            }

            if (result == LocalizationResourceManager.Instance["IHaveCodeAction"])
            {
                ActivateWithCodePage instance = new(selectedDevice, callBackFunction);
                await navigation.PushModalAsync(instance);
                return Enums.Authentication.Reserved;
            }

            // Cancel
            return Enums.Authentication.None;
        }
    }
}
