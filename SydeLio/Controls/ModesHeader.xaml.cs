/*
 * Code-behind for a Grid header whose content is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModesHeader : Grid
    {
        public ModesHeader()
        {
            // Builds the XAML-declared children; without it the grid stays empty.
            InitializeComponent();
        }
    }
}
