/*
 * Shows and edits a Bafang motor's throttle settings on a dealer page whose base class switches
 * between EPAC, road and off-road modes. The constructor gives each mode its own view model seeded
 * with defaults, binds the selected one and subscribes to messages under TAG. The base page then
 * builds view models from received motor or mode data through the GetViewModel overloads.
 */
using SydeLio.Controls;
using SydeLio.Helpers;
using SydeLio.MessageExtractors;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DealerBafangMotorThrottlePage: DealerBafangMotorBasePage {

		protected override string TAG { get; set; } = "Throttle";

		public DealerBafangMotorThrottlePage() {
			InitializeComponent();
			Title = LocalizationResourceManager.Instance["BAFANG_THROTTLE_TITLE"];

			base.pickerMode = pickerMode;
			InitializePickerMode();

			_viewModelEpac = new BafangMotorThrottleViewModel(BafangDefinitions.MotorThrottleRoadDefault);
			_viewModelRoad = new BafangMotorThrottleViewModel(BafangDefinitions.MotorThrottleRoadDefault);
			_viewModelOffRoad = new BafangMotorThrottleViewModel(BafangDefinitions.MotorThrottleOffRoadDefault);

			BindingContext = _selectedViewModel;

			MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
		}

		/// <summary>
		/// Rebinding makes the page show the newly selected mode's view model.
		/// </summary>
		protected override void UpdateModeVisuals() {
			base.BindingContext = _selectedViewModel;
		}

		protected override IBafangMotorBaseViewModel GetViewModel(BafangMotorExtractor extractor) {
			return new BafangMotorThrottleViewModel(extractor);
		}

		/// <summary>
		/// Passes only the mode's Throttle data on, so both overloads produce the same view model
		/// type.
		/// </summary>
		protected override IBafangMotorBaseViewModel GetViewModel(BafangModeExtractor extractor) {
			return GetViewModel(new BafangMotorExtractor(extractor.Mode.Throttle));
		}
	}
}
