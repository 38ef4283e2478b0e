/*
 * Feeds a dashboard view from incoming DashboardModel snapshots and handles two gestures.
 * UpdateDashboard builds a fresh GaugeModel and DashboardGarvevoLabelsViewModel from each
 * snapshot, stores the voltage in settings and mirrors the off-road flag into App.OffRoadMode.
 * AnimateFake instead steps random values into the current GaugeModel through reflection, one
 * property after another, and raises a single GaugeModel notification at the end.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Requests;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// Dashboard for the Garvevo layout; each update replaces the gauge and label models so
    /// bindings refresh as a whole.
    /// </summary>
    public class DashboardGarvevoViewModel : SimpleBaseViewModel
    {
        INavigation Navigation { get; set; }

        /// <summary>
        /// These public fields back Labels and GaugeModel; writing them directly skips change
        /// notification.
        /// </summary>
        public DashboardGarvevoLabelsViewModel _labels = new DashboardGarvevoLabelsViewModel();
        public GaugeModel _gaugeModel = new GaugeModel();

        public ICommand SwipeGoToSettingsCommand { get; }
        public ICommand TapResetTripCommand { get; }

        public DashboardGarvevoViewModel(INavigation _navigation)
        {
            Navigation = _navigation;

            // The settings swipe pops the current modal page rather than pushing a new one.
            SwipeGoToSettingsCommand = new Command(async () =>
            {
                await Navigation.PopModalAsync();
            });

            TapResetTripCommand = new Command(() =>
            {
                ExecuteResetTripCommand();
            });

            GaugeModel = new GaugeModel();
        }

        public DashboardGarvevoLabelsViewModel Labels
        {
            get => _labels;
            set => SetProperty(ref _labels, value);
        }

        public GaugeModel GaugeModel
        {
            get => _gaugeModel;
            set => SetProperty(ref _gaugeModel, value);
        }

        private void ExecuteResetTripCommand()
        {
            MessageService.SendOnce(Request.DisplayResetTripId14V01);
            // After the reset request, a TripAppRestart string message goes to
            // WeakReferenceMessenger recipients registered for string messages.
            WeakReferenceMessenger.Default.Send($"TripAppRestart");
        }

        public void UpdateDashboard(DashboardModel msg)
        {
            GaugeModel = new GaugeModel(msg);
            Labels = new DashboardGarvevoLabelsViewModel(msg);
            // Saved on every update, so MySettings always holds the latest voltage read.
            MySettings.Default.LatestVoltageRead = msg.Voltage;

            // Only OffRoadMode 1 counts as off-road; modes 0, 2 and 3 all make App.OffRoadMode
            // false.
            var isInOffRoadMode = msg.OffRoadMode == 1;
            // Written only when it differs, so an unchanged mode causes no assignment.
            if (isInOffRoadMode != App.OffRoadMode)
            {
                App.OffRoadMode = isInOffRoadMode;
            }
        }

        public async Task AnimateFake()
        {
            var RAND = new Random();

            // Next(1, 4) picks 1 to 3 because the upper bound is exclusive, as in every range
            // below.
            GaugeModel.Level = RAND.Next(1, 4);

            await AnimateProgress("Temperature", RAND.Next(10, 100));
            await AnimateProgress("Battery", RAND.Next(0, 100));
            await AnimateProgress("Speed", RAND.Next(0, 100));
            await AnimateProgress("PowerLeft", RAND.Next(0, 100));
            await AnimateProgress("PowerRight", RAND.Next(0, 100));
            await AnimateProgress("PowerLeftMax", RAND.Next(0, 100));
            await AnimateProgress("PowerRightMax", RAND.Next(0, 100));
            await AnimateProgress("PowerLeftValue", RAND.Next(0, 600));
            await AnimateProgress("PowerRightValue", RAND.Next(0, 600));
            // The intermediate steps are written into the existing GaugeModel instance; this
            // notification announces the whole model once every property is done.
            OnPropertyChanged("GaugeModel");
        }

        private async Task AnimateProgress(String property, int progress)
        {
            // The property is looked up by name and read as an int. A name that does not exist
            // makes GetProperty return null, and this line then throws.
            var startVal = (int)GaugeModel.GetType().GetProperty(property).GetValue(GaugeModel);

            if (progress == startVal){
              return;
            }

            // Moves in steps of 2 with a 2 ms pause per step. For example, going from 10 toward 15
            // writes 10, 12 and 14, then stops.
            if (progress <= startVal)
            {
                for (var i = (int)GaugeModel.GetType().GetProperty(property).GetValue(GaugeModel); i >= progress; i-=2)
                {
                    GaugeModel.GetType().GetProperty(property).SetValue(GaugeModel, i);
                    await Task.Delay(2);
                }
            }
            else
            {
                for (var i = (int)GaugeModel.GetType().GetProperty(property).GetValue(GaugeModel); i <= progress; i+=2)
                {
                    GaugeModel.GetType().GetProperty(property).SetValue(GaugeModel, i);
                    await Task.Delay(2);
                }
            }
        }
    }
}
