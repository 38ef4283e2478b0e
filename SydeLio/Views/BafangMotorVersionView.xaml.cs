/*
 * Decodes a hex-encoded setting into a model that the view binds to itself, or hides the view when
 * no setting is given.
 */
namespace SydeLio.Views
{
    using SydeLio.Models;
    using SydeLio.ModelsApi;
    using SydeLio.Utils.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BafangMotorVersionView : ContentView
    {
        public BafangMotorVersionView(SettingBytes bytes)
        {
            this.BindingContext = this;
            if (bytes == null)
            {
                this.IsVisible = false;
            }
            else
            {
                // Model already exists from its property initializer, so it is filled before
                // InitializeComponent sets up the bindings.
                Model.FromBinaryFrame(bytes.value.HexBytes());
            }
            InitializeComponent();
        }

        public BafangMotorVersionModel Model { get; set; } = new BafangMotorVersionModel();
    }
}
