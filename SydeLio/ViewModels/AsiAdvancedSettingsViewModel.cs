/*
 * A view model for the advanced ASI settings screen: its two commands push the autotune page or
 * the parameters list page onto the INavigation passed in at construction. IsAutotuneEnabled is
 * worked out once per instance, from the debug flag or the current user's autotune permission.
 */
using SydeLio.State;
using SydeLio.Views;
using System.Windows.Input;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    class AsiAdvancedSettingsViewModel : SimpleBaseViewModel
    {
        INavigation _nav;

        public ICommand OpenAsiAutotuneCommand { get; set; }
        public ICommand OpenAsiXMLSettingsCommand { get; set; }

        public bool IsAutotuneEnabled { get; set; } = (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeAsiAutotune);

        public AsiAdvancedSettingsViewModel(INavigation nav)
        {
            _nav = nav;
            OpenAsiAutotuneCommand = new Command(ExecuteOpenAsiAutotune);
            OpenAsiXMLSettingsCommand = new Command(ExecuteOpenAsiXMLSettings);
        }

        private void ExecuteOpenAsiXMLSettings(object obj)
        {
            _nav.PushAsync(new AsiParamtersListPage());
        }

        void ExecuteOpenAsiAutotune(object obj)
        {
            _nav.PushAsync(new AsiAutotunePage());
        }
    }
}
