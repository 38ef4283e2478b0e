/*
 * Shows one parameter's detail by hosting an AsiParameterSingleView built from the given parameter
 * and parent view model. While the page is visible, it listens for byte-array event messages: it
 * toasts the save-to-flash result and drops its subscription when a background event arrives.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Utils;
using SydeLio.Models;
using SydeLio.ViewModels;
using SydeLio.Messages;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsiParameterDetailPage : ContentPage
    {
        private static string TAG = "AsiParameterDetailPage";

        public AsiParameterDetailPage(AsiParameterModel parameter, AsiParametersListViewModel parentVM)
        {
            InitializeComponent();

            var parameterSingleView = new SettingProfiles.AsiParameterSingleView(parameter, parentVM);
            container.Children.Add(parameterSingleView, 0, 0);
            // The page adopts the embedded view's binding context, so page-level bindings resolve
            // against the same object.
            BindingContext = parameterSingleView.BindingContext;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registers under TAG on every appearance; OnDisappearing unregisters it, so messages
            // are only handled while shown.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) => {
                // Events are matched by exact string; any other event is ignored.
                if (message.Event == "ForwardAsiSaveToFlashWrite")
                {
                    Util.ToastResult("Asi Save to Flash", message.IsValidWrite, 2500);
                }
                else if (message.Event == "UnsubscribeInBackground")
                {
                    MessagingCenterHelper.Unsubscribe(TAG, this);
                }
            });
        }
    }
}
