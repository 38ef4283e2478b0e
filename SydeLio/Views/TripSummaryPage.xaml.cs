using System;
using System.Linq;
using SydeLio.Models;
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripSummaryPage : ContentPage
    {
        public TripSummaryPage(TripSummaryDB tripSummary)
        {
            InitializeComponent();
            BindingContext = new TripSummaryViewModel(tripSummary);
            chart.BindingContext = new TripChartViewModel(Navigation, tripSummary.KeyId);
        }

        private void ErrorLog_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new TripErrorLogPage(App.DB_Trips.GetAllTripDetails(((TripSummaryViewModel)BindingContext).TripSummary.KeyId).ToList()));
        }
    }
}
