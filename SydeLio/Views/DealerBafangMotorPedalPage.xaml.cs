using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.Services;
using SydeLio.Messages;
using Acr.UserDialogs;
using SydeLio.MessageExtractors;
using SydeLio.Utils;
using SydeLio.Views;
using SydeLio.Utils.Definitions;
using SydeLio.Models;
using SydeLio.ViewModels;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealerBafangMotorPedalPage : DealerBafangMotorBasePage
    {
        /// <summary>
        /// TAG names this page's subscription in MessagingCenterHelper and is passed to it at the
        /// end of the constructor.
        /// </summary>
        protected override string TAG { get; set; } = "Pedal";

        public DealerBafangMotorPedalPage()
        {
            InitializeComponent();

            Title = LocalizationResourceManager.Instance["BAFANG_PEDAL_TITLE"];

            base.pickerMode = pickerMode;
            InitializePickerMode();

            // Each mode gets its own pedal view model seeded from a BafangDefinitions default,
            // with a separate default for off-road.
            _viewModelEpac = new BafangMotorPedalViewModel(Utils.Definitions.BafangDefinitions.MotorPedalRoadDefault);
            _viewModelRoad = new BafangMotorPedalViewModel(Utils.Definitions.BafangDefinitions.MotorPedalRoadDefault);
            _viewModelOffRoad = new BafangMotorPedalViewModel(Utils.Definitions.BafangDefinitions.MotorPedalOffRoadDefault);

            BindingContext = _selectedViewModel;

            // Subscribing last means incoming messages are handled only once the view models and
            // binding context exist.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void UpdateModeVisuals()
        {
            // Rebinding on a mode change makes the page's bindings read from whichever view model
            // is now selected.
            BindingContext = _selectedViewModel;
        }

        protected override IBafangMotorBaseViewModel GetViewModel(BafangMotorExtractor extractor)
        {
            return new BafangMotorPedalViewModel(extractor);
        }

        protected override IBafangMotorBaseViewModel GetViewModel(BafangModeExtractor extractor)
        {
            // A mode extractor is narrowed to its Pedal section and wrapped in a
            // BafangMotorExtractor, so both overloads build the view model through the same
            // constructor.
            return GetViewModel(new BafangMotorExtractor(extractor.Mode.Pedal));
        }
    }
}
