/*
 * Loads the compiled XAML layout, then binds the page to a new view model that receives this
 * page's navigation.
 */
using SydeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AsiAdvancedSettingsPage : ContentPage
{
    public AsiAdvancedSettingsPage()
    {
        InitializeComponent();
        // Each page instance creates its own view model rather than sharing one.
        BindingContext = new AsiAdvancedSettingsViewModel(Navigation);
    }
}
