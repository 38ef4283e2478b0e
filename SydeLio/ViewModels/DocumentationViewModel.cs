/*
 * Exposes three bindable commands, and each one asks the platform launcher to open a web page in
 * an external handler.
 */
using System.Windows.Input;
using SydeLio.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class DocumentationViewModel : SimpleBaseViewModel
    {
        public ICommand GetManual { get; }
        public ICommand GetSecurity { get; }
        public ICommand GetSpareParts { get; }
        public DocumentationViewModel()
        {
	        // The task from TryOpenAsync is not awaited, so the command returns at once and the
	        // open result is discarded.
	        GetManual = new Command(() => Launcher.TryOpenAsync("https://www.ebike-shop.example/instrucciones"));
			GetSecurity = new Command(() => Launcher.TryOpenAsync("https://www.ebike-shop.example/instrucciones"));
			GetSpareParts = new Command(() => Launcher.TryOpenAsync("https://www.ebike-shop.example/instrucciones"));
		}
    }
}
