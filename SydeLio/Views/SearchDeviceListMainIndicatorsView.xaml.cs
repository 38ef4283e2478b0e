/*
 * Code-behind for a Xamarin.Forms ContentView whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDeviceListMainIndicatorsView : ContentView
    {
        public SearchDeviceListMainIndicatorsView()
        {
            // Builds the XAML-defined child elements, so they exist only after this call.
            InitializeComponent();
        }
    }
}
