/*
 * Backs the trip list screen. It fills an observable collection of trip row view models from
 * App.DB_Trips, leaving out trips whose type is "GPX". It exposes commands to reload, rename,
 * delete one trip, delete trips with almost no distance, import a ride CSV and request display
 * stats. Choosing a row highlights it, opens a detail page chosen by the trip type, then clears
 * the selection. Trips created elsewhere are inserted at the top, or replaced by key, on the main
 * thread. Both delete paths refuse the last added trip while a device is connected.
 */
using SydeLio.Languages;
using SydeLio.Messages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.Views;
using Acr.UserDialogs;
using Microcharts;
using Plugin.BLE.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using SydeLio.Utils.Definitions;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// View model for the list of trips overview.
    /// </summary>
    public class TripListViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Static, so the "yes and remember" choice applies to every instance of this view model.
        /// It starts as true again each time the process starts.
        /// </summary>
        public static bool isAskDelete = true;

        /// <summary>
        /// Keeps the last chosen row after _selectedItem is cleared, so its highlight can be reset
        /// on the next selection.
        /// </summary>
        TripListLabelsViewModel _previousSelectedItem;

        TripListLabelsViewModel _selectedItem;
        private bool isBusy;

        public INavigation Navigation { get; set; }

        public ObservableCollection<TripListLabelsViewModel> Items { get; set; }

        public Command LoadItemsCommand { get; set; }
        public Command<TripListLabelsViewModel> RenameTripCommand { get; set; }
        public Command GetStatsCommand { get; set; }
        public Command DeleteNoDistanceCommand { get; set; }
        public Command<TripListLabelsViewModel> DeleteTripCommand { get; set; }
        public Command ImportRideCsvCommand { get; set; }

        /// <summary>
        /// The currently selected item of the lists of trips.
        /// </summary>
        public TripListLabelsViewModel SelectedItem
        {
            get => _selectedItem;
            // Highlights and navigates, then stores null and raises PropertyChanged. The bound
            // list therefore shows no selection, and the same row can be picked again to reopen
            // its page.
            set
            {
                if(_previousSelectedItem != null)
                {
                    // Runs before the new value is applied. Choosing the same row twice resets its
                    // colour and then sets the selected colour again.
                    _previousSelectedItem.TripBackgroundColor = Util.GetResourceColor("TripListItemColorLight");
                }

                _selectedItem = value;

                if (_selectedItem != null)
                {
                    _selectedItem.TripBackgroundColor = Util.GetResourceColor("TripListItemSelectedColorLight");
                    NavigateToSelectedItem(_selectedItem);
                }

                _previousSelectedItem = _selectedItem;
                _selectedItem = null;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Matches on KeyId and swaps in a fresh row view model on the main thread. If no row has
        /// that key, nothing changes.
        /// </summary>
        internal void UpdateTrip(TripListDB tripListItem)
        {
            var newTrip = new TripListLabelsViewModel(tripListItem);
            for(int i = 0; i < Items.Count; ++i)
            {
                if (Items[i].Trip.KeyId == newTrip.Trip.KeyId)
                {
                    Device.BeginInvokeOnMainThread(() => Items[i] = newTrip);
                    return;
                }
            }
        }

        /// <summary>
        /// Flag to indicate whether the list is still loading new items.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        /// <summary>
        /// Each command forwards to a private method. The async ones are wrapped so that
        /// ExecuteLoadItemsCommand and ExecuteImportRideCsvCommand are awaited inside the command.
        /// </summary>
        public TripListViewModel(INavigation _navigation)
        {
            Navigation = _navigation;
            Items = new ObservableCollection<TripListLabelsViewModel>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            GetStatsCommand = new Command(() => ExecuteGetStatsCommand());

            RenameTripCommand = new Command<TripListLabelsViewModel>((TripListLabelsViewModel trip) => 
            {
                ExecuteRenameTripCommand(trip);
            });

            DeleteNoDistanceCommand = new Command(() => ExecuteDeleteNoDistanceCommand());

            DeleteTripCommand = new Command<TripListLabelsViewModel>((TripListLabelsViewModel trip) =>
            {
                ExecuteDeleteTripCommand(trip);
            });

            ImportRideCsvCommand = new Command(async () => await ExecuteImportRideCsvCommand());

            Log.Debug("initialize item view");
        }

        private async void ExecuteRenameTripCommand(TripListLabelsViewModel trip)
        {
            PromptResult result = await UserDialogs.Instance.PromptAsync(LocalizationResourceManager.Instance["PromptRenameRide"],
                                                       okText: Text.OK,
                                                       cancelText: LocalizationResourceManager.Instance["PopupCancelAction"],
                                                       placeholder: LocalizationResourceManager.Instance["PromptRenameRidePlaceholder"]);

            // A cancelled prompt leaves the name unchanged.
            if (!result.Ok)
                return;
            // Both the stored model and the row label are updated before saving, so the list shows
            // the new name without a reload. An empty entry confirmed with OK is saved as the name
            // unchanged.
            trip.Trip.Name = result.Text;
            trip.SetTripName(result.Text);

            App.DB_Trips.UpdateTripList(trip.Trip);
        }

        private async void ExecuteDeleteTripCommand(TripListLabelsViewModel trip)
        {
            var lastTripAdded = MySettings.Default.LastTripListAdded;
            // While connected, the most recently added trip is treated as the ride being recorded
            // and cannot be deleted.
            if(Util.IsConnected && lastTripAdded != null && trip.Trip.KeyId == lastTripAdded.KeyId)
            {
                Util.ToastAlert(LocalizationResourceManager.Instance["ToastDeleteRecordingRideWarning"]);
                return;
            }

            if (isAskDelete)
            {
                string[] buttons = {
                    LocalizationResourceManager.Instance["YesAndRemember"],
                    LocalizationResourceManager.Instance["DialogYes"]
                };
                var answer = await UserDialogs.Instance.ActionSheetAsync(
                    LocalizationResourceManager.Instance["PromptDeleteTrip"],
                    LocalizationResourceManager.Instance["PopupCancelAction"],
                    null, null, buttons);

                // Cancel or dismissing the sheet returns neither button text, so no delete
                // happens.
                if (answer == LocalizationResourceManager.Instance["DialogYes"])
                {
                    DeleteTrip(trip);
                }
                else if (answer == LocalizationResourceManager.Instance["YesAndRemember"])
                {
                    DeleteTrip(trip);
                    // Cleared only after the delete, so later deletes skip the action sheet.
                    isAskDelete = false;
                }
                return;
            }

            DeleteTrip(trip);
        }

        /// <summary>
        /// Runs the database delete on the calling thread while the loading overlay is shown, then
        /// removes the row.
        /// </summary>
        private void DeleteTrip(TripListLabelsViewModel trip)
        {
            UserDialogs.Instance.ShowLoading(LocalizationResourceManager.Instance["DeletingTripCompletely"]);
            Log.Debug("Execute_DeleteTrip_Clicked");
            App.DB_Trips.DeleteTrip(trip.Trip);
            Items.Remove(trip);
            UserDialogs.Instance.HideLoading();
        }

        private async Task ExecuteLoadItemsCommand()
        {
            // The IsBusy guard stops a second load from clearing and refilling Items while the
            // first is still running.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.Clear();
                // Where is lazy, so GetAllTrips runs on the worker thread but the "GPX" filter is
                // evaluated during the foreach below. If an exception occurs, it is logged and the
                // list keeps whatever rows were already added.
                var Trips = await Task.Run(() => App.DB_Trips.GetAllTrips().Where(t => t.TripType != "GPX"));
                foreach (var Trip in Trips)
                {
                    Items.Add(new TripListLabelsViewModel(Trip));
                }
            }
            catch (Exception ex)
            {
                Util.sendInfoLogMessage(ex.ToString());
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void ExecuteDeleteNoDistanceCommand()
        {
            // Matching rows are collected first because Items cannot be modified while the foreach
            // enumerates it.
            List<TripListLabelsViewModel> tripsToDelete = new List<TripListLabelsViewModel>();
            var lastTrip = MySettings.Default.LastTripListAdded;
            foreach (var item in Items)
            {
                // Trips with a Distance below 0.1 count as having no distance. The active trip is
                // skipped by the same rule as single deletes.
                if (item.Trip.Distance < 0.1)
                {
                    if (Util.IsConnected && lastTrip != null && item.Trip.KeyId == lastTrip.KeyId)
                    {
                        continue;
                    }
                    tripsToDelete.Add(item);
                }
            }
            // The count is shown even when it is zero. In that case confirming does nothing,
            // because the loop body never runs.
            if (await UserDialogs.Instance.ConfirmAsync(string.Format(LocalizationResourceManager.Instance["DeleteTripsNoDistance"], tripsToDelete.Count),
                                                        LocalizationResourceManager.Instance["PopupWarningTitle"],
                                                        LocalizationResourceManager.Instance["PopupOkAction"],
                                                        LocalizationResourceManager.Instance["PopupCancelAction"]))
            {
                using (var progress = UserDialogs.Instance.Progress(string.Format(LocalizationResourceManager.Instance["DeleteTripsNoDistanceProgress"], tripsToDelete.Count)))
                {
                    for (var i = 0; i < tripsToDelete.Count; i++)
                    {
                        // Set before each delete. With 4 trips it shows 0, 25, 50 and 75, and the
                        // dialog closes without showing 100.
                        progress.PercentComplete = i * 100 / tripsToDelete.Count;
                        await Task.Run(() =>
                        {
                            // The lambda captures i, which is safe here because each Task.Run is
                            // awaited before i increments.
                            App.DB_Trips.DeleteTrip(tripsToDelete[i].Trip);
                        });
                        Items.Remove(tripsToDelete[i]);

                    }
                }
            }
            
        }

        private async Task ExecuteImportRideCsvCommand()
        {
            // pick the file
            FileResult result = null;
            // An exception while picking is only logged. result stays null, so the method returns
            // below.
            try
            {
                var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS, new[] { "csv" } },
                    { DevicePlatform.Android, new[] { "csv" } }
                });

                result = await FilePicker.PickAsync(new PickOptions
                {
                    PickerTitle = "Select a Ride export",
                });
                if (result == null)
                {
                    Log.Debug("No file selected for import");
                    return;
                }
            }
            catch(Exception ex)
            {
                Log.Debug("Exception picking file " + ex.Message);
            }
            Log.Debug("file pick " + result?.FullPath);
            if (result == null)
            {
                return;
            }

            //check if its a valid ride
            string[] lines = await File.ReadAllLinesAsync(result?.FullPath);
            // export_version stays 0 unless one of the first two lines is a known header. When it
            // is 0, the import stops before any trip is created.
            int export_version = 0;
            Dictionary<string, int> headers_dict = new Dictionary<string, int>();
            string headers = "";
            var db = App.DB_Trips;

            int line_index = 0;
            // Skip 1st line with line when opened by excel
            while(line_index < 2 && line_index < lines.Length)
            {
                if(!lines[line_index].StartsWith("sep") && TripDetailsDB.TripCSVVersions.ContainsKey(lines[line_index]))
                {
                    headers = lines[line_index];
                    export_version = TripDetailsDB.TripCSVVersions[lines[line_index]];
                    break;
                }
                line_index++;
            }


            // Maps each column name to its index for TripDetailsDB to read rows. A repeated column
            // name makes Dictionary.Add throw. When no header was found, the empty string produces
            // one empty key before the version check returns.
            string[] header_split = headers.Split(";");
            for (var j = 0; j < header_split.Length; j++)
            {
                headers_dict.Add(header_split[j], j);
            }

            if(export_version == 0)
            {
                Log.Debug("Not a supported file to import");
                return;
            }

            (TripListDB TripListItem, TripSummaryDB TripSummary) = db.InitialiseTripSummary(result.FileName ?? "", "App");

            var startingTime = DateTime.UtcNow;
            await Task.Run(() =>
            {
                var progress = UserDialogs.Instance.Progress("Importing file...\n\n");
                try
                {
                    // Data starts on the line after the header. With a "sep" line, the header at
                    // index 1 puts the first row at index 2.
                    line_index += 1;
                    while (line_index < lines.Length)
                    {
                        TripDetailsDB detail = new TripDetailsDB(TripSummary.KeyId, headers_dict, lines[line_index], export_version);
                        db.InsertTripDetailLock(detail);

                        // Overwritten on every row, so the saved Distance is the last row's value.
                        TripListItem.Distance = detail.Distance;
                        TripSummary.Distance = detail.Distance;

                        // For 101 lines with the header at index 0, the last row at index 100
                        // gives 100*100/101 = 99.
                        progress.PercentComplete = line_index * 100 / lines.Length;

                        line_index += 1;
                    }
                    // The summary is written only after all rows are inserted. If a row throws,
                    // the finally block still closes the dialog but this update is skipped, and
                    // rows already inserted remain.
                    db.UpdateTripSummary(TripListItem, TripSummary);
                }
                finally
                {
                    progress?.Dispose();
                }
                TimeSpan duration = DateTime.UtcNow - startingTime;
                Log.Debug($"Importing took {duration}");
            });
        }

        private void ExecuteGetStatsCommand()
        {
            // Sends the display stats request once through MessageService and does not wait for a
            // reply here.
            MessageService.SendOnce(Request.DisplayStatsId0BManual);
        }

        /// <summary>
        /// Adds a new trip the trip list.
        /// </summary>
        /// <param name="trip"></param>
        public async void AddTrip(TripListDB trip)
        {
            // Index 0 puts the newest trip first. The insert is marshalled to the main thread
            // because the collection is bound to the UI. A null trip is ignored.
            if(trip != null)
                await Device.InvokeOnMainThreadAsync(() => Items.Insert(0, new TripListLabelsViewModel(trip)));
        }

        /// <summary>
        /// Creates an entry in the display stats table and creates a new one in the trip list.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageType"></param>
        internal void InsertDisplayStats(ByteArrayEventMessage message, string messageType)
        {
            // When the extractor reports invalid data, a failure toast is shown and nothing is
            // stored.
            var displayLogExtractor = new DisplayStatsExtractor(message.ReadBytes, 2);
            if (!displayLogExtractor.IsValid)
            {
                Util.ToastResult(message.Event, displayLogExtractor.IsValid, 2500);
                return;
            }
            var tripDisplayStatsDetailsDB = new TripDisplayStatsDetailsDB(displayLogExtractor.Extract);
            // If App.DB_Trips is null, newTrip is null and AddTrip does nothing.
            var newTrip = App.DB_Trips?.InsertTripDisplayStats(tripDisplayStatsDetailsDB, messageType);
            AddTrip(newTrip);
        }

        /// <summary>
        /// Handler for whenever the user selects a trip list item.
        /// Navigates their selection to the details page for displaying the details.
        /// </summary>
        /// <param name="selectedItem"></param>
        private async void NavigateToSelectedItem(TripListLabelsViewModel selectedItem)
        {
            if (selectedItem == null)
                return;

            var tripListSelected = selectedItem.Trip;

            ContentPage newPage = null;
            // "App" trips open the summary page and any type containing "Display" opens the
            // display stats page. Other types, or a missing database record, show the no-trip
            // toast without navigating.
            if (tripListSelected.TripType == "App")
            {
                var tripSummary = App.DB_Trips.GetTripSummary(tripListSelected.KeyId);
                if (tripSummary != null)
                {
                    newPage = new TripSummaryPage(tripSummary);
                }
                else
                {
                    Util.ToastAlert(LocalizationResourceManager.Instance["ToastNoTrip"]);
                    return;
                }
            }
            else if(tripListSelected.TripType.Contains("Display"))
            {
                var tripDisplayStats = App.DB_Trips.GetTripDisplayStats(tripListSelected.KeyId);
                if (tripDisplayStats != null)
                {
                    newPage = new TripDisplayStatsDetailPage(tripDisplayStats);
                }
                else
                {
                    Util.ToastAlert(LocalizationResourceManager.Instance["ToastNoTrip"]);
                    return;
                }
                
            }
            else
            {
                Util.ToastAlert(LocalizationResourceManager.Instance["ToastNoTrip"]);
                return;
            }
            await Navigation.PushAsync(newPage);
        }

        
    }
}
