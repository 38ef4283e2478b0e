/*
 * Code-behind that loads the text style dictionary declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Styles
{
    public partial class Text : ResourceDictionary
    {
        public Text()
        {
            InitializeComponent();
        }
    }
}
