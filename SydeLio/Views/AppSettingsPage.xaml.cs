/*
 * Settings page bound to an AppSettingsViewModel: the constructor hides optional controls per
 * build flags, and each appearance reformats the altitude threshold in current units, reloads
 * localized labels and checks location permission in the background.
 */
using SydeLio.Controls;
using SydeLio.Helpers;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SydeLio.Views {
	public partial class AppSettingsPage : ContentPage
	{
		AppSettingsViewModel _viewModel;

		/// <summary>
		/// New for each page instance, so debug logs can tell instances apart.
		/// </summary>
		readonly Guid TAG_ID = Guid.NewGuid();

		public AppSettingsPage()
		{
			InitializeComponent();
			BindingContext = _viewModel = new AppSettingsViewModel();

			dashboardPicker.IsVisible = BuildDef.AppSettingsPage_dashboardPicker_IsVisible;
			rangeAdaptabilityFactorEntry.IsVisible = BuildDef.AppSettingsPage_rangeAdaptabilityFactorEntry_IsVisible;
			systemAppSettingsBtn.IsVisible = BuildDef.AppSettingsPage_systemAppSettingsBtn_IsVisible;

			Log.Debug($"{TAG} created {TAG_ID}");
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			_viewModel.AltitudeAccuracyThreshold = "";
			// F0 shows a whole number, for example 12.6 becomes "13".
			_viewModel.AltitudeAccuracyThreshold = $"{UnitsModel.GetAltitude(MySettings.Default.AltitudeAccuracyThreshold):F0}";
			// The labels are read again too, so their units ({UNIT_ALTITUDE}, ...) follow the current ones.
			LocalizationResourceManager.Instance.Invalidate();

			Task.Run(async () =>
			{
				// Only a missing grant is passed to the view model, so a granted permission leaves
				// its state unchanged.
				var hasPermission = await new Permissions.LocationWhenInUse().CheckStatusAsync() == PermissionStatus.Granted;
				if (!hasPermission)
				{
					_viewModel.SetCheckLocation(hasPermission);
				}
			});
		}

		private void AppSettings_Clicked(object sender, EventArgs e)
		{
			// Opens the operating system's settings screen for this app.
			AppInfo.ShowSettingsUI();
		}

		private static string TAG = "AppSettingsPage";
	}
}
