/*
 * Presents a BafangMotorTorqueLiveModel as formatted strings for a torque dashboard. Assigning
 * Dashboard raises a notification for each derived string, so the view rereads them all from the
 * new model.
 */
using SydeLio.Models;
using SydeLio.Utils;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class DashboardTorqueViewModel : SimpleBaseViewModel
    {
        private BafangMotorTorqueLiveModel _dashboard;
        public BafangMotorTorqueLiveModel Dashboard
        {
            get => _dashboard;
            set
            {
                // The extra names raised here belong to the computed properties below, which have
                // no setters of their own.
                SetProperty(ref _dashboard, value);

                OnPropertyChanged("TorqueVoltage");
                OnPropertyChanged("LevelHighTime");
                OnPropertyChanged("LevelLowTime");
                OnPropertyChanged("SpeedSignalLevel");
                OnPropertyChanged("SpeedSignalLevel");
                OnPropertyChanged("SpeedSignalACC");
                OnPropertyChanged("HumanPower");
                OnPropertyChanged("CadenceRpm");
                OnPropertyChanged("TorqueKg");
            }
        }

        public DashboardTorqueViewModel(BafangMotorTorqueLiveModel model)
        {
            Dashboard = model;
        }

        public string BrandName => LocalizationResourceManager.Instance["BrandName"];


        public string TorqueVoltage
        {
            get => $"{Dashboard.TorqueVoltagemV:F0}";
        }
        /// <summary>
        /// Width 3 right-aligns the value, so 7 becomes "  7".
        /// </summary>
        public string LevelHighTime => $"{Dashboard.LevelHighTime,3:F0}";
        public string LevelLowTime => $"{Dashboard.LevelLowTime,3:F0}";
        public string SpeedSignalLevel => $"{Dashboard.SpeedSignalLevel:F0}";
        public string SpeedSignalACC => $"{Dashboard.SpeedSignalACC:F0}";
        public string CadenceRpm => $"{Dashboard.PedalCadenceRpm:F0}";
        /// <summary>
        /// Torque is the only value kept to one decimal; the others are rounded to whole numbers by
        /// F0.
        /// </summary>
        public string TorqueKg => $"{Dashboard.TorqueKg:F1}";
        public string HumanPower => $"{Dashboard.HumanPower:F0}";
        public string RoadBtnText => $"Settings Page";
    }
}
