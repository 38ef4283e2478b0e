/*
 * Code-behind that loads the icon resource dictionary declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio
{
    public partial class Icons : ResourceDictionary
    {
        public Icons()
        {
            InitializeComponent();
        }
    }
}
