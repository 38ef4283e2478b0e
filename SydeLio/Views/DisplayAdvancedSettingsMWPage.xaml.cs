/*
 * Settings page whose dealer-disable control appears only while the stored dealer flag is set.
 * Clearing the flag hides that control, saves settings, broadcasts a "ProtocolTypeChanged" string,
 * shows a toast and returns to the navigation root. Another button pushes the agreement page.
 */
using SydeLio.Helpers;
using CommunityToolkit.Mvvm.Messaging;
using System;
using SydeLio.Utils;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class DisplayAdvancedSettingsMWPage : ContentPage
    {
        private Guid TAG_ID = Guid.NewGuid();
        private static string TAG = "DisplayAdvancedSettingsMWPage";

        public DisplayAdvancedSettingsMWPage()
        {
            InitializeComponent();
            // Visibility is read once here, so later changes to the flag are not reflected while
            // the page exists.
            disableMWDealer.IsVisible = StoredSettings.IsMwDealer;
        }

        private async void Button_Activate_OffRoad_PressedAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AgreementPage());
        }

        private void Button_Disable_MW_Dealer_PressedAsync(object sender, EventArgs e)
        {
            disableMWDealer.IsVisible = false;
            StoredSettings.IsMwDealer = false;
            // Saving before the broadcast means any receiver reading the settings sees the cleared
            // flag.
            StoredSettings.Save();
            WeakReferenceMessenger.Default.Send<string>("ProtocolTypeChanged");
            Util.Toast($"MWDealer flag {StoredSettings.IsMwDealer}", 2500);
            Navigation.PopToRootAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

    }
}
