/*
 * Shows a setting's identity data: hides itself when given no setting, otherwise builds its
 * display model from the setting's value, with bindings resolved against the view itself.
 */
using SydeLio.Models;
using SydeLio.MessageExtractors;
using SydeLio.ModelsApi;
using SydeLio.Utils.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayIdentityView : ContentView
    {
        public DisplayIdentityModel Model { set; get; }

        public DisplayIdentityView(SettingBytes bytes)
        {
            BindingContext = this;
            if (bytes == null)
            {
                IsVisible = false;
            }
            else
            {
                Model = new DisplayIdentityExtractor(bytes.value.HexBytes(), 2).Extract;
            }
            // Runs after Model is set; Model raises no change notification, so bindings created
            // here must read its final value.
            InitializeComponent();
        }
    }

}
