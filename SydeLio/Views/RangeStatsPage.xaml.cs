using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RangeStatsPage : ContentPage
    {
        RangeStatsViewModel _viewModel;

        public RangeStatsPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new RangeStatsViewModel(Navigation);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.LoadRangeStatsCommand.Execute(null);
        }
    }
}
