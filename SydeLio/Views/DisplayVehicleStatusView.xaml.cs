/*
 * Shows a vehicle status extracted from a settings record, hiding itself when no record is given.
 */
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.MessageExtractors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.Utils.Extensions;

namespace SydeLio.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayVehicleStatusView : ContentView
    {
        public string Title { get; set; }
        public LiveVehicleStatusModel Model { get; set; } = new LiveVehicleStatusModel();

        public DisplayVehicleStatusView(SettingBytes bytes)
        {
            Title = bytes?.name;
            // The view binds to itself, so its XAML reads Title and Model from this instance.
            BindingContext = this;
            if (bytes == null)
            {
                // With null input, Title stays null and Model keeps its default empty instance.
                IsVisible = false;
            }
            else
            {
                var data = new LiveVehicleStatusExtractor(bytes.value.HexBytes(), 2);
                Model =data.Extract;
            }
            // Model is set before the XAML loads, so its bindings read the extracted value.
            InitializeComponent();
        }
    }
}
