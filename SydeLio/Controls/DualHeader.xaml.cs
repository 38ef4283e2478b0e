/*
 * Grid control whose children and layout come entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DualHeader : Grid {
		public DualHeader() {
			InitializeComponent();
		}
	}
}
