using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoredGPXPage : ContentPage
    {
        public StoredGPXPage(DirectionsViewModel directionsViewModel)
        {
            InitializeComponent();
            BindingContext = new StoredGPXViewModel(Navigation, directionsViewModel);
        }
    }
}
