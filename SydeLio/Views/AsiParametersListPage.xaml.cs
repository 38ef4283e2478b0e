/*
 * Loads a bundled ASI parameter XML asset into a view model and shows it through a list view
 * inside the outer grid. While the page is visible it listens for byte-array event messages,
 * subscribing on appearing and unsubscribing on disappearing under the same tag.
 */
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.Parsers;
using SydeLio.Utils;
using SydeLio.Utils.FileHandlers;
using SydeLio.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsiParamtersListPage : ContentPage
    {
        AsiParametersListViewModel viewModel;
        static string TAG = "AsiParamtersListPage";
        public AsiParamtersListPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new AsiParametersListViewModel(Navigation);
            // The stream is disposed once parsing has finished, so parsing must stay inside this
            // block.
            using (var stream = FileHandler.GetStreamFromSharedAssembly("Assets.bafang_bbshd_512_electron_cycle_original_v1_2019_11_09.xml"))
            {
                viewModel.SetParams(AsiSettingsXmlParser.GetSettings(stream));
            }

            // The view is built after the parameters are set, at column 0, row 0.
            outerGrid.Children.Add(new AsiParametersListView(viewModel) { }, 0, 0);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        void SubscribeToMessages() {

            // The page itself is registered as the recipient.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) => {

                switch (message.Event) {
                    case "ForwardAsiSaveToFlashWrite":
                        // The toast reports whether the flash write succeeded.
                        Util.ToastResult("Asi Save to Flash", message.IsValidWrite);
                        break;
                    case "UnsubscribeInBackground":
                        // Leaving the page also unsubscribes.
                        MessagingCenterHelper.Unsubscribe(TAG, this);
                        break;
                    default: break;
                }

            });
        }
       

        
    }
}
