/*
 * Declares the XAML-compiled torque dashboard page, whose constructor only loads its XAML-defined
 * layout through InitializeComponent.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardTorquePage : ContentPage
    {
        static String TAG = "DashboardTorquePage";

        public DashboardTorquePage()
        {
            InitializeComponent();
        }
    }
}
