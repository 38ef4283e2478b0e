/*
 * Code-behind for a settings page whose write-button handler logs the bound view model's write
 * frame after passing it through Util.BytesToHexString.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using SkiaSharp;
using Xamarin.Forms;
using SydeLio.Utils;
using SydeLio.ViewModels;
using SydeLio.Controls;
using Microcharts;
using Acr.UserDialogs;
using Plugin.Geolocator;

namespace SydeLio.Views
{
    public partial class LishuiAdvancedSettingsPage : ContentPage
    {
        private LishuiAdvancedSettingsViewModel _viewModel;
        public LishuiAdvancedSettingsPage()
        {
            InitializeComponent();
            // Keeping the binding context in a field lets the handler read the same instance the
            // page's bindings update.
            BindingContext = _viewModel = new LishuiAdvancedSettingsViewModel();
        }

        protected void WriteButton_Pressed(object sender, System.EventArgs e)
        {
            // A null conversion result is logged as an empty string.
            Log.Debug(Util.BytesToHexString(_viewModel.WriteFrame) ?? "", "", "");
        }

    }
}
