/*
 * Builds the page from its XAML and opens a button's CommandParameter page modally when tapped.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    public partial class DisplayAdvancedSettingsPage : ContentPage
    {
        private static string TAG = "DisplayAdvancedSettingsPage";
        private static double CurrentRatioStep = 0.02;

        public DisplayAdvancedSettingsPage()
        {
            InitializeComponent();
        }

        private async void OnChildPageButtonClicked(object sender, EventArgs e)
        {
            // Taps from non-Button senders, or whose CommandParameter is null or not a
            // ContentPage, do nothing.
            if ((sender as Button)?.CommandParameter is ContentPage page)
            {
                await Navigation.PushModalAsync(page);
            }
        }
    }
}
