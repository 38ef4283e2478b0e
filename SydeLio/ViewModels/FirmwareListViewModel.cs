/*
 * Lists firmware releases fetched from the remote API. A tapped release either opens its release
 * notes or, when a target device is set, is downloaded, unzipped and flashed over DFU. A load
 * stores the raw result in _firmwareList, and FilterFirmwares rebuilds Items from that cache, so
 * turning the filter on or off never triggers another fetch. The SelectedItem setter starts
 * navigation or an update, then clears the selection so the same row can be tapped again. A
 * firmware id entered by the user is saved to settings and sent with every later load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SydeLio.DFU;
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FileHandlers;
using SydeLio.Views;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class FirmwareListViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// A new id for each instance, written into the creation log line next to TAG so that log
        /// entries from different instances can be told apart.
        /// </summary>
        Guid TAG_ID = Guid.NewGuid();

        public INavigation Navigation { get; set; }
        public ObservableCollection<FirmwareListLabelsViewModel> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command GetSpecificFirmwareCommand { get; set; }
        public Command<FirmwareListLabelsViewModel> ShowReleaseNotesCommand { get; set; }
        /// <summary>
        /// CurrentDeviceName is derived from this value, so its change is raised here by hand.
        /// </summary>
        public DeviceDB DeviceToUpdate { get => deviceToUpdate; set { deviceToUpdate = value; OnPropertyChanged(nameof(this.CurrentDeviceName)); } }

        IProgressDialog ProgressDialog { get; set; }
        
        private static string TAG = "FirmwareListViewModel";
        public string CurrentDeviceName => DeviceToUpdate?.DeviceName; 


        bool isBusy;
        FirmwareListLabelsViewModel _previousSelectedItem;
        FirmwareListLabelsViewModel _selectedItem;
        /// <summary>
        /// Users who cannot see all releases start with filtering on, and because IsFilterVisible
        /// reads the same flag, they get no toggle to turn it off.
        /// </summary>
        private bool _isFilterEnabled = !AppState.Instance.CurrentUser.CanSeeAllFirmwareReleases;
        private DeviceDB deviceToUpdate;
        private List<FirmwareReleaseApiModel> _firmwareList;

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public bool IsFilterVisible => AppState.Instance.CurrentUser.CanSeeAllFirmwareReleases;

        public bool IsFilterEnabled
        {
                    get { return _isFilterEnabled; }
                    set {
                        // Store the flag first, because FilterFirmwares reads IsFilterEnabled
                        // while it rebuilds Items from the cached list.
                        SetProperty(ref _isFilterEnabled, value);
                        FilterFirmwares();
                    }
        }

        public FirmwareListLabelsViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Give the previously tapped row its normal color back before another row is
                // highlighted.
                if (_previousSelectedItem != null)
                {
                    _previousSelectedItem.TripBackgroundColor = Util.GetResourceColor("TripListItemColorLight");
                }

                _selectedItem = value;

                if (_selectedItem != null)
                {

                    _selectedItem.TripBackgroundColor = Util.GetResourceColor("TripListItemSelectedColorLight");
                    NavigateToSelectedItem(_selectedItem);
                }

                // The tapped item is kept as the previous item so its color can be reset on the
                // next tap. For example, tap A and A is highlighted; tap B and A is reset while B
                // is highlighted. Clearing _selectedItem and raising the change leaves the list
                // with no selection, so tapping the same row again still runs this setter.
                _previousSelectedItem = _selectedItem;
                _selectedItem = null;
                OnPropertyChanged(nameof(SelectedItem));

            }
        }
        public FirmwareListLabelsViewModel UpdatingItem { get; set; }

        public FirmwareListViewModel(INavigation _navigation)
        {
            Navigation = _navigation;

            Items = new ObservableCollection<FirmwareListLabelsViewModel>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            
            ShowReleaseNotesCommand = new Command<FirmwareListLabelsViewModel>
                (async (FirmwareListLabelsViewModel item) => { await ExecuteShowReleaseNotesCommand(item); }
            );

            GetSpecificFirmwareCommand = new Command
            (async (item) => { await ExecuteGetSpecificFirmwareCommand(); }
            );

            Log.Debug($"Created {TAG} {TAG_ID}");
        }

        private async Task ExecuteShowReleaseNotesCommand(FirmwareListLabelsViewModel item)
        {
            await Navigation.PushAsync(new FirmwareReleaseDetailPage(item));
        }

        private async Task ExecuteGetSpecificFirmwareCommand()
        {
                // The dialog accepts up to 50 characters of free text, which is taken as a
                // firmware release id.
                var prompConfig = new PromptConfig()
                {
                    Title = AppResources.GetHiddenFwPromptTitle,
                    Message = AppResources.GetHiddenFwPromptMessage,
                    MaxLength = 50,
                    InputType = InputType.Default,
                    CancelText = AppResources.PopupCancelAction,
                    OkText = AppResources.PopupOkAction,
                };
                var result = await UserDialogs.Instance.PromptAsync(prompConfig);
                if (result.Ok)
                {
                    // Any non-null text, even an empty one, replaces the stored id and is saved
                    // before the reload, so this load and every later one send it.
                    if (result.Text != null)
                    {
                        StoredSettings.SpecificFirmwareId = result.Text;
                        StoredSettings.Save();
                        ExecuteLoadItemsCommand();
                    }
                }
        }

        private async void NavigateToSelectedItem(FirmwareListLabelsViewModel selectedItem) 
        {
            // With no target device the tap only shows release notes; with a device it starts the
            // update flow.
            if (DeviceToUpdate == null)
            {
                await ExecuteShowReleaseNotesCommand(selectedItem);
            }
            else
            {
                UpdateFirmware(selectedItem);
            }
        }

        async Task ExecuteLoadItemsCommand()
        {
            // The IsBusy guard drops a load request while one is already running, and the finally
            // block always resets it.
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // The network call runs on a background thread and sends the stored specific
                // firmware id together with the shop name.
                var list = await Task.Run(() => SelreVioApi.GetFirmwareRelease(new FirmwareReleasePostData { id = StoredSettings.SpecificFirmwareId, shop = BuildDef.ShopName }));

                _firmwareList = list;

                FilterFirmwares();
            }
            catch (Exception ex)
            {
                // On failure the error is only logged; _firmwareList and Items keep their previous
                // contents.
                Util.sendInfoLogMessage(ex.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void FilterFirmwares()
        {
            // Items is cleared before the null check, so a missing list leaves the view empty.
            Items.Clear();

            if (_firmwareList == null) return;

            foreach (var data in _firmwareList)
            {
                // With the filter on, releases whose device_model does not match the current
                // device name are skipped. When no device is set, a null name is passed.
                if (IsFilterEnabled && !BtDeviceNames.IsCompatibleWithDeviceModel(DeviceToUpdate?.DeviceName, data.device_model)) continue;
                
                Items.Add(new FirmwareListLabelsViewModel(data));
            }
        }

        private async void UpdateFirmware(FirmwareListLabelsViewModel item)
        {
            var confirm = await UserDialogs.Instance.ConfirmAsync(
                "Are you sure you want to update " + DeviceToUpdate.NameWithMac + " to firmware " + item.BuildType + " " + item.Type.Localized + " v" + item.Version + "?",
                "Alert",
                "Yes",
                "Cancel");

            if (!confirm) return;

            // The item being flashed is exposed to the view for the length of the update.
            this.UpdatingItem = item;

            // If the release has no file entry, the URL is null.
            string url = item.ApiModel.file?.file;
            string fullFilePath = FileHandler.GetFullFilePath(url);
            bool success = await SelreVioApi.GetFile(url, fullFilePath, true);
            // The toast shows for 2500 ms whether the download succeeded or not.
            Util.ToastResult(LocalizationResourceManager.Instance["ToastFileDownloadMsg"], success, 2500);

            if (!success) return;

            // The download counter is reported only after the file has been fetched successfully.
            SelreVioApi.IncreaseFirmwareDownload(new FirmwareReleaseIncreaseCountPostData
            {
                id = item.ApiModel.id,
                type = FirmwareReleaseIncreaseCountType.Download
            });

            // The archive is split into two streams: Item1 is used as the init file and Item2 as
            // the firmware image.
            var initFirmware = FileHandler.UnzipNrfFirmware(fullFilePath);
            Stream initFile = initFirmware.Item1;
            Stream firmwareFile = initFirmware.Item2;


            Log.Debug("Starting DFU...");

            // The progress dialog is handed to the event manager together with the item, so that
            // DFU events can update its text while the flash runs.
            ProgressDialog = UserDialogs.Instance.Progress("Updating firmware\n\nConnecting\n\nElapsed 0m 0s\n", null, null, true);
                
            FirmwareUpdateDfuEventManager.Instance.SubscribeToDfuNrfEvents(ProgressDialog, item);

            // After a successful update the page closes itself; the handler is subscribed to the
            // static event only while this update runs.
            Action<TimeSpan> onSuccess = (timeElapsed) =>
            {
                _ = Navigation.PopAsync();
            };
            // The handler is attached before Start, so a success raised during the update closes
            // this page.
            DFUEvents.OnSuccess += onSuccess;

            DfuNrf dfuNrf = new DfuNrf();
            await dfuNrf.Start(DeviceToUpdate, firmwareFile, initFile);
            // Once Start returns, the handler is removed so the static event no longer holds this
            // instance.
            DFUEvents.OnSuccess -= onSuccess;

            Log.Debug("Finished DFU...");

            // Both streams are closed only after DFU has finished with them; the null checks cover
            // an unzip that yielded no stream.
            firmwareFile?.Close();
            initFile?.Close();
        }
    }
}
