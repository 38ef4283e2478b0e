/*
 * Builds a horizontally scrollable list with one label per entry in the profile's settings_bytes,
 * each showing its name and value. Tapping a label runs CopyCommand with that entry, which copies
 * the same "name: value" text to the clipboard and shows a toast for success or failure.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SydeLio.Controls;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SettingBytesView : ContentView
    {

        public ICommand CopyCommand { get; }

        public SettingBytesView(SettingProfileListModel profile)
        {
            // Exceptions from the copy are handled inside OnCopyCommand, because this async lambda
            // gives the caller nothing to observe them through.
            CopyCommand = new Command<SettingBytes>( async (SettingBytes setting) => await OnCopyCommand(setting));
            var stackLayout = new StackLayout
            {
                Padding = new Thickness(15),
                Spacing = 10
            };
            stackLayout.Children.Add(new HeaderSection() {Title = "All frames"});

            foreach (var setting in profile.settings_bytes)
            {
                var label = new Label()
                {
                    Text = setting.name + ": " + setting.value,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    MinimumWidthRequest = 100,
                    LineBreakMode = LineBreakMode.NoWrap,
                };
                
                // CommandParameter carries this loop's setting, so each label copies its own entry
                // although all labels share one command.
                label.GestureRecognizers.Add(new TapGestureRecognizer{Command=CopyCommand, CommandParameter=setting});
                stackLayout.Children.Add(label);
            }

            // Labels do not wrap, so long values are reached by scrolling sideways.
            this.Content = new ScrollView{Orientation = ScrollOrientation.Horizontal, Content = stackLayout};
        }

        private async Task OnCopyCommand(SettingBytes setting)
        {
            if (setting != null)
            {
                try
                {
                    await Clipboard.SetTextAsync(setting.name + ": " + setting.value);
                    Util.Toast("Copied to Clipboard " + setting.name); 
                }
                catch (Exception e)
                {
                    // On failure the error is logged and the user still gets a toast.
                    Log.Debug("[ERROR] Failed to copy to clipboard: " + e.Message);
                    Util.Toast("Copied to Clipboard failed");
                }
            }
        }
    }
}
