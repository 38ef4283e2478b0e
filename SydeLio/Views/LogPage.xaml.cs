using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : ContentPage
    {
        LogLinesViewModel _viewModel;

        public LogPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new LogLinesViewModel();
            // The log view shows every LogMessage sent while the page exists, newest first.
            WeakReferenceMessenger.Default.Register<LogMessage>(this, (r, message) =>
                Device.BeginInvokeOnMainThread(() => _viewModel.Items.Insert(0, message)));
        }
    }
}
