using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentationPage : ContentPage
    {
        public DocumentationPage()
        {
            InitializeComponent();
        }
    }
}
