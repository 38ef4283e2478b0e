using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio
{
    public partial class Text : ResourceDictionary
    {
        /// <summary>
        /// Loads Text.xaml so App.xaml can merge its resources.
        /// </summary>
        public Text()
        {
            InitializeComponent();
        }
    }
}
