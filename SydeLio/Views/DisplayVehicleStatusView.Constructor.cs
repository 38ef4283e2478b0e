/*
 * Creates a view whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    public partial class DisplayVehicleStatusView : ContentView
    {
        public DisplayVehicleStatusView()
        {
            // Named XAML elements stay null until this call loads them.
            InitializeComponent();
        }
    }
}
