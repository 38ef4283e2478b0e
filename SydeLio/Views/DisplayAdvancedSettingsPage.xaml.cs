using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CommunityToolkit.Mvvm.Messaging;

using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.ViewModels;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Frames;
using Frame = SydeLio.Utils.Frames.Frame;

namespace SydeLio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayAdvancedSettingsPage : ContentPage
    {
        private static string TAG = "DisplayAdvancedSettingsPage";
        private static double CurrentRatioStep = 0.02;

        /// <summary>
        /// Created and given this page as its owner; the same instance is the BindingContext and
        /// the target of every reply handler below.
        /// </summary>
        DisplayAdvancedSettingsViewModel _viewModel;

        /// <summary>
        /// Fresh per page instance, so log lines from two live copies of this page can be told
        /// apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        public ScrollView Container => MainScrollView;

        public DisplayAdvancedSettingsPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new DisplayAdvancedSettingsViewModel(this);

            Util.sendInfoLogMessage("DisplayAdvancedSettingsPage created");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed on each appearance and unsubscribed on each disappearance, so replies are
            // handled only while this page is shown.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void UnsubscribeToMessages()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);

            Log.Debug($"{TAG} Unsubscribed from messages {TAG_ID}");
        }

        private void Back_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        private void SubscribeToMessages()
        {
            /*
             * Recived
             * */
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, message) =>
            {
                // First pass only logs payloads of the known device events; the second switch
                // handles them.
                switch(message.Event)
                {
                    case "ResetBatteryWrite":
                    case "CurrentRatioWrite":
                    case "CurrentRatioRead":
                    case "OdoOffsetRead":
                    case "OdoOffsetWrite":
                    case "OdoReset":
                    case "AsiPasswordRead":
                    case "AsiPasswordWrite":
                    case "ControllerVoltageBatteryRead":
                    case "ControllerVoltageBatteryWrite":
                        Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                        break;
                }

                switch (message.Event)
                {
                    /*
                     * Battery
                     * */
                    case "ResetBatteryWrite":
                        // A first reply byte of 0 is reported as success; any other value as
                        // failure.
                        Util.ToastResult(AppResources.BatteryReset, message.ReadBytes[0] == 0);
                        Util.sendInfoLogMessage("Battery reset response: " + Util.BytesToHexString(message.ReadBytes));
                        break;
                        /*
                      * Current
                      * */
                    case "CurrentRatioWrite":
                        Util.ToastResult(AppResources.CurrentCalibrationConfirmation, message.ReadBytes[0] == 0);
                        Util.sendInfoLogMessage("CurrentCalibration response: " + Util.BytesToHexString(message.ReadBytes));
                        break;
                    case "CurrentRatioRead":
                        Util.Toast(LocalizationResourceManager.Instance["CurrentCalibrationRead"]);

                        // Byte 2 holds the ratio in steps of CurrentRatioStep; a zero byte would
                        // give a zero ratio, so it is replaced with .02.
                        _viewModel.CurrentRatio = (message.ReadBytes[2] < 1) ? .02 : message.ReadBytes[2]*CurrentRatioStep;

                        Util.sendInfoLogMessage("CurrentCalibration response: " + Util.BytesToHexString(message.ReadBytes));
                        break;

                    /*
                     * Odo
                     * */
                    case "OdoOffsetRead":
                        Util.Toast(LocalizationResourceManager.Instance["CurrentCalibrationRead"]);
                        var extractor = new BaseExtractor(message.ReadBytes);

                        // Toasts the event name with the validity result before parsing, so an
                        // invalid frame still gives the user feedback.
                        Util.ToastResult(message.Event, extractor.IsValid);

                        if (!extractor.IsValid)
                            break;

                        string OdoOffset = $"{UnitsModel.GetDistance(extractor.ExtractUInt16(Frame.OdoOffset.Distance)):F0}";
                        _viewModel.OdoOffsetEntry = OdoOffset;
                        break;
                    // These events share one handler that only reports whether the device accepted
                    // the write.
                    case "OdoOffsetWrite":
                    case "OdoReset":
                    /*
                     * AsiPassword
                     * */
                    case "AsiPasswordWrite":
                        Util.ToastResult(message.Event, message.IsValidWrite);
                        break;
                    case "AsiPasswordRead":
                        // Reuses the extractor declared in the OdoOffsetRead case, since the
                        // switch body shares one scope.
                        extractor = new BaseExtractor(message.ReadBytes, true);

                        Util.ToastResult(message.Event, extractor.IsValid);

                        if (!extractor.IsValid)
                            break;

                        string AssiPassword = $"{extractor.ExtractInt16(Frame.AsiPassword.Password)}";
                        _viewModel.AssiPasswordEntry = AssiPassword;
                        break;

                    /*
                     * Other
                     * */
                    case "UnsubscribeInBackground":
                        UnsubscribeToMessages();
                        break;
                }
            });
        }

        private void CurrentRatio_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Slider slider = (Slider)sender;
            // Snaps the slider to whole steps; e.g. with a step of .02, 0.047 becomes 2 steps and
            // is set back as 0.04, which raises ValueChanged once more with an already rounded
            // value.
            var roundedValue = Math.Round(e.NewValue / CurrentRatioStep);
            slider.Value = roundedValue * CurrentRatioStep;
        }

        private void Button_Current_Calibration_Read_Pressed(object sender, EventArgs e)
        {
            MessageService.SendOnce(Request.CurrentRatioId19V01Read);
        }

        private void Button_Current_Calibration_Write_Pressed(object sender, EventArgs e)
        {
            // Inverse of the read mapping: a ratio of 3 * CurrentRatioStep is sent as 3. The cast
            // to byte keeps only the low eight bits of the step count, so the slider range must
            // stay within 255 steps.
            var data = Math.Round(_viewModel.CurrentRatio / CurrentRatioStep);
            Util.SendAppComandOnce(Request.CurrentRatioId19V01Write, (byte)data);
        }

        public void OpenColorsPage(string color)
        {
            Navigation.PushAsync(new Views.AdvancedSettings.DisplayColorSelectionPage(_viewModel, color));
        }
    }
}
