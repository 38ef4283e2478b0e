/*
 * Loads the page's compiled XAML, then shows the build version in a label.
 */
using System;
using SydeLio.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactMWPage : ContentPage
    {
        public ContactMWPage()
        {
            InitializeComponent();
            
            // Must follow InitializeComponent, which creates appVersion from the XAML.
            appVersion.Text = BuildConfig.Version; 
        }
    }
}
