using System;

using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.ViewModels;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CommunityToolkit.Mvvm.Messaging;

namespace SydeLio.Views
{

    public partial class FactoryTestingPage : ContentPage
    {
        private FactoryTestingViewModel _viewModel;
        /// <summary>
        /// A per-instance id, so log lines from separate page instances can be told apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        public FactoryTestingPage(bool isModal)
        {
            InitializeComponent();
            connectorTypes.ItemTemplate = CreateItemTemplate();
            _viewModel = new FactoryTestingViewModel(Navigation, isModal);
            BindingContext = _viewModel;
            Util.sendInfoLogMessage(TAG + " created");
        }

        protected override void OnAppearing()
        {
            Log.Debug($"{TAG} OnAppearing {TAG_ID}");
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);

            // Live data is started before the model loads and sections are shown, so incoming
            // frames have a model to update.
            WeakReferenceMessenger.Default.Send<string>("StartProcessLive");
            _viewModel.LoadFactoryModel();
            _viewModel.UpdateSectionsVisibility();

            MessageService.BLELogger.StartLog();
        }

        protected override void OnDisappearing()
        {
            // Stops the live stream started in OnAppearing, so each appearance pairs with one
            // start and one stop.
            WeakReferenceMessenger.Default.Send<string>("StopProcessLive");
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void SubscribeToMessages()
        {
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this,
                async (r, message) =>
                {
                    if (message.Event == "VoltageRatioWrite" || message.Event == "DisplayBuildTypeRead")
                    {
                        Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                    }

                    switch (message.Event)
                    {
                        // A calibration write only counts as done when the first reply byte is 0;
                        // any other status byte falls through and leaves calibration unconfirmed.
                        case "VoltageRatioWrite"
                        when message.ReadBytes[0] == 0:
                            _viewModel.VoltageCalibrationDone();
                            break;
                        case "DisplayBuildTypeRead":
                            // Only bytes 2 and 3 of the payload are read, as hardware type then
                            // build type, so the frame must hold at least four bytes.
                            _viewModel.SetHardwareAndBuildType(message.ReadBytes[2], message.ReadBytes[3]);
                            break;
                        case "DisplayModuleTesting":
                            FactoryModuleFunctionsModel model = new FactoryModuleFunctionsModel();
                            model.FromBinaryFrame(message.ReadBytes);
                            _viewModel.SetModuleFunctions(model);
                            break;
                        case "UnsubscribeInBackground":
                            UnsubscribeToMessages();
                            break;
                    }
                });

            WeakReferenceMessenger.Default.Register<DashboardModel>(this, (r, msg) =>
            {
                // Messenger callbacks can arrive off the UI thread, and these assignments feed
                // bound properties, so they are marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MySettings.Default.LatestVoltageRead = msg.Voltage;
                    _viewModel.Model.DisplayVoltage = msg.Voltage;

                    _viewModel.Model.ErrorCode = msg.ErrorCode;
                    _viewModel.Model.DisplayTemp = msg.DisplayTemp;
                    // The protocol code comes from stored display settings rather than the live
                    // frame, so it only changes when those settings change.
                    _viewModel.Model.ProtocolCode = MySettings.Default.DisplaySettings.ProtocolCode;
                    _viewModel.Model.AssistLevel = msg.AssistLevel;
                    // Any non-zero off-road flag is shown as "OffRoad"; only 0 means "Road".
                    _viewModel.Model.RunningMode = msg.OffRoadMode == 0 ? "Road" : "OffRoad";

                    _viewModel.SetLightSensor(msg.LightSensor);
                });
            });
        }
        public void UnsubscribeToMessages()
        {
          MessagingCenterHelper.Unsubscribe(TAG, this);
          Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }
    }
}
