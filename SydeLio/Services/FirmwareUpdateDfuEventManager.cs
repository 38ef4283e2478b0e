/*
 * Turns firmware-update (DFU) events into user feedback and server-side counters. The singleton's
 * constructor subscribes its handlers to the static DFUEvents and to the BLE adapter's
 * connection-lost event. SubscribeToDfuNrfEvents then supplies the progress dialog and firmware
 * item that every handler reads. Progress events rewrite the dialog. Success and each error kind
 * report an UpdateOk or UpdateFail count for the item's API id, show a toast and dispose the
 * dialog.
 */
using System;
using SydeLio.DFU;
using SydeLio.Languages;
using SydeLio.ModelsApi;
using SydeLio.Utils;
using SydeLio.ViewModels;
using Xamarin.Forms;

namespace SydeLio.Services
{
    public class FirmwareUpdateDfuEventManager
    {
        static FirmwareUpdateDfuEventManager _instance;
        /// <summary>
        /// Created on first access, so the first read of Instance is what attaches the handlers to
        /// DFU and BLE events.
        /// </summary>
        public static FirmwareUpdateDfuEventManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FirmwareUpdateDfuEventManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Both fields are set only by SubscribeToDfuNrfEvents; the handlers dereference
        /// _progressDialog without a null check, so that call has to come before any event.
        /// </summary>
        private FirmwareListLabelsViewModel _item;
        private Acr.UserDialogs.IProgressDialog _progressDialog;

        /// <summary>
        /// Each construction adds another set of handlers to the static DFUEvents, so instances
        /// created besides Instance would react to every event again.
        /// </summary>
        public FirmwareUpdateDfuEventManager()
        {
            DFUEvents.OnFimwareProgressChanged += OnProgressDFU;

            DFUEvents.OnSuccess += OnSuccessDFU;
            DFUEvents.OnError += OnErrorDFU;
            DFUEvents.OnResponseError += OnResponseErrorDFU;
            DFUEvents.OnExtendedError += OnExtendedErrorDFU;

            // The connection-lost handler is attached only if the plugin exposes an adapter at
            // construction time.
            var ba = Plugin.BLE.CrossBluetoothLE.Current.Adapter;
            if (ba != null)
            {
                ba.DeviceConnectionLost += Adapter_DeviceConnectionLost;
            }
        }

        /// <summary>
        /// Runs on any BLE connection loss the adapter reports and closes whatever progress dialog
        /// was last subscribed.
        /// </summary>
        void Adapter_DeviceConnectionLost(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
        {
            Log.Debug($"FWUpdateDfuEventManager received BleConnectionLost, {Util.IsConnected}");
            _progressDialog.Dispose();
        }

        private void OnSuccessDFU(TimeSpan elapsed)
        {
            Log.Debug($"Firmware success! {elapsed}");

            // The id comes from the item's API model through null-conditional access, so a missing
            // item or model sends a null id.
            SelreVioApi.IncreaseFirmwareDownload(new FirmwareReleaseIncreaseCountPostData
            {
                id = _item?.ApiModel?.id,
                type = FirmwareReleaseIncreaseCountType.UpdateOk
            });

            // TimeSpan.Minutes and Seconds are components, not totals: an update taking 1h 2m 5s
            // is shown as 2 and 5.
            Util.Toast(
                string.Format(AppResources.SW102DFUSuccess, elapsed.Minutes, elapsed.Seconds),
                2500);

            _progressDialog.Dispose();

            // Only the exact model strings DM02 and DM02C get the extra alert, which is posted to
            // the main thread and awaited there.
            if (_item?.ApiModel?.device_model == "DM02" || _item?.ApiModel?.device_model == "DM02C")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.DM02DFUWarning, AppResources.Warning);
                });
            }
        }

        private void OnProgressDFU(string fileName, float progress, TimeSpan elapsed)
        {
            // progress is a fraction; 0.4567 is logged as 45.67%.
            Util.sendInfoLogMessage($"Firmware progress {fileName} {100.0F * progress:F2}%, time {elapsed}");
            // On iOS the percentage is also written into the title, where F0 rounds, so 0.4567
            // shows 46%.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _progressDialog.Title = $"{100.0F * progress:F0}%\n\n" +
                                      $"Updating firmware\n" +
                                      $"{_item?.BuildType} {_item?.Version} {_item?.Type.Localized}\n" +
                                      $"Sending {fileName}...\n\n" +
                                      $"Elapsed {elapsed.Minutes}m {elapsed.Seconds}s\n";
            }
            else
            {
                _progressDialog.Title = $"Updating firmware\n" +
                                      $"{_item?.BuildType} {_item?.Version} {_item?.Type.Localized}\n" +
                                      $"Sending {fileName}...\n\n" +
                                      $"Elapsed {elapsed.Minutes}m {elapsed.Seconds}s\n";
            }
            // The cast truncates, so the same 0.4567 sets the bar to 45.
            _progressDialog.PercentComplete = (int)(100.0F * progress);
        }

        private void OnErrorDFU(string error)
        {
            Util.sendInfoLogMessage("Firmware ERROR: " + error);
            Util.ToastAlert(AppResources.ToastFirmwareUpdateError);

            // All three error handlers report the same UpdateFail count and differ only in the
            // logged text and toast message.
            SelreVioApi.IncreaseFirmwareDownload(new FirmwareReleaseIncreaseCountPostData
            {
                id = _item?.ApiModel?.id,
                type = FirmwareReleaseIncreaseCountType.UpdateFail
            });

            _progressDialog.Dispose();
        }

        private void OnResponseErrorDFU(DFUOperationResultCode error)
        {
            Util.sendInfoLogMessage("Response error: " + error);

            SelreVioApi.IncreaseFirmwareDownload(new FirmwareReleaseIncreaseCountPostData
            {
                id = _item?.ApiModel?.id,
                type = FirmwareReleaseIncreaseCountType.UpdateFail
            });

            Util.ToastAlert(AppResources.ToastFirmwareUpdateResponseError);

            _progressDialog.Dispose();
        }

        private void OnExtendedErrorDFU(DFUOperationExtendedErrorCode error)
        {
            Util.sendInfoLogMessage("Extended error: " + error);

            SelreVioApi.IncreaseFirmwareDownload(new FirmwareReleaseIncreaseCountPostData
            {
                id = _item?.ApiModel?.id,
                type = FirmwareReleaseIncreaseCountType.UpdateFail
            });

            Util.ToastAlert(AppResources.ToastFirmwareUpdateExtendedError);

            _progressDialog.Dispose();
        }

        /// <summary>
        /// Stores references only; call this before starting an update so the handlers show the
        /// right dialog and item.
        /// </summary>
        public void SubscribeToDfuNrfEvents(Acr.UserDialogs.IProgressDialog progressDialog, FirmwareListLabelsViewModel item)
        {
            _item = item;
            _progressDialog = progressDialog;
        }
    }
}
