/*
 * Builds the page from compiled XAML, then pins the speed label and lock icon to the bottom of
 * their expanded space and the road button to its top.
 */
using SydeLio.Helpers;

using SydeLio.Models;

using SydeLio.ViewModels;

using Microcharts;

using SkiaSharp;



using Xamarin.Forms;

using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using Xamarin.Forms.Xaml;



namespace SydeLio.Views

{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Dashboard2Page : ContentPage

    {

        private static string TAG = "Dashboard2Page";

        public Dashboard2Page()

        {

            // Must come first: it creates the named elements the next lines adjust.
            InitializeComponent();

            speedValueLabel.VerticalOptions = LayoutOptions.EndAndExpand;

            lockIcon.VerticalOptions = LayoutOptions.EndAndExpand;

            roadBtn.VerticalOptions = LayoutOptions.StartAndExpand;

        }
    }
}
