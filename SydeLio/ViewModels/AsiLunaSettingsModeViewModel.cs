/*
 * Holds one drive mode's five settings as editable display strings. The model constructor divides
 * each raw value by the matching frame field's Ratio and formats the result: throttle deadband
 * threshold keeps two decimals and the other four are rounded to whole numbers.
 */
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;

namespace SydeLio.ViewModels
{
    public class AsiLunaSettingsModeViewModel : SimpleBaseViewModel
    {
        public string MaxRegenBrakingTorque { set; get; }
        public string MaximumFieldWeakening { set; get; }
		public string TrottleDeadbandThreshold { set; get; }
        public string PositiveMotoringTorque { set; get; }
		public string EngineBrakingTorque { set; get; }

		/// <summary>
		/// Leaves all five strings null; a caller sets them through the public setters.
		/// </summary>
		public AsiLunaSettingsModeViewModel()
		{

		}

		public AsiLunaSettingsModeViewModel(AsiLunaSettingsModel model)
		{
			MaxRegenBrakingTorque = $"{model.MaxRegenBrakingTorque / Frame.AsiLunaSettingsGeneric.MaxRegenBrakingTorque.Ratio:F0}";
			MaximumFieldWeakening = $"{model.MaximumFieldWeakening / Frame.AsiLunaSettingsGeneric.MaximumFieldWeakening.Ratio:F0}";
			// The F2 format keeps fractional deadband values; F0 would round them to 0 or 1.
			TrottleDeadbandThreshold = $"{model.TrottleDeadbandThreshold / Frame.AsiLunaSettingsGeneric.TrottleDeadbandThreshold.Ratio:F2}";
			PositiveMotoringTorque = $"{model.PositiveMotoringTorque / Frame.AsiLunaSettingsGeneric.PositiveMotoringTorque.Ratio:F0}";
			EngineBrakingTorque = $"{model.EngineBrakingTorque / Frame.AsiLunaSettingsGeneric.EngineBrakingTorque.Ratio:F0}";
		}

	}
}
