/*
 * Fills a bound DataSourcesModel from a setting's value, or hides the view when no setting is
 * given.
 */
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Utils.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataSourcesView : ContentView
    {
        public DataSourcesModel Model { get; set; } = new DataSourcesModel();
        
        public DataSourcesView(SettingBytes bytes)
        {
            BindingContext = this;
            if(bytes == null)
                IsVisible = false;
            else
            {
                Model.FromBinaryFrame(bytes.value.HexBytes());
            }

            // Runs after Model is filled, so the bindings created here read the parsed values.
            InitializeComponent();
        }
    }
}
