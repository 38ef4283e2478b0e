/*
 * Shows a setting payload by decoding its hex string into a display model and binding the view to
 * itself; a null payload hides the view instead.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Plugin.BLE.Abstractions.Extensions;

using SydeLio.ModelsApi;
using SydeLio.Models;
using SydeLio.Helpers;
using SydeLio.Utils.Extensions;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersistentSettingsView : ContentView
    {
        public DisplayPersistentSettingsModel Model { get; set; } = new DisplayPersistentSettingsModel();
        /// <summary>
        /// Recomputed from the model on each read.
        /// </summary>
        public string AppCodeHexString { get => Model.AppCode.ToHexString(); }
        public PersistentSettingsView(SettingBytes bytes)
        {
            BindingContext = this;
            if(bytes == null)
            {
                IsVisible = false;
            }
            else
            {
                // The first two decoded bytes are dropped before the model parses the frame.
                Model.FromBinaryFrame(bytes.value.HexBytes().Skip(2).ToArray());
            }
            InitializeComponent();
        }
    }
}
