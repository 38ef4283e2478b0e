/*
 * Activates a device from a code the rider types in, checking the code locally instead of calling
 * the server. The code is first checked against the device ID and then against the MAC string plus
 * the platform name. Only an OK result reaches OnEndAuthCallBack, and going back reports Register
 * through the same callback.
 */
using SydeLio.Models;
using SydeLio.Utils;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.Texts;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class ActivateWithCodeViewModel : SimpleBaseViewModel
    {
        public DeviceDB DeviceToActivate { get; set; }

        public string ActivationCodeEntry { get; set; }

        public Command ActivateWithCodeCommand => new Command(ActivateWithCode);

        public Command GoBackCommand => new Command(() => ExecuteGoBackCommand());

        public Action<Authentication> OnEndAuthCallBack { get; set; }


        public ActivateWithCodeViewModel(DeviceDB device, Action<Authentication> callBackFunction)
        {
            DeviceToActivate = device;
            OnEndAuthCallBack = callBackFunction;
        }

        public void ExecuteGoBackCommand()
        {
            Log.Debug("Activate now ExecuteGoBackCommand");
            OnEndAuthCallBack(Authentication.Register);
        }

        public void ActivateWithCode()
        {
            // An empty or whitespace code shows a toast and skips both checks.
            if (string.IsNullOrWhiteSpace(this.ActivationCodeEntry))
            {
                Util.ToastAlert(LocalizationResourceManager.Instance["ToastCheckActivationCodeInfo"]);
                return;
            }

            // Starts as WrongCode so that an exception during checking still ends in the failure
            // toast.
            Authentication auth = Authentication.WrongCode;
            try
            {
                auth = Crypto.AuthenticateDevice(DeviceToActivate.DeviceId, ActivationCodeEntry);
                if (auth != Authentication.OK)
                {
                    // The second attempt uses the same MAC-plus-platform key that
                    // ActivateNowViewModel uses for server-issued codes.
                    auth = Crypto.AuthenticateDevice(DeviceToActivate.MacStr + Xamarin.Forms.Device.RuntimePlatform, ActivationCodeEntry);
                }
            }
            catch (Exception ex)
            {
                Log.Debug($"Activation with code error {ex.Message}");
            }
            // Every result other than OK, including Trial, counts as failure here.
            if (auth == Authentication.OK)
            {
                OnEndAuthCallBack(auth);
            }
            else
            {
                Util.ToastAlert(LocalizationResourceManager.Instance["PromptRegistrationWithCodeFail"]);
            }
        }
    }
}
