/*
 * Loads the page's compiled XAML layout, then binds it to a new view model that receives this
 * page's Navigation object.
 */
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsiAutotunePage : ContentPage
    {
        public AsiAutotunePage()
        {
            InitializeComponent();
            BindingContext = new AsiAutotuneViewModel(Navigation);
        }
    }
}
