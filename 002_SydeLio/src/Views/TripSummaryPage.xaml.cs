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
    }
}
