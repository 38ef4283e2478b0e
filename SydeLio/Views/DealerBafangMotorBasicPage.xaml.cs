/*
 * Shows the basic motor settings for a Bafang motor, keeping one view model each for the EPAC,
 * road and off-road modes, and rebinding the page to whichever one is selected. Both GetViewModel
 * overloads build a BafangMotorBasicViewModel. A mode extractor is first narrowed to its Basic
 * section.
 */
using SydeLio.Controls;
using SydeLio.Helpers;
using SydeLio.MessageBuilders;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.ViewModels;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DealerBafangMotorBasicPage : DealerBafangMotorBasePage
	{
		protected override string TAG { get; set; } = "Basic";
		public IList<PickerByte> RalteVanBafangModesList => Defs.RalteVanBafangModesList;

		public DealerBafangMotorBasicPage ()
		{
			InitializeComponent ();
			Title = LocalizationResourceManager.Instance ["BAFANG_BASIC_TITLE"];
			// Hands the picker declared in this page's markup to the base class before
			// InitializePickerMode runs.
			base.pickerMode = pickerMode;
			InitializePickerMode ();
			// The EPAC view model is seeded from the road defaults, the same values as the road
			// view model.
			_viewModelEpac = new BafangMotorBasicViewModel (BafangDefinitions.MotorBasicRoadDefault);
			_viewModelRoad = new BafangMotorBasicViewModel (BafangDefinitions.MotorBasicRoadDefault);
			_viewModelOffRoad = new BafangMotorBasicViewModel (BafangDefinitions.MotorBasicOffRoadDefault);
			BindingContext = _selectedViewModel;
			// Subscriptions are registered under TAG, which is "Basic" here.
			MessagingCenterHelper.Subscribe (TAG, SubscribeToMessages);
		}
		/// <summary>
		/// Rebinding on each mode change makes the controls show the newly selected mode's values.
		/// </summary>
		protected override void UpdateModeVisuals () => BindingContext = _selectedViewModel;

		protected override IBafangMotorBaseViewModel GetViewModel (BafangMotorExtractor extractor) => 
			new BafangMotorBasicViewModel (extractor);
		protected override IBafangMotorBaseViewModel GetViewModel (BafangModeExtractor extractor) =>
			GetViewModel(new BafangMotorExtractor (extractor.Mode.Basic));
	}
}
