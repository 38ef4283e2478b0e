/*
 * Displays debug data decoded from a hex settings value, or hides itself when no value is given.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SydeLio.Models;
using SydeLio.ModelsApi;
using static SydeLio.Utils.Extensions.Extension;

namespace SydeLio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DebugDataView : ContentView
	{
		public DisplayDebugDataModel Model { get; set; } = new DisplayDebugDataModel();

		public DebugDataView( SettingBytes bytes)
		{
			BindingContext = this;
			if (bytes == null)
			{
				this.IsVisible = false;
			}
			else
			{
				// The hex text is parsed into Model before InitializeComponent runs, so the model
				// is already filled when the XAML bindings are created.
				Model.FromBinaryFrame(bytes.value.HexBytes());
			}
			InitializeComponent();
		}

	}
}
