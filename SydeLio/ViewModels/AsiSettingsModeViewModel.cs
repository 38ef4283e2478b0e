/*
 * Converts one ASI settings mode model into editable strings, scaling most raw values by that
 * field's Ratio from Frame.AsiSettings.
 */
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Frames;
using SydeLio.MessageExtractors;
using Xamarin.Forms;
using Frame = SydeLio.Utils.Frames.Frame;

namespace SydeLio.ViewModels
{
    public class AsiSettingsModeViewModel : SimpleBaseViewModel
    {
        
        public string ThrottleMaxPower { get; set; }
        public string PasMaxPower { get; set; }
        public string MotorCurrent { get; set; }
        public string RegenRatio { get; set; }
        public string ThrottleMaxSpeed { get; set; }
        public string PasMaxSpeed { get; set; }
        public string BatteryCurrentLimit { get; set; }
        public string FieldWeakening { get; set; }

        /// <summary>
        /// Leaves every field null, which AsiSettingsViewModel's validation rejects because parsing
        /// null throws.
        /// </summary>
        public AsiSettingsModeViewModel()
        {
        }

        public AsiSettingsModeViewModel(AsiSettingsModel model)
        {
            // Each string is the raw value times the field's ratio, so a ratio of 10 turns a raw
            // 25 into "250".
            ThrottleMaxPower = (model.ThrottleMaxPower * Frame.AsiSettings.ThrottleMaxPower.Ratio).ToString();
            PasMaxPower = (model.PasMaxPower * Frame.AsiSettings.PasMaxPower.Ratio).ToString();
            MotorCurrent = (model.MotorCurrent * Frame.AsiSettings.MotorCurrent.Ratio).ToString();
            // RegenRatio is the only field copied without scaling.
            RegenRatio = model.RegenRatio.ToString();
            ThrottleMaxSpeed = (model.ThrottleMaxSpeed * Frame.AsiSettings.ThrottleMaxSpeed.Ratio).ToString();
            PasMaxSpeed = (model.PasMaxSpeed * Frame.AsiSettings.PasMaxSpeed.Ratio).ToString();
            BatteryCurrentLimit = (model.BatteryCurrentLimit * Frame.AsiSettings.BatteryCurrentLimit.Ratio).ToString();
            FieldWeakening = (model.FieldWeakening * Frame.AsiSettings.FieldWeakening.Ratio).ToString();
        }

   
    }
}
