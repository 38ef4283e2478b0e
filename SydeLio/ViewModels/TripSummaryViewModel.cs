/*
 * Backs the trip summary page for one stored trip, providing unit strings and duration labels plus
 * a command that writes the trip's detail rows to a CSV file in the cache directory and then opens
 * the platform share sheet. The file starts with a "sep=;" line and the newest header of
 * TripDetailsDB.TripCSVVersions, the layout that TripListViewModel's import reads back.
 */
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using System;
using Xamarin.Forms;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Languages;
using Xamarin.Essentials;
using SydeLio.Views;
using Microcharts;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using System.Linq;
using System.IO;
using SydeLio.Utils.Definitions;
using Acr.UserDialogs;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// ViewModel of the TripSummary page .
    /// </summary>
    internal class TripSummaryViewModel : SimpleBaseViewModel
    {
        public string BrandName { get; set; } = LocalizationResourceManager.Instance["BrandName"];
        public string DistanceUnit { get => UnitsModel.Distance; }
        public string SpeedUnit { get => UnitsModel.Speed; }
        public string EfficiencyUnit { get => UnitsModel.Efficiency; }
        public string AltitudeUnit { get => UnitsModel.Altitude; }
        public string MovingTimeLabel { get; set; } = "minutes";
        public string TotalTimeLabel { get; set; } = "minutes";
        public TripSummaryDB TripSummary { get; set; }
        public Command ExportToCsvCommand { get; set; }

        public bool IsBrandTextVisible { get; set; } = BuildDef.IsBrandTextVisible;
        private string _brandImgSoruce = "";
        public bool IsBrandImgVisible => !IsBrandTextVisible;
        public string BrandImgSource
        {
            get => _brandImgSoruce;
            set => SetProperty(ref _brandImgSoruce, value);
        }

        /// <summary>
        /// Structure the summary string and the duration strings.
        /// </summary>
        /// <param name="tripSummary">The trip to structure them from.</param>
        public TripSummaryViewModel(TripSummaryDB tripSummary)
        {
            TripSummary = tripSummary;

            // The unit word is chosen from each duration's length in milliseconds, so moving and
            // total time can show different units.
            MovingTimeLabel = UnitsModel.GetElapsedTimeUnit(TimeSpan.FromMilliseconds(TripSummary.RunningTime));
            TotalTimeLabel = UnitsModel.GetElapsedTimeUnit(TimeSpan.FromMilliseconds(TripSummary.TotalTime));
            ExportToCsvCommand = new Command(async () => ExecuteExportToCsvCommand());
            BrandImgSource = BuildDef.BrandImgBlackSource;
        }


        /// <summary>
        /// Export the trip to a CSV file and opens the share menu.
        /// </summary>
        private async void ExecuteExportToCsvCommand()
        {
            // Define filename to export
            string filename = "Trip_"
                + BuildDef.ShopName
                + "_" + TripSummary.DateTime.ToString("yyyyMMdd_HHmm")
                + ".csv";

            // Create the File.
            var file = Path.Combine(FileSystem.CacheDirectory, filename);

            // The file name carries the trip time down to the minute, so a second export of the
            // same trip reuses the path.
            using (var progress = UserDialogs.Instance.Progress(LocalizationResourceManager.Instance["GeneratingFile"] + "...\n\n"))
            {
                Log.Debug("trip loading start");
                var allTrips = App.DB_Trips.GetAllTripDetails(TripSummary.KeyId);
                Log.Debug("trip loading finish");
                // WriteAllText creates or truncates the file, so any earlier export at this path
                // is replaced; all later writes append.
                File.WriteAllText(file, "sep=;\n");

                // Write header with latest version
                var version = TripDetailsDB.TripCSVVersions.Values.Max();
                // Picks the header whose version number is highest, so exports always use the
                // newest column layout.
                var header = TripDetailsDB.TripCSVVersions.Keys.First(k => TripDetailsDB.TripCSVVersions[k] == version) + "\n";
                await File.AppendAllTextAsync(file, header);

                int linesWritten = 0;
                foreach (var detail in allTrips)
                {
                    // Progress is set before each row: with 400 rows, row 200 shows 50 percent.
                    // With no rows the loop body never runs, so Count is never a zero divisor.
                    progress.PercentComplete = linesWritten * 100 / allTrips.Count;
                    await File.AppendAllTextAsync(file, detail.ExportLine);
                    linesWritten += 1;
                }

                Log.Debug("trip write to file finish");
            }
            // Call share menu
            await Share.RequestAsync(new ShareFileRequest
            {
                Title = "Share Ride",
                File = new ShareFile(file)
            });
        }

    }
}
