/*
 * Shows estimated range per assist level as two bar charts, one for road and one for off-road, for
 * the selected device. The user picks a battery and a charge percentage. Either change rebuilds
 * the stats from the trips database and replaces the charts, setting each entry's remaining
 * battery energy from the chosen battery at that percentage. Loading is skipped while the
 * constructor runs and whenever no device is selected. Reset asks for confirmation, broadcasts a
 * reset message, clears the device's stored stats and redraws the charts from freshly initialized
 * maps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Models;
using SydeLio.ModelsDB;
using SydeLio.Utils;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Texts;
using Microcharts;
using SkiaSharp;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using SydeLio.Utils.Definitions;
using SydeLio.Languages;

namespace SydeLio.ViewModels
{
    public class RangeStatsViewModel : SimpleBaseViewModel
    {
        private INavigation Navigation { get; set; }
        public Command GoBackCommand { get; set; }
        public Command LoadRangeStatsCommand { get; set; }
        public Command ResetStatsCommand { get; set; }
        /// <summary>
        /// The delegate rebuilds the label text from the localized word and the current distance
        /// unit each time it is evaluated.
        /// </summary>
        public LocalizedString DistanceLabel { get; } = new LocalizedString(() => $"{AppResources.RangeDistance} ({UnitsModel.Distance})");
        public IList<PickerByte> BatteryUsedList => Defs.BatteryUsedEntries;
        PickerByte _selectedBatteryUsed;
        public PickerByte SelectedBatteryUsed
        {
            get => _selectedBatteryUsed;
            set
            {
                if (_selectedBatteryUsed != value)
                {
                    _selectedBatteryUsed = value;
                    // value must be non-null, and its Value must be a valid index into Batteries.
                    BatteryUsed = MySettings.Default.DisplaySettings.Batteries[value.Value];
                    UpdateBatteryLabels();
                    Log.Debug("SelectedBatteryUsed changed");
                    // During construction this call returns at once, because IsCreating is still
                    // true.
                    ExecuteLoadRangeStatsCommand();
                    OnPropertyChanged(nameof(SelectedBatteryUsed));
                }
            }
        }
        public BatteryModel BatteryUsed { get; set; } = MySettings.Default.DisplaySettings.BatteryUsed;

        public void UpdateBatteryLabels()
        {
            // The format {value,3:F0} rounds to no decimals and right-aligns the result in three
            // characters, so 85.6 becomes " 86".
            BatteryStats = $"{AppResources.BatteryPercent}: {BatteryUsed.CapacityPercent,3:F0}%, {AppResources.EnergyLowercase}: {BatteryUsed.RemainingEnergy:F0}wh";
            // Setting the percentage here can rebuild BatteryStats again and reload the stats if
            // its whole-number part changed.
            BatteryPercentage = BatteryUsed.CapacityPercent;
        }
        public string _batteryStats = "Battery percentage: 100% energy: 400wh";
        public string BatteryStats
        {
            get => _batteryStats;
            set => SetProperty(ref _batteryStats, value);
        }

        public double _batteryPercentage = 100;
        public double BatteryPercentage
        {
            get => _batteryPercentage;
            set
            {
                // Only a change in the whole-number part rebuilds the label and reloads the stats.
                // For example, 80.2 to 80.9 just stores the value, while 80.9 to 81.0 reloads.
                if (Math.Truncate(_batteryPercentage) != Math.Truncate(value))
                {
                    BatteryStats = $"{AppResources.BatteryPercent}: {value,3:F0}%, {AppResources.EnergyLowercase}: {BatteryUsed.GetRemainingEnergy((int)value):F0}wh";
                    Log.Debug("BatteryPercentage changed");
                    // The value is stored before the reload so that InitEntries reads the new
                    // percentage. The second SetProperty then finds it equal and does nothing.
                    SetProperty(ref _batteryPercentage, value);
                    ExecuteLoadRangeStatsCommand();
                }
                SetProperty(ref _batteryPercentage, value);
            }
        }
        private RangeStatsModel RangeStats { get; set; }

        public ObservableCollection<ChartEntry> EntriesRoad { get; set; }
        public ObservableCollection<ChartEntry> EntriesOffRoad { get; set; }
        public BarChart ChartRoad { get; set; }
        public BarChart ChartOffRoad { get; set; }
        private string MacSelected => MySettings.Default?.SelectedDevice?.MacStr;
        /// <summary>
        /// True while the constructor runs, so setters it triggers skip loading stats.
        /// </summary>
        private bool IsCreating = true;

        public RangeStatsViewModel(INavigation navigation)
        {
            Log.Debug("creating RangeStatsViewModel");
            Navigation = navigation;
            GoBackCommand = new Command(() => { ExecuteGoBackCommand(); });
            LoadRangeStatsCommand = new Command(() => { ExecuteLoadRangeStatsCommand(); });
            ResetStatsCommand = new Command(() => { ExecuteResetStatsCommand(); });
            RangeStats = new RangeStatsModel();
            // Assigning SelectedBatteryUsed runs its setter, which sets BatteryUsed and the
            // labels, but its load is skipped. The constructor itself never loads the stats; that
            // happens later through LoadRangeStatsCommand or a change of battery or percentage.
            SelectedBatteryUsed = BatteryUsedList.GetFirstOrDefault((byte)MySettings.Default.DisplaySettings.BatteryUsedIndex);
            // This overwrites the battery the setter picked from Batteries with the settings' own
            // BatteryUsed.
            BatteryUsed = MySettings.Default.DisplaySettings.BatteryUsed;
            UpdateBatteryLabels();
            IsCreating = false;
            Log.Debug("finish creating RangeStatsViewModel");
        }

        void UpdateCharts()
        {
            // New chart objects are created every time. Views only pick them up through the
            // notifications in UpdateChartViewModel.
            ChartRoad = new BarChart()
            {
                Entries = EntriesRoad,
                LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 40,
                BackgroundColor = SKColors.Transparent
            };
            ChartOffRoad = new BarChart()
            {
                Entries = EntriesOffRoad,
                LabelOrientation = Orientation.Horizontal,
                ValueLabelOrientation = Orientation.Horizontal,
                LabelTextSize = 40,
                BackgroundColor = SKColors.Transparent
            };
        }

        void ExecuteGoBackCommand()
        {
            Navigation.PopModalAsync();
        }


        public ObservableCollection<ChartEntry> InitEntries(string mac, Modes mode)
        {
            ObservableCollection<ChartEntry> entries = new ObservableCollection<ChartEntry>();
            // Only records whose AssistLevel appears in this array become chart entries.
            int[] levels = StaticUtils.GetLevelsArray();
            IList<RangeStatsDB> list = RangeStats.GetList(mac, mode);
            foreach (RangeStatsDB stats in list)
            {
                Util.sendInfoLogMessage(string.Format("{0}", stats), "InitEntries", "/Users/developer/proj/sydelioxamarin/SydeLio/SydeLio/ViewModels/RangeStatsViewModel.cs", 149);
                if (levels.Contains(stats.AssistLevel))
                {
                    // Each kept record's remaining energy is overwritten for the current
                    // percentage, truncated to int first, so 80.9 counts as 80.
                    stats.RemainingBatEnergy = BatteryUsed.GetRemainingEnergy((int)BatteryPercentage);
                    entries.Add(new RangeChartEntry(stats));
                }
            }
            return entries;
        }


        void ExecuteLoadRangeStatsCommand()
        {
            Log.Debug($"ExecuteLoadRangeStatsCommand {IsCreating}");
            if (IsCreating) return;
            if (MacSelected == null)
            {
                Log.Debug("ExecuteLoadRangeStatsCommand MacSelected is null");
                return;
            }
            // InitRangeMaps runs before Add on every load, and the reset path calls it in the same
            // place.
            RangeStats.InitRangeMaps(MacSelected);
            RangeStats.Add(App.DB_Trips.GetRangeStats(MacSelected));
            EntriesRoad = InitEntries(MacSelected, Modes.Road);
            EntriesOffRoad = InitEntries(MacSelected, Modes.OffRoad);
            UpdateCharts();
            // Entries and charts are replaced as whole objects, so views see them only after these
            // change notifications.
            UpdateChartViewModel();
        }



        async void ExecuteResetStatsCommand()
        {

            Log.Debug("ExecuteResetStatsCommand");
            if (MacSelected == null)
            {
                Log.Debug("ExecuteResetStatsCommand MacSelected is null");
                return;
            }
            var result = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(LocalizationResourceManager.Instance["PopupResetRangeStats"], LocalizationResourceManager.Instance["PopupWarningTitle"], LocalizationResourceManager.Instance["PopupOkAction"], LocalizationResourceManager.Instance["PopupCancelAction"]);
            // Cancelling leaves the database and the charts untouched.
            if (!result) return;
            // Listeners for this message are notified before the device's database rows are
            // cleared.
            WeakReferenceMessenger.Default.Send<string>("ResetTripRangeStats");
            App.DB_Trips.ResetRangeStats(MacSelected);
            RangeStats.InitRangeMaps(MacSelected);
            // Unlike a load, the stats are not re-read from the database here, so the charts show
            // only what InitRangeMaps leaves in the maps.
            EntriesRoad = InitEntries(MacSelected, Modes.Road);
            EntriesOffRoad = InitEntries(MacSelected, Modes.OffRoad);
            UpdateCharts();
            UpdateChartViewModel();
        }

        public void UpdateChartViewModel()
        {
            // All four properties are announced together, because the entries and the charts are
            // all replaced on every load or reset.
            OnPropertyChanged(nameof(EntriesRoad));
            OnPropertyChanged(nameof(EntriesOffRoad));
            OnPropertyChanged(nameof(ChartRoad));
            OnPropertyChanged(nameof(ChartOffRoad));
        }
    }
}
