/*
 * Shows and edits two controller data-source flags, voltage and battery, which travel to and from
 * the device packed into a single byte. The constructor restores both flags from the cached frame.
 * While the page is visible, it listens for messages and requests a fresh read if the firmware
 * supports the feature. A valid read response updates the flags and is cached. A successful write
 * response caches the bytes of a write request rebuilt from the current flags. The page is its own
 * binding context, so its setters notify the XAML directly.
 */
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Requests;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Frames;
using Frame = SydeLio.Utils.Frames.Frame;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Texts;
using Acr.UserDialogs;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using SydeLio.Languages;

namespace SydeLio.Views.AdvancedSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [DesignTimeVisible(false)]
    public partial class DataSourcesPage : ContentPage
    {
        private static string TAG = "DataSourcesPage";
        /// <summary>
        /// Backing field that SetDataSources and the confirm callback write directly, so the
        /// setter's early return and warning dialog do not run for them.
        /// </summary>
        private bool checkControllerVoltage;
        private bool checkControllerBattery;
        private Guid TAG_ID = Guid.NewGuid();

        public DataSourcesPage()
        {
            InitializeComponent();

            // Nothing is cached before the first read, so both flags stay false until a read
            // response arrives.
            byte[] dataSourcesFrameBytes = DBCache.Get(DBKey.DISPLAY_DATA_SOURCES);
            if (dataSourcesFrameBytes != null)
            {
                LoadDataSourcesFrame(dataSourcesFrameBytes);
            }


            ReadControllerValues = new Command(() =>
            {
                ExecuteReadControllerValues();
            });

            WriteControllerValues = new Command(() =>
            {
                ExecuteWriteControllerValues();
            });

            // XAML bindings resolve against this page, so the check properties and both commands
            // are bound from here.
            BindingContext = this;
        }

        public bool CheckControllerVoltage
        {
            get => checkControllerVoltage;
            set
            {
                // Setting true when already true returns with no notification and no second
                // warning dialog.
                if (checkControllerVoltage == true && value == true)
                {
                    return;
                }

                checkControllerVoltage = value;
                OnPropertyChanged(nameof(CheckControllerVoltage));

                // Clearing the flag needs no confirmation.
                if (value == false)
                {
                    return;
                }

                DisplaySettingsFrameModel displaySettings = new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS), 2)?.DisplaySettings;
                // If no settings can be extracted, the flag stays set and no warning is shown.
                if (displaySettings == null)

                {
                    Log.Debug($"{TAG} could not retrieve display settings from cache");
                    return;
                }

                // For protocol types 1, 4 and 240 the user must confirm. The flag is already true
                // and notified before the dialog opens, so a cancel has to undo it afterwards.
                if (displaySettings.ProtocolType == 1 ||
                    displaySettings.ProtocolType == 4 ||
                    displaySettings.ProtocolType == 240)
                {
                    UserDialogs.Instance.Confirm(new ConfirmConfig()
                    {
                        Message = AppResources.BafangVoltageWarning,
                        Title = AppResources.Warning,
                        OkText = AppResources.PopupOkAction,
                        CancelText = AppResources.PopupCancelAction,
                        OnAction = new Action<bool>((result) =>
                        {
                            if (result == false)
                            {
                                // Writes the field rather than the property so the setter is not
                                // re-entered, then notifies so the bound checkbox clears.
                                checkControllerVoltage = false;
                                OnPropertyChanged(nameof(CheckControllerVoltage));
                            }
                        })
                    });
                }
            }
        }

        /// <summary>
        /// Has no confirmation step and notifies on every set, even when the value is unchanged.
        /// </summary>
        public bool CheckControllerBattery
        {
            get => checkControllerBattery;
            set
            {
                checkControllerBattery = value;
                OnPropertyChanged(nameof(CheckControllerBattery));
            }
        }

        public Command ReadControllerValues { get; private set; }
        public Command WriteControllerValues { get; private set; }
        private bool IsDisplayCompatibleWithDataSources
        {
            get => FirmwareVersionUtils.IsFeatureCompatible("DataSources");
        }

        private bool IsControllerCompatibleWithDataSources
        {
            get
            {
                // When not connected, the result stays true, so the controller check only
                // restricts the page while a device is connected.
                bool result = true;

                if (App.IsConnected)
                {
                    result = false;

                    DisplaySettingsFrameModel displaySettings = new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS), 2)?.DisplaySettings;
                    if (displaySettings == null)

                    {
                        Log.Debug($"{TAG} could not retrieve display settings from cache");
                        return false;
                    }

                    // While connected, only these protocol types pass, and missing cached settings
                    // also count as incompatible.
                    if (displaySettings.ProtocolType == 1 ||
                        displaySettings.ProtocolType == 4 ||
                        displaySettings.ProtocolType == 240 ||
                        displaySettings.ProtocolType == 9 ||
                        displaySettings.ProtocolType == 10 ||
                        displaySettings.ProtocolType == 11 ||
                        displaySettings.ProtocolType == 17)
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Both checks are re-evaluated on each read of this property.
        /// </summary>
        public bool AreButtonsEnabled => IsDisplayCompatibleWithDataSources && IsControllerCompatibleWithDataSources;

        public void ExecuteReadControllerValues()
        {
            Log.Debug("Send controller values read");
            MessageService.SendOnce(Request.ControllerVoltageBatteryRead);
        }

        private byte MaskByte(byte value, FrameItem frameItem)
        {
            // The mask is applied before the shift, so value bits outside the mask are dropped.
            // The byte cast discards any bits shifted past bit 7. Example: value 1 with mask 1 and
            // shift 3 gives 8.
            return (byte)((value & frameItem.MaskNew) << frameItem.Shift);
        }

        private byte[] GetDataSourcesFrame()
        {
            // Both flags share byte 0: voltage is placed first and battery is ORed in, so their
            // positions must not overlap. If voltage used shift 0 and battery shift 1, setting
            // both would give 3.
            byte[] bytes = new byte[] {
                MaskByte((byte)(CheckControllerVoltage ? 1 : 0), Frame.ControllerValues.ControllerVoltage)
            };

            bytes[0] |= MaskByte((byte)(CheckControllerBattery ? 1 : 0), Frame.ControllerValues.ControllerBattery);

            return bytes;
        }

        public RequestModel GetWriteRequest()
        {
            // Clones the write request template with the one-byte payload built from the current
            // flags.
            return RequestHelper.CloneRequest(Request.ControllerVoltageBatteryWrite, GetDataSourcesFrame(), false);
        }

        public void ExecuteWriteControllerValues()
        {
            Log.Debug("Send controller values read");
            MessageService.SendOnce(GetWriteRequest());
        }

        public void SetDataSources(DataSourcesModel model)
        {
            // Assigns the backing fields so that loading values from the device or the cache does
            // not trigger the voltage warning. The two notifications then refresh the checkboxes.
            checkControllerVoltage = model.ControllerVoltage;
            checkControllerBattery = model.ControllerBattery;

            OnPropertyChanged(nameof(CheckControllerVoltage));
            OnPropertyChanged(nameof(CheckControllerBattery));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Registered under TAG and removed in OnDisappearing, so the subscription is renewed
            // each time the page appears.
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);

            if (FirmwareVersionUtils.IsFeatureCompatible("DataSources"))
            {
                // The reply is handled by the ControllerVoltageBatteryRead case in
                // SubscribeToMessages.
                MessageService.SendOnce(Request.ControllerVoltageBatteryRead);
            }

            if (!IsDisplayCompatibleWithDataSources)
            {
                var message = $"This feature requires minimum firmware version {FirmwareVersionUtils.GetMinimumVersion("DataSources")}";
                DisplayAlert(AppResources.PopupAlertTitle, message, AppResources.PopupOkAction);
            }

            // Both alerts can show on one appearance. The null-conditional ProtocolType leaves the
            // parentheses empty when no settings are cached.
            if (!IsControllerCompatibleWithDataSources)
            {
                var message = $"This feature cannot be used on the current controller ({new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS), 2).DisplaySettings?.ProtocolType})";
                DisplayAlert(AppResources.PopupAlertTitle, message, AppResources.PopupOkAction);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenterHelper.Unsubscribe(TAG, this);
        }

        private void LoadDataSourcesFrame(byte[] data)
        {
            // Invalid data is ignored, leaving the current flags unchanged.
            var extractor = new DataSourcesExtractor(data, 2);

            if (extractor.IsValid)
            {
                SetDataSources(extractor.Extract());
            }
        }

        private void SubscribeToMessages()
        {
            // The page is the recipient, and each case matches an event name produced with nameof
            // from the request it answers.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, (r, message) =>
            {
                switch (message.Event)
                {
                    case nameof(Request.ControllerVoltageBatteryRead):
                        {
                            // This extraction only decides the toast and whether to store the
                            // bytes; LoadDataSourcesFrame parses the same bytes again.
                            var dataSourcesExtractor = new DataSourcesExtractor(message.ReadBytes, 2);
                            Util.ToastResult(message.Event, dataSourcesExtractor.IsValid);

                            if (dataSourcesExtractor.IsValid)
                            {
                                LoadDataSourcesFrame(message.ReadBytes);
                                // Only valid responses are cached, so the constructor restores
                                // them on the next visit.
                                DBCache.SaveSettings(DBKey.DISPLAY_DATA_SOURCES, message.ReadBytes);
                            }
                            break;
                        }
                    case nameof(Request.ControllerVoltageBatteryWrite):
                        Util.ToastResult(message.Event, message.IsValidWrite);
                        if (message.IsValidWrite == true)
                        {
                            // The request is rebuilt from the current flags, and its CommandCRC
                            // bytes are cached under the key the read path uses, so the
                            // constructor loads them next time.
                            RequestModel request = GetWriteRequest();
                            DBCache.SaveSettings(DBKey.DISPLAY_DATA_SOURCES, request.CommandCRC);
                        }

                        break;
                }
            });
        }
    }
}
