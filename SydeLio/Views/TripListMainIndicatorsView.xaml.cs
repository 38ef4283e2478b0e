/*
 * Code-behind for a content view whose whole layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripListMainIndicatorsView : ContentView
    {
        public TripListMainIndicatorsView()
        {
            // Builds the elements the XAML defines.
            InitializeComponent();
        }
    }
}
