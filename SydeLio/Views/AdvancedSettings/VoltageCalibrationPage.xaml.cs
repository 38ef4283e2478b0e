/*
 * A Xamarin.Forms page, acting as its own binding context, that calibrates the battery voltage
 * ratio from a full-battery voltage the user types or picks from a preset list. Typed or picked
 * input passes through the FullBatteryLevel setter, which validates it and enables the calibration
 * button. On calibration the entered voltage is divided by the stored latest voltage reading,
 * scaled to a ushort in units of 1/10000, and sent as a two-byte frame, followed by a queued
 * read-back that refreshes VoltageRatio. Device replies arrive as ByteArrayEventMessage, handled
 * only while the page is between OnAppearing and OnDisappearing.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Languages;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Requests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SydeLio.Views.AdvancedSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoltageCalibrationPage : ContentPage
    {
        /// <summary>
        /// Prefix for debug logs and the key passed to MessagingCenterHelper when subscribing and
        /// unsubscribing.
        /// </summary>
        private static string TAG = "VoltageCalibrationPage";

        /// <summary>
        /// A new Guid per page instance, appended to debug logs so that messages handled by
        /// different instances can be told apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        /// <summary>
        /// Starts null, so calibrating before any input fails at Double.Parse and is only logged.
        /// </summary>
        public string fullBatteryLevel;

        /// <summary>
        /// A field initializer does not run the property setter, so this first preset does not fill
        /// FullBatteryLevel until the user picks an entry.
        /// </summary>
        private PickerBatteryVoltage selectedBatteryVoltageCalibrate = Defs.BatteryVoltageEntries[0];

        public IList<PickerBatteryVoltage> BatteryVoltageList => Defs.BatteryVoltageEntries;
        public PickerBatteryVoltage SelectedBatteryVoltageCalibrate
        {
            get => selectedBatteryVoltageCalibrate;
            set
            {
                if (selectedBatteryVoltageCalibrate != value)
                {
                    // The preset voltage goes through the FullBatteryLevel setter, so it is
                    // validated and enables the button like typed input.
                    FullBatteryLevel = value.FullBatteryVoltage.ToString();
                    selectedBatteryVoltageCalibrate = value;
                    OnPropertyChanged(nameof(SelectedBatteryVoltageCalibrate));
                }
            }
        }

        /// <summary>
        /// Needs at least four bytes. Bytes 0 and 1 are ignored, and a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal double GetVoltageRation(byte[] receivedBytes)
        {
            // Little-endian 16-bit value from bytes 2 and 3, scaled by 1/10000: bytes 0x10 0x27
            // give 10000, shown as 1.0000.
            return ((receivedBytes[2] + (receivedBytes[3] * 0x100)) / 10000.0);
        }

        /// <summary>
        /// Reports failure only by throwing. Empty or non-numeric text throws from Double.Parse,
        /// and the FullBatteryLevel setter treats that the same as a range failure.
        /// </summary>
        internal void ValidateUShortMillies(string value)
        {
            var valueDouble = Double.Parse(value);
            // Rejects a nonzero thousandths digit: 42.125 gives 42125 % 10 = 5.
            double remainder = valueDouble * 1000 % 10;
            if (remainder != 0) { throw new Exception("Invalid decimals"); }
            // Accepts 0 to 655.35, the range that fits a ushort counted in hundredths.
            if (valueDouble < 0 || valueDouble > ushort.MaxValue / 100.0) { throw new Exception("Value outside of boudaries"); }
        }

        /// <summary>
        /// Public backing field. Assigning it directly skips the change notification that
        /// CalibrationButtonState raises.
        /// </summary>
        public bool calibrationButtonState = Defs.CalibrationButtonStateDefault;

        public bool CalibrationButtonState
        {
            get => calibrationButtonState;
            set
            {
                if (calibrationButtonState != value)
                {
                    calibrationButtonState = value;
                    OnPropertyChanged(nameof(CalibrationButtonState));

                }
            }
        }

        /// <summary>
        /// Rejected input never replaces the stored value. For example, typing "abc" after "42.5"
        /// keeps "42.5".
        /// </summary>
        public string FullBatteryLevel
        {
            get => fullBatteryLevel;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                }
                catch
                {
                    // An empty string is the one rejected value that is stored, so the field can
                    // be cleared. It leaves the button state unchanged.
                    if (value == "") { fullBatteryLevel = value; }
                    // Raised even on rejection, so a bound view re-reads the stored value instead
                    // of keeping the rejected text.
                    OnPropertyChanged(nameof(FullBatteryLevel));
                    return;
                }
                if (fullBatteryLevel != value)
                {
                    fullBatteryLevel = value;
                    // The button is enabled only by a new value that passed validation. Nothing on
                    // this page disables it again.
                    CalibrationButtonState = true;
                    OnPropertyChanged(nameof(FullBatteryLevel));
                }
            }
        }

        /// <summary>
        /// Starts at 1.0, shown as "1.0000". Writing this public field directly skips both
        /// notifications.
        /// </summary>
        public double voltageRatio = 1.0;

        public double VoltageRatio
        {
            get => voltageRatio;
            // Both properties are notified because VoltageRatioString is derived from the same
            // field.
            set
            {
                voltageRatio = value;
                OnPropertyChanged(nameof(VoltageRatio));
                OnPropertyChanged(nameof(VoltageRatioString));
            }
        }
        public string VoltageRatioString
        {
            // Four decimals match the 1/10000 resolution of the stored ratio.
            get => voltageRatio.ToString("F4");
        }
        public VoltageCalibrationPage()
        {
            InitializeComponent();
            // The XAML bindings resolve against this page's own properties.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the Unsubscribe in OnDisappearing, so replies are handled only while the
            // page is visible.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void SubscribeToMessages()
        {
            // Every ByteArrayEventMessage reaches this handler, and the switch acts only on the
            // two voltage-ratio events.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, message) =>
            {
                // Only this page's two events are logged. Other byte-array messages still reach
                // the switch and are ignored.
                if (message.Event == "VoltageRatioWrite"
                || message.Event == "VoltageRatioRead")
                    Log.Debug($"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                switch (message.Event)
                {
                    case "VoltageRatioWrite":
                        // The toast reports success or failure from IsValidWrite. The displayed
                        // ratio is not changed by a write reply.
                        Util.ToastResult(AppResources.VoltageCalibrationConfirmation, message.IsValidWrite, 2500);
                        Util.sendInfoLogMessage("VoltageCalibration response: " + Util.BytesToHexString(message.ReadBytes));
                        break;
                    case "VoltageRatioRead":
                        Util.Toast(LocalizationResourceManager.Instance["VoltageCalibrationRead"], 2500, false);
                        VoltageRatio = GetVoltageRation(message.ReadBytes);
                        Util.sendInfoLogMessage("VoltageCalibration response: " + Util.BytesToHexString(message.ReadBytes));
                        break;
                    default: break;
                }
            });
        }

        private async void Button_Voltage_Calibration_Info_Pressed(object sender, EventArgs e)
        {
            await DisplayAlert(LocalizationResourceManager.Instance["PopupWarningTitle"],
LocalizationResourceManager.Instance["VoltageCalibrationInfo"], LocalizationResourceManager.Instance["PopupOkAction"]);
        }

        void Button_Voltage_Read_Pressed(System.Object sender, System.EventArgs e)
        {
            // Sends the read request with no payload. It changes no state here.
            MessageService.SendOnce(SydeLio.Utils.Requests.Request.VoltageRatioId0FV01Read);

        }

        void Button_Voltage_Calibration_Pressed(System.Object sender, System.EventArgs e)
        {
            sendVoltageRation();
        }

        /// <summary>
        /// Always returns exactly two bytes. For example, a ratio of 10120 (0x2788) gives 0x88 then
        /// 0x27 on a little-endian host.
        /// </summary>
        public byte[] GetVoltageRationFrameData(ushort voltageRatio)
        {
            // BitConverter uses host byte order, so on little-endian hosts the low byte goes
            // first, the same order GetVoltageRation decodes.
            byte[] voltageRatioBytes = BitConverter.GetBytes(voltageRatio);
            byte[] frame_bytes = new byte[]
            {

                voltageRatioBytes[0],
                voltageRatioBytes[1]
            };
            return frame_bytes;
        }

        /// <summary>
        /// Parses the input, computes the ratio, checks the input against the latest reading, then
        /// sends the write and queues a read-back. Any failure before the write returns without
        /// sending anything.
        /// </summary>
        internal void sendVoltageRation()
        {
            ushort voltageRatio = 0;
            double voltageInput = 0;
            try
            {
                voltageInput = Double.Parse(FullBatteryLevel);
                // Ratio in units of 1/10000: entering 42.00 with a latest reading of 41.50 gives
                // 420000 / 41.5 = 10120.48, which Convert rounds to 10120. A result that is NaN,
                // infinite or over 65535 throws and nothing is sent.
                voltageRatio = Convert.ToUInt16(voltageInput * 1000 * 10 / MySettings.Default.LatestVoltageRead);

            }
            catch (Exception ex)
            {
                Util.sendInfoLogMessage($"{ex}");
                return;
            }

            // Nothing is sent unless the entered voltage is within 2.5 V of the latest reading.
            if (Math.Abs(MySettings.Default.LatestVoltageRead - voltageInput) > 2.5)
            {
                Util.sendInfoLogMessage(String.Format(LocalizationResourceManager.Instance["VoltageCalibrationOutOfBoundaries"],
                    voltageRatio));
                string message = LocalizationResourceManager.Instance["VoltageCalibrationAlert"];
                // The alert is not awaited, so the method returns while the alert is still shown.
                DisplayAlert(LocalizationResourceManager.Instance["PopupAlertTitle"],
            message, LocalizationResourceManager.Instance["PopupOkAction"]);

                return;
            }


            byte[] responseBytes = GetVoltageRationFrameData(voltageRatio);

            MessageService.SendOnce(
                Utils.Requests.Request.VoltageRatioId0FV01, responseBytes);

            Util.sendInfoLogMessage($"Calibration value: {voltageRatio}, {Double.Parse(FullBatteryLevel)}, {MySettings.Default.LatestVoltageRead}");

            // The read-back is built only after the write has been handed to MessageService.
            RequestModel requestModel = Utils.Requests.Request.VoltageRatioId0FV01Read.Clone();
            RequestsBuffer requestBuffer = new RequestsBuffer(requestModel)
            {
                ShowLoading = false,
                PostAction = (task, requestsBuffer) =>
                {
                    // Sent before the result is checked, so it goes out even when the read-back
                    // returned no bytes.
                    WeakReferenceMessenger.Default.Send("PushDashboardView");
                    // A failed or empty read leaves the displayed ratio unchanged.
                    var receiveBytes = requestsBuffer.Models[0]?.Result?.ReceiveBytes;
                    if (receiveBytes != null)
                    {
                        VoltageRatio = GetVoltageRation(receiveBytes);
                    }
                }
            };

            MessageService.SendBulkOnce(requestBuffer);

        }
    }
}
