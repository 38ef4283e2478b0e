/*
 * Holds a motor's basic settings as bindable values. The picker lists are taken straight from the
 * shared definition tables, and the text fields and selections start from their definition
 * defaults. The constructor fills the two assist lists with the same fixed string values. Each
 * property setter stores a new value and raises a change notification only when the value differs
 * from the current one. getDataFrame builds a byte array without reading any of these values.
 */
using SydeLio.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using static SydeLio.Utils.Definitions.BafangDefinitions;
using SydeLio.Models;

namespace SydeLio.ViewModels
{
    internal class MotorBasicViewModel : SimpleBaseViewModel
    {
        public IList<PickerByte> WheelDiameterList => BafangWheelDiameterEntries;
        public IList<PickerByte> SpeedMeterModelList => BafangSpeedMeterModelEntries;

        public ObservableCollection<string> AssistLimitedCurrent { get; set; }
        public ObservableCollection<string> AssistLimitedSpeed { get; set; }

        /// <summary>
        /// These backing fields are public, so assigning them directly skips the setters and raises
        /// no change notification.
        /// </summary>
        public string lowBatteryProtect = BafangLowBatteryProtectDefault;
        public string limitedCurrent = BafangLimitedCurrentDefault;
        public string speedMeterSignal = BafangSpeedMeterSignalDefault;

        /// <summary>
        /// The starting selections come from the definition defaults, so bound pickers show these
        /// values before the user picks one.
        /// </summary>
        PickerByte selectedWheelDiameter = BafangWheelDiameterDefault;
        PickerByte selectedSpeedMeterModel = BafangSpeedMeterModelDefault;

        public MotorBasicViewModel()
        {
            AssistLimitedCurrent = new ObservableCollection<string>();
            AssistLimitedSpeed = new ObservableCollection<string>();
            // Both lists get identical contents from InitList.
            this.InitList(this.AssistLimitedCurrent);
            this.InitList(this.AssistLimitedSpeed);
        }

        private void InitList(ObservableCollection<string> assistList)
        {
            // Adds ten strings, i*10 for i from 0 to 9, so the list holds "0", "10", ... up to
            // "90".
            for (int i = 0; i < 10; i++)
            {
                assistList.Add((i * 10).ToString());
            }
        }

        public string LowBatteryProtect
        {
            get { return lowBatteryProtect; }
            set
            {
                // Writing back an equal value does nothing, so a binding that echoes the current
                // value raises no notification.
                if (lowBatteryProtect != value)
                {
                    lowBatteryProtect = value;
                    OnPropertyChanged(nameof(LowBatteryProtect));
                }
            }
        }
        public string LimitedCurrent
        {
            get { return limitedCurrent; }
            set
            {
                if (limitedCurrent != value)
                {
                    limitedCurrent = value;
                    OnPropertyChanged(nameof(LimitedCurrent));
                }
            }
        }
        public string SpeedMeterSignal
        {
            get { return speedMeterSignal; }
            set
            {
                if (speedMeterSignal != value)
                {
                    speedMeterSignal = value;
                    OnPropertyChanged(nameof(SpeedMeterSignal));
                }
            }
        }
        public PickerByte SelectedWheelDiameter
        {
            get { return selectedWheelDiameter; }
            set
            {
                // The check uses PickerByte's != operator, so what counts as a change depends on
                // how PickerByte defines equality.
                if (selectedWheelDiameter != value)
                {
                    selectedWheelDiameter = value;
                    OnPropertyChanged(nameof(SelectedWheelDiameter));
                }
            }
        }
        public PickerByte SelectedSpeedMeterModel
        {
            get { return selectedSpeedMeterModel; }
            set
            {
                if (selectedSpeedMeterModel != value)
                {
                    selectedSpeedMeterModel = value;
                    OnPropertyChanged(nameof(SelectedSpeedMeterModel));
                }
            }
        }

        /// <summary>
        /// Returns a new ten-byte array in which every element is zero. None of the view model's
        /// values are written into it.
        /// </summary>
        public byte[] getDataFrame()
        {
            byte[] data = new byte[10];
            return data;

        }
    }

}
