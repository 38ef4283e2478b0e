/*
 * Shows a firmware release detail screen whose XAML bindings resolve against the view model passed
 * to the constructor.
 */
using SydeLio.Models;
using SydeLio.ViewModels;
using Xamarin.Forms;

namespace SydeLio.Views
{
    public partial class FirmwareReleaseDetailPage : ContentPage
    {
        public FirmwareReleaseDetailPage(FirmwareListLabelsViewModel profile)
        {
            InitializeComponent();
            BindingContext = profile;
        }
    }
}
