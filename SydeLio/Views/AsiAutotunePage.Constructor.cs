/*
 * Builds the page's controls from its compiled XAML markup when the page is constructed.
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
            // Creates the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
   
        }
 
    }
}
