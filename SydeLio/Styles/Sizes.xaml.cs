/*
 * Code-behind whose constructor loads XAML compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace SydeLio.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Sizes
    {
        public Sizes()
        {
            // Must run first to build the XAML-declared content.
            InitializeComponent();
        }
    }
}
