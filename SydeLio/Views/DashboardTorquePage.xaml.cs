using System;
using System.Linq;
using System.Timers;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using SydeLio.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardTorquePage : ContentPage
    {
        static String TAG = "DashboardTorquePage";
       
        private DashboardTorqueViewModel viewModel;
        private readonly Guid TAG_ID = Guid.NewGuid();
        
        public DashboardTorquePage()
        {
            InitializeComponent();
            // Fonts are recomputed on every size change, since the first call in the constructor
            // runs before the page has a real height.
            SizeChanged += DashboardSizeChanged;
            SetupFont();
            UpdateUnits();
            this.viewModel = new DashboardTorqueViewModel(BafangDefinitions.BafangMotorTorqueLiveModelDefault);
            BindingContext = this.viewModel;
            ButtonsClicks();
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        private void ButtonsClicks()
        {
            this.roadBtn.Clicked += (s, e) =>
            {
                Navigation.PopModalAsync();
            };  
        }

        private void DashboardSizeChanged(object sender, EventArgs e)
        {
            SetupFont();
        }
        protected void SetupFont()
        {

            double currentNamedFontSizeForLabel = Device.GetNamedSize(NamedSize.Default, typeof(Label));

           
            // iOS renders the same point size visibly smaller, so fonts there are enlarged by 20%.
            double fontExtraScaleAdjustment = 1;
            if (Device.RuntimePlatform == Device.iOS)
            {
                fontExtraScaleAdjustment = 1.2;
            }
            // Ratio that cancels the platform's default label size, so fonts track screen height
            // rather than the system text setting; a default of 14 gives 1.0.
            var f=  14d / currentNamedFontSizeForLabel;
            
            // Calculate using screen height
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var deviceHeight = displayInfo.Height / displayInfo.Density;
            
            // Or height page just is avaiable
            var modHeigth = (Height > 0 ? Height : deviceHeight)/7.6;
                
            // primary label size depends on height device
            var fontSizePrimary = modHeigth*f* fontExtraScaleAdjustment;

            Resources["fontSizePrimaryValue"] = fontSizePrimary;
            Resources["fontSizeSecondaryValue"] = fontSizePrimary / 1.8;
            Resources["fontSizeName"] = fontSizePrimary / 10.5;
            Resources["fontSizeUnit"] = fontSizePrimary / 11.5;
            Resources["fontSizeBrand"] = fontSizePrimary / 4.0;

            // Negative margins pull the large value text into the space that its own line height
            // would reserve; they scale with the font so the overlap stays proportional.
            Resources["marginPrimaryValue"] = new Thickness(-40, -fontSizePrimary / 4.5, -40, -fontSizePrimary / 4.0);
            Resources["marginSecondaryValue"] = new Thickness(-35, -fontSizePrimary / 10.0, -35, -fontSizePrimary / 8.5);
        }

        private void SaveSettings()
        {
            Application.Current.Properties["DarkMode"] = MySettings.Default.DarkMode;
            Application.Current.SavePropertiesAsync();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The live feed runs only while this page is visible; the matching stop is sent when
            // the page disappears.
            WeakReferenceMessenger.Default.Send("StartProcessTorqueLive");
            UpdateUnits();
        }

        private void UpdateUnits()
        {
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            DependencyService.Get<IStatusBarStyleManager>().SetDarkTheme();
            WeakReferenceMessenger.Default.Send("StopProcessTorqueLive");
            UnsubscribeToMessages();
            
        }
        
        private void OnTapGestureTripRestart(object sender, EventArgs args)
        {
            WeakReferenceMessenger.Default.Send("TripAppRestart");
                                    
        }

        private void OnTapGestureSettings(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }
        
        /// <summary>
        /// Returning true consumes the hardware back press, so the page can only be left through
        /// its own buttons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
                base.OnBackButtonPressed();
            return true;
        }
        
        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<BafangTorqueLiveMessage>(this, (r, message) => 
            {
                // Messages arrive off the UI thread; the model swap that drives bindings must
                // happen on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    
                    var m = (BafangMotorTorqueLiveModel) message.Data;
                    // The previous page model's acceleration signal is carried into the incoming
                    // model before it replaces the old one, so consecutive readings can be
                    // compared.
                    m.SpeedSignalAccOld = viewModel.Dashboard.SpeedSignalACC;

                    viewModel.Dashboard = m;
                   
                });
            });
            
            // Todos los mensajes broadcast que sean ByteArrayEventMessage
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this,(r, m) =>
            {
                // Only the two read replies are shown, as a hex toast; all other byte events
                // except the background signal are ignored.
                if (new[] {"BafangTorquePedalCadenceRead", "BafangTorqueMaxValueRead"}.Contains(m.Event))
                {
                    Log.Debug($"{TAG} Received {m.Event} message with payload {Util.BytesToHexString(m.ReadBytes)} {TAG_ID}");
                    Util.Toast($"{m.ReadBytes.HexStr()}");
                }
                else if (m.Event == "UnsubscribeInBackground")
                {
                    UnsubscribeToMessages();
                }
            });
            
        }
        
        public void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
        
        private void ReadRpmBtn_Pressed(object sender, EventArgs e)
        {
           MessageService.SendOnce(Request.BafangTorquePedalCadenceRead);
        }

        private void ReadMaxTorqueBtn_Pressed(object sender, EventArgs e)
        {
           MessageService.SendOnce(Request.BafangTorqueMaxValueRead);
        }
        
    }
}
