/*
 * Backs the display settings screen. The constructor unpacks a display settings frame into picker
 * selections and decimal text fields, and the property setters validate user edits, with a few of
 * them copying the choice straight into MySettings.Default. sendWriteSettings checks every field,
 * packs the values back into a 30-byte payload and sends it as a write request. Battery levels and
 * capacities are edited as decimals but travel as ushort counts of 0.01 or 0.001 steps.
 * ActionsBeforeStoring and StoreSettings then persist protocol, switch mode, units and assist
 * levels and broadcast change messages, while a password prompt guards the service settings page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Languages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using Frame = SydeLio.Utils.Frames.Frame;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using SydeLio.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// Relies on SetProperty and OnPropertyChanged from SimpleBaseViewModel. Most properties here
    /// raise change notifications by hand and only when the value actually differs, while the plain
    /// auto-properties never notify, so a binding will not see them change after the page is built.
    /// </summary>
    public class DisplaySettingsViewModel : SimpleBaseViewModel
    {
        public bool IsEditable { get; set; } = true;
        public string BafangModeSwitchText { get; set; } = "Bafang switch mode";

        /// <summary>
        /// Starts unlocked only on RalteVan builds where the unlock has already been saved.
        /// </summary>
        private bool _unlockedVisibilityMW =
            BuildDef.IsRalteVan && MySettings.Default.RalteVanUnlocked;

        /// <summary>
        /// The constructor sets this while it loads battery levels, so the setters' check for a
        /// value of 60 or more does not open a dialog for values that came from the device.
        /// TriggerVoltageWarning returns early while it is true.
        /// </summary>
        private bool suppressHighVoltageWarning;
        private PickerByte _selectedBatteryUsed;

        /// <summary>
        /// Set once in the constructor from FrameDataId == 41. It selects the 0.01 step in
        /// GetStringUshort and the 655.35 upper limit in ValidateUShortMillies, against 0.001 and
        /// 65.535 otherwise.
        /// </summary>
        public bool IsNewFrame { get; set; }

        /// <summary>
        /// Picker sources exposed straight from the shared Defs tables. Each Selected… property
        /// holds one item from its matching list, and the constructor finds that item from the raw
        /// frame byte with GetFirstOrDefault. Road-mode PAS reuses the nine-level assist table.
        /// </summary>
        public IList<PickerByte> PreferredUnitsList => Defs.PreferredUnitsEntries;
        public IList<PickerByte> SecondaryUnitList => Defs.SecondaryUnitEntries;
        public IList<PickerByte> ResetTripList => Defs.ResetTripEntries;
        public IList<PickerByte> StartupWithRoadModeList => Defs.StartupWithRoadModeEntries;
        public IList<PickerByte> ModeBtnPressFunctionList => Defs.ModeBtnPressFunctionEntries;
        public IList<PickerByte> ImmobilizerList => Defs.ImmobilizerEntries;
        public IList<PickerByte> RoadRestrictList => Defs.RoadRestrictEntries;
        public IList<PickerByte> AssistLevelsList => Defs.AssistLevelsEntries;
        public IList<PickerByte> ProtocolTypeList => Defs.ProtocolTypeEntries;
        public IList<PickerByte> PowerOffList => Defs.PowerOffEntries;
        public IList<PickerByte> ModeLabelsList => Defs.ModeLabelsEntries;
        public IList<PickerByte> BatteryUsedList => Defs.BatteryUsedEntries;
        public IList<PickerByte> RoadModeMaxPASList => Defs.AssistLevel9Entries;
        public IList<PickerByte> BafangModeSwitchList => Defs.BafangModeSwitchEntries;
        public IList<PickerByte> StartupKeepLightOnList => Defs.StartupKeepLightOnEntries;
        public IList<PickerByte> DisplayMainScreenLayoutList => Defs.DisplayMainScreenLayoutEntries;
        public IList<PickerBatteryVoltage> BatteryVoltageList => Defs.BatteryVoltageEntries;
        public IList<PickerString> WheelSizeList => Defs.WheelSizeEntries;

        /// <summary>
        /// Plain auto-properties with no change notification. If code changes one after binding, it
        /// must raise OnPropertyChanged itself, as the SelectedProtocolType setter does for
        /// SelectedAssistLevels.
        /// </summary>
        public PickerByte SelectedImmobilizer { get; set; }
        public PickerByte SelectedRoadRestrict { get; set; }
        public PickerByte SelectedStartupKeepLightOn { get; set; }
        public PickerByte SelectedBafangModeSwitch { get; set; }
        public PickerByte SelectedResetTrip { get; set; }
        public PickerByte SelectedStartupWithRoadMode { get; set; }
        public PickerByte SelectedModeBtnPressFunction { get; set; }
        public PickerByte SelectedPowerOff { get; set; }
        public PickerByte SelectedModeLabels { get; set; }
        public PickerByte SelectedAssistLevels { get; set; }
        public PickerByte SelectedSecondaryUnit { get; set; }
        public PickerByte SelectedMaxSpeedRoadMode { get; set; }
        public PickerByte SelectedMaxSpeedOffroadMode { get; set; }
        public PickerByte SelectedDisplayMainScreenLayout { get; set; }

        /// <summary>
        /// The voltage and wheel-size presets start at the first entry of each table and are never
        /// read from the frame, so the pickers can show a preset that differs from the level and
        /// circumference text loaded beside them.
        /// </summary>
        private PickerString selectedWheelSize = Defs.WheelSizeEntries[0];
        private PickerBatteryVoltage selectedVoltageBattery1 = Defs.BatteryVoltageEntries[0];
        private PickerBatteryVoltage selectedVoltageBattery2 = Defs.BatteryVoltageEntries[0];
        private PickerBatteryVoltage selectedVoltageBattery3 = Defs.BatteryVoltageEntries[0];

        /// <summary>
        /// Built in the constructor as wrappers around async void handlers, so the button does not
        /// wait for navigation or the password prompt to finish.
        /// </summary>
        public Command AdvancedBtnCommand { get; set; }
        public Command ServiceModeBtnCommand { get; set; }

        public INavigation Navigation { get; set; }

        /// <summary>
        /// Static, so the last payload sent is shared by every instance and outlives the page that
        /// built it. sendWriteSettings sets it only after validation passes.
        /// </summary>
        public static RequestModel LastWriteRequest { get; set; }

        /// <summary>
        /// Convenience overload that takes the extractor's parsed DisplaySettings frame and
        /// delegates all setup to the frame-model constructor.
        /// </summary>
        public DisplaySettingsViewModel(DisplaySettingsExtractor settingsExtractor, INavigation navigation)
            : this(settingsExtractor.DisplaySettings, navigation)
        {
        }

        public DisplaySettingsViewModel(DisplaySettingsFrameModel settingsData, INavigation navigation)
        {
            Log.Debug("Creating " + TAG);

            // Must be set before the battery fields below: GetStringUshort scales by it and the
            // battery setters validate against the limit it selects.
            IsNewFrame = settingsData.FrameDataId == 41;

            // This setter writes straight into MySettings.Default.PreferredUnits, so building the
            // view model already overwrites the stored units with the frame's value.
            // SelectedBatteryUsed below does the same for BatteryUsed.
            SelectedPreferredUnits = Defs.PreferredUnitsEntries.GetFirstOrDefault(settingsData.PreferredUnits);
            SelectedAssistLevels = Defs.AssistLevelsEntries.GetFirstOrDefault(settingsData.AssistLevels);
            SelectedImmobilizer = Defs.ImmobilizerEntries.GetFirstOrDefault(settingsData.Immobilizer);
            SelectedRoadRestrict = Defs.RoadRestrictEntries.GetFirstOrDefault(settingsData.RoadRestrict);
            SelectedStartupWithRoadMode =
                Defs.StartupWithRoadModeEntries.GetFirstOrDefault(settingsData.StartupWithRoadMode);
            SelectedModeBtnPressFunction =
                Defs.ModeBtnPressFunctionEntries.GetFirstOrDefault(settingsData.ModeBtnPressFunction);
            SelectedPowerOff = Defs.PowerOffEntries.GetFirstOrDefault(settingsData.PowerOff);
            SelectedModeLabels = Defs.ModeLabelsEntries.GetFirstOrDefault(settingsData.ModeLabels);
            SelectedBatteryUsed = Defs.BatteryUsedEntries.GetFirstOrDefault(settingsData.BatteryUsed);
            // Has to follow SelectedAssistLevels because this setter reads
            // SelectedAssistLevels.Name. When the protocol name matches the setter's substring
            // check and the frame holds 9 levels, the view model starts at 5 levels instead.
            SelectedProtocolType = Defs.ProtocolTypeEntries.GetFirstOrDefault(settingsData.ProtocolType);
            SelectedSecondaryUnit = Defs.SecondaryUnitEntries.GetFirstOrDefault(settingsData.SecondaryUnit);
            SelectedDisplayMainScreenLayout =
                Defs.DisplayMainScreenLayoutEntries.GetFirstOrDefault(settingsData.DisplayMainScreenLayout);
            SelectedResetTrip = Defs.ResetTripEntries.GetFirstOrDefault(settingsData.ResetTrip);
            // Goes through the WheelCircumference setter. A ushort rendered as text always parses
            // back as a ushort, so it is always accepted.
            WheelCircumference = settingsData.WheelCircumference.ToString();
            SelectedBafangModeSwitch = Defs.BafangModeSwitchEntries.GetFirstOrDefault(
                settingsData.BafangSwitchModeType);
            SelectedStartupKeepLightOn = Defs.StartupKeepLightOnEntries.GetFirstOrDefault(
                settingsData.StartupKeepLightOn);
            // Byte values rendered as text always pass the byte.Parse check in the speed setters.
            MaxSpeedRoad = settingsData.MaxSpeedRoadMode.ToString();
            MaxSpeedOffRoad = settingsData.MaxSpeedOffRoadMode.ToString();

            //Suppress warning when loading high voltage setting
            suppressHighVoltageWarning = true;
            // Each raw count is scaled to a decimal string and then passed through the setter's
            // validation. For example, raw 4250 with the 0.01 step becomes 42.5, and raw 42500
            // with the 0.001 step also gives 42.5.
            LowLevelBattery1 = GetStringUshort(settingsData.LowLevelBattery1);
            HighLevelBattery1 = GetStringUshort(settingsData.HighLevelBattery1);
            CapacityBattery1 = GetStringUshort(settingsData.CapacityBattery1);
            LowLevelBattery2 = GetStringUshort(settingsData.LowLevelBattery2);
            HighLevelBattery2 = GetStringUshort(settingsData.HighLevelBattery2);
            CapacityBattery2 = GetStringUshort(settingsData.CapacityBattery2);
            LowLevelBattery3 = GetStringUshort(settingsData.LowLevelBattery3);
            HighLevelBattery3 = GetStringUshort(settingsData.HighLevelBattery3);
            CapacityBattery3 = GetStringUshort(settingsData.CapacityBattery3);
            suppressHighVoltageWarning = false;

            // The layout picker is shown when no device is chosen, or when the chosen device is a
            // V2 device whose firmware supports DisplaySettingsV5. UpdateFields recomputes this
            // with an extra case for no connection.
            IsDisplayMainScreenLayoutVisibile = MySettings.Default.SelectedDevice == null ||
                                                (BtDeviceNames.IsV2Device(MySettings.Default.SelectedDevice.DeviceName) &&
                                                 FirmwareVersionUtils.IsFeatureCompatible(
                                                     "DisplaySettingsV5"));
            // The startup headlight option is hidden once the firmware supports the decoupled
            // headlamp feature.
            IsStartupHeadlightVisible = !FirmwareVersionUtils.IsFeatureCompatible("DecoupledHeadlamp");
            // Set here from the frame and kept in sync by the SelectedProtocolType setter, which
            // raises the notification that this auto-property cannot raise itself.
            IsHMISpeedLimitVisible = !IsAsiProtocol(settingsData.ProtocolType);

            Navigation = navigation;
            AdvancedBtnCommand = new Command(() => { ExecuteAdvancedBtnCommand(); });
            ServiceModeBtnCommand = new Command(() => { ExecuteServiceModeBtnCommand(); });
        }

        /// <summary>
        /// Casts the raw protocol byte to BikeProtocol and matches it against the three listed
        /// members. Any other byte, including values with no enum member, gives false.
        /// </summary>
        private bool IsAsiProtocol(byte protocolType)
        {
            var protocol = (BikeProtocol)protocolType;
            return protocol == BikeProtocol.Asi || protocol == BikeProtocol.AsiSwap ||
                   protocol == BikeProtocol.AsiLuna;
        }

        private bool isBafangSwitchModeVisibile;

        private bool selectedRoadModeMaxPASAvalability;

        private PickerByte selectedPreferredUnits;
        private PickerByte selectedProtocolType;
        /// <summary>
        /// These backing fields are public, so writing them directly skips the parse checks and
        /// change notifications of the matching properties below.
        /// </summary>
        public string maxSpeedRoad;

        public string maxSpeedOffRoad;
        public string wheelCircumference;
        public string lowLevelBattery1;
        public string highLevelBattery1;
        public string lowLevelBattery2;
        public string highLevelBattery2;
        public string lowLevelBattery3;
        public string highLevelBattery3;
        public string capacityBattery1;
        public string capacityBattery2;
        public string capacityBattery3;

        private bool isDisplayMainScreenLayoutVisibile;

        /// <summary>
        /// Uses the base SetProperty helper rather than the hand-written compare-and-notify pattern
        /// used by the other properties.
        /// </summary>
        public bool IsDisplayMainScreenLayoutVisibile
        {
            get => isDisplayMainScreenLayoutVisibile;
            set
            {
                SetProperty(ref isDisplayMainScreenLayoutVisibile, value);
            }
        }

        public bool IsStartupHeadlightVisible { get; set; }
        public bool IsHMISpeedLimitVisible { get; set; }

        /// <summary>
        /// Picks the read request from the DisplaySettingsFirmware feature check, the same check
        /// GetUshort uses to choose its step, and sends it once.
        /// </summary>
        public void ExecuteReadBtnCommand()
        {
            var request = FirmwareVersionUtils.IsFeatureCompatible("DisplaySettingsFirmware")
                ? Request.DisplaySettingsId29Read
                : Request.DisplaySettingsId05V01Read;
            Util.SendMessageOnce(request);
        }

        private void ExecuteWriteBtnCommand()
        {
            sendWriteSettings();
        }

        /// <summary>
        /// CheckValidInputs returns an empty string when every field passes. Any other result is
        /// shown as an alert and nothing is sent, which leaves LastWriteRequest unchanged.
        /// </summary>
        public void sendWriteSettings()
        {
            var errors = CheckValidInputs;
            if (errors != "")
            {
                UserDialogs.Instance.Alert(errors, AppResources.PopupErrorTitle, AppResources.PopupOkAction);
                return;
            }

            // Stored before sending so LastWriteRequest holds exactly the request that went out.
            LastWriteRequest = GetWriteRequest();
            Log.Debug($"sendWriteSettings {LastWriteRequest}");
            MessageService.SendOnce(LastWriteRequest);
        }

        private async void ExecuteAdvancedBtnCommand()
        {
            await Navigation.PushAsync(new DisplayAdvancedSettingsPage());
        }

        /// <summary>
        /// A stored dealer flag opens the page without a prompt. Otherwise the typed text is
        /// matched against two passwords: the service one only opens the page, while the dealer one
        /// only sets and saves the flag. The page itself then opens on the next press.
        /// </summary>
        private async void ExecuteServiceModeBtnCommand()
        {
            if (StoredSettings.IsMwDealer)
            {
                await Navigation.PushAsync(new DisplayAdvancedSettingsMWPage());
            }
            else
            {
                var config = new PromptConfig
                {
                    Title = Text.POPUP_PASSWORD_TITLE,
                    MaxLength = 50,
                    InputType = InputType.Password,
                    CancelText = Text.POPUP_CANCEL_ACTION,
                    OkText = Text.POPUP_OK_ACTION
                };

                var result = await UserDialogs.Instance.PromptAsync(config);
                // The accepted service password depends on App.isDebugMode at the moment of the
                // press.
                var unlockPassword = App.isDebugMode ? "<DEBUG_PASSWORD>" : "<SERVICE_PASSWORD>";
                var passwordDealer = "<DEALER_PASSWORD>";

                // Checking result.Ok first means a cancelled prompt falls through to the
                // wrong-password toast.
                if (result.Ok && result.Text == unlockPassword)
                {
                    await Navigation.PushAsync(new DisplayAdvancedSettingsMWPage());
                }
                else if (result.Ok && result.Text == passwordDealer)
                {
                    // The flag is saved at once and a ProtocolTypeChanged message is broadcast, so
                    // listeners can refresh after dealer access is granted.
                    StoredSettings.IsMwDealer = true;
                    StoredSettings.Save("ExecuteServiceModeBtnCommand");
                    WeakReferenceMessenger.Default.Send("ProtocolTypeChanged");
                    Util.Toast($"MWDealer flag {StoredSettings.IsMwDealer}", 2500);
                }
                else
                {
                    Util.ToastAlert(AppResources.ToastWrongPassword);
                }
            }
        }

        /// <summary>
        /// Converts a raw frame count to decimal text using IsNewFrame: 0.01 per step for the new
        /// frame, 0.001 otherwise.
        /// </summary>
        public string GetStringUshort(ushort value)
        {
            var bitValue = IsNewFrame ? 0.01 : 0.001;
            return (value * bitValue).ToString();
        }

        /// <summary>
        /// Re-reads the stored BatteryUsed value into the picker. The setter writes that same value
        /// back to MySettings.Default, so the setting is left unchanged.
        /// </summary>
        public void UpdateBatteryUsed()
        {
            SelectedBatteryUsed = Defs.BatteryUsedEntries.GetFirstOrDefault(MySettings.Default.BatteryUsed);
        }

        /// <summary>
        /// Every real change is mirrored at once into MySettings.Default.BatteryUsed, before any
        /// write to the device. The setter dereferences value, so it expects a list entry.
        /// </summary>
        public PickerByte SelectedBatteryUsed
        {
            get => _selectedBatteryUsed;
            set
            {
                if (_selectedBatteryUsed != value)
                {
                    _selectedBatteryUsed = value;
                    MySettings.Default.BatteryUsed = value.Value;
                    OnPropertyChanged(nameof(SelectedBatteryUsed));
                }
            }
        }

        public bool UnlockedVisibilityMW
        {
            get => _unlockedVisibilityMW;
            set
            {
                if (_unlockedVisibilityMW != value)
                {
                    _unlockedVisibilityMW = value;
                    OnPropertyChanged(nameof(UnlockedVisibilityMW));
                }
            }
        }

        /// <summary>
        /// Driven by the SelectedProtocolType setter, which sets it true only when the protocol
        /// name contains the switch-mode substring.
        /// </summary>
        public bool IsBafangSwitchModeVisibile
        {
            get => isBafangSwitchModeVisibile;
            set
            {
                if (isBafangSwitchModeVisibile != value)
                {
                    isBafangSwitchModeVisibile = value;
                    OnPropertyChanged(nameof(IsBafangSwitchModeVisibile));
                }
            }
        }

        public bool SelectedRoadModeMaxPASAvalability
        {
            get => selectedRoadModeMaxPASAvalability;
            set
            {
                if (selectedRoadModeMaxPASAvalability != value)
                {
                    selectedRoadModeMaxPASAvalability = value;
                    OnPropertyChanged(nameof(SelectedRoadModeMaxPASAvalability));
                }
            }
        }

        /// <summary>
        /// Like SelectedBatteryUsed, a change is copied into MySettings.Default.PreferredUnits
        /// immediately rather than on store.
        /// </summary>
        public PickerByte SelectedPreferredUnits
        {
            get => selectedPreferredUnits;
            set
            {
                if (selectedPreferredUnits != value)
                {
                    selectedPreferredUnits = value;
                    MySettings.Default.PreferredUnits = selectedPreferredUnits.Value;
                    OnPropertyChanged(nameof(SelectedPreferredUnits));
                }
            }
        }

        /// <summary>
        /// Besides storing the choice, this updates the switch-mode visibility, may lower the
        /// assist levels, and refreshes IsHMISpeedLimitVisible. It reads value.Name and
        /// SelectedAssistLevels.Name, so both must be set entries.
        /// </summary>
        public PickerByte SelectedProtocolType
        {
            get => selectedProtocolType;
            set
            {
                if (selectedProtocolType != value)
                {
                    selectedProtocolType = value;
                    if (value.Name.Contains("Bafang"))
                    {
                        IsBafangSwitchModeVisibile = true;
                    }
                    else
                    {
                        IsBafangSwitchModeVisibile = false;
                    }

                    // When the new protocol name matches this check and 9 assist levels are
                    // selected, the selection drops to the entry with byte value 5. The
                    // notification is raised by hand because SelectedAssistLevels does not raise
                    // one.
                    if (value.Name.Contains("Kunteng") && SelectedAssistLevels.Name.Equals("9"))
                    {
                        SelectedAssistLevels = Defs.AssistLevelsEntries.GetFirstOrDefault((byte)5);
                        OnPropertyChanged(nameof(SelectedAssistLevels));
                    }

                    OnPropertyChanged(nameof(SelectedProtocolType));
                    // Recomputed from the new protocol byte and announced by hand, since
                    // IsHMISpeedLimitVisible is a plain auto-property.
                    IsHMISpeedLimitVisible = !IsAsiProtocol(value.Value);
                    OnPropertyChanged(nameof(IsHMISpeedLimitVisible));
                }
            }
        }

        /// <summary>
        /// Choosing a wheel size copies the preset's Value text into WheelCircumference through its
        /// setter. If that text is not a valid ushort, the circumference keeps its previous value
        /// while the selection still changes.
        /// </summary>
        public PickerString SelectedWheelSize
        {
            get => selectedWheelSize;
            set
            {
                if (selectedWheelSize != value)
                {
                    WheelCircumference = value.Value;
                    selectedWheelSize = value;
                    OnPropertyChanged(nameof(SelectedWheelSize));
                }
            }
        }


        /// <summary>
        /// Text setter pattern shared by the speed, circumference and battery fields. Input that
        /// fails the parse is dropped, except "" which is stored so the entry can be cleared. After
        /// a rejection, PropertyChanged is still raised so the bound entry snaps back to the stored
        /// text. Valid input is stored and announced only when it differs.
        /// </summary>
        public string MaxSpeedRoad
        {
            get => maxSpeedRoad;
            set
            {
                try
                {
                    // byte.Parse bounds the speed to 0–255. "300" or "-1" throws an
                    // OverflowException, and text such as "12.5" or null also throws, so all of
                    // these take the rejection path.
                    var v = byte.Parse(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        maxSpeedRoad = value;
                    }

                    OnPropertyChanged(nameof(MaxSpeedRoad));
                    return;
                }

                if (maxSpeedRoad != value)
                {
                    maxSpeedRoad = value;
                    OnPropertyChanged(nameof(MaxSpeedRoad));
                }
            }
        }

        /// <summary>
        /// Same accept, clear or revert behaviour as MaxSpeedRoad, applied to the off-road speed.
        /// </summary>
        public string MaxSpeedOffRoad
        {
            get => maxSpeedOffRoad;
            set
            {
                try
                {
                    var v = byte.Parse(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        maxSpeedOffRoad = value;
                    }

                    OnPropertyChanged(nameof(MaxSpeedOffRoad));
                    return;
                }

                if (maxSpeedOffRoad != value)
                {
                    maxSpeedOffRoad = value;
                    OnPropertyChanged(nameof(MaxSpeedOffRoad));
                }
            }
        }

        /// <summary>
        /// Same pattern as MaxSpeedRoad, but bounded by ushort.Parse to 0–65535.
        /// </summary>
        public string WheelCircumference
        {
            get => wheelCircumference;
            set
            {
                try
                {
                    var v = ushort.Parse(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        wheelCircumference = value;
                    }

                    OnPropertyChanged(nameof(WheelCircumference));
                    return;
                }

                if (wheelCircumference != value)
                {
                    wheelCircumference = value;
                    OnPropertyChanged(nameof(WheelCircumference));
                }
            }
        }

        /// <summary>
        /// Shows the high-voltage confirmation unless the constructor is loading values. The dialog
        /// is queued on the main thread, so the setter that triggered it returns at once and stores
        /// its value regardless of the answer.
        /// </summary>
        private void TriggerVoltageWarning()
        {
            if (suppressHighVoltageWarning)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                var yeahIknow = await UserDialogs.Instance.ConfirmAsync(AppResources.HighVoltageWarningText,
                    AppResources.Warning, AppResources.PopupOkAction, AppResources.MoreInfo);
                // ConfirmAsync returns false for the second button, MoreInfo, which opens the
                // voltage specification page. OK just closes the dialog.
                if (!yeahIknow)
                {
                    await Launcher.OpenAsync(new Uri(Link.USER_MANUAL_SPECIFICATIONS_VOLTAGE));
                }
            });
        }

        /// <summary>
        /// Applies a voltage preset by writing its low and high values through the text setters, so
        /// they are validated like typed input. A preset value the validation rejects leaves the
        /// old text in place. The HighLevelBattery1 setter also applies its own 60-or-more check,
        /// separate from the one here.
        /// </summary>
        public PickerBatteryVoltage SelectedVoltageBattery1
        {
            get => selectedVoltageBattery1;
            set
            {
                if (selectedVoltageBattery1 != value)
                {
                    if (value.HighBatteryVoltage >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    LowLevelBattery1 = value.LowBatteryVoltage.ToString();
                    HighLevelBattery1 = value.HighBatteryVoltage.ToString();
                    selectedVoltageBattery1 = value;
                    OnPropertyChanged(nameof(SelectedVoltageBattery1));
                }
            }
        }

        /// <summary>
        /// Battery text setter: ValidateUShortMillies must accept the value, which means at most
        /// three decimals and a value between 0 and the frame's limit. Rejected input follows the
        /// MaxSpeedRoad pattern. A new value of 60 or more triggers the voltage warning.
        /// </summary>
        public string LowLevelBattery1
        {
            get => lowLevelBattery1;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        lowLevelBattery1 = value;
                    }

                    OnPropertyChanged(nameof(LowLevelBattery1));
                    return;
                }

                if (lowLevelBattery1 != value)
                {
                    // Cannot throw here, because ValidateUShortMillies has already parsed the same
                    // string successfully.
                    if (double.Parse(value) >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    lowLevelBattery1 = value;
                    OnPropertyChanged(nameof(LowLevelBattery1));
                }
            }
        }

        /// <summary>
        /// Same validation and 60-or-more warning as LowLevelBattery1, for the high level of the
        /// first battery.
        /// </summary>
        public string HighLevelBattery1
        {
            get => highLevelBattery1;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        highLevelBattery1 = value;
                    }

                    OnPropertyChanged(nameof(HighLevelBattery1));
                    return;
                }

                if (highLevelBattery1 != value)
                {
                    if (double.Parse(value) >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    highLevelBattery1 = value;
                    OnPropertyChanged(nameof(HighLevelBattery1));
                }
            }
        }

        /// <summary>
        /// Second-battery counterpart of SelectedVoltageBattery1, writing through LowLevelBattery2
        /// and HighLevelBattery2.
        /// </summary>
        public PickerBatteryVoltage SelectedVoltageBattery2
        {
            get => selectedVoltageBattery2;
            set
            {
                if (selectedVoltageBattery2 != value)
                {
                    if (value.HighBatteryVoltage >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    LowLevelBattery2 = value.LowBatteryVoltage.ToString();
                    HighLevelBattery2 = value.HighBatteryVoltage.ToString();
                    selectedVoltageBattery2 = value;
                    OnPropertyChanged(nameof(SelectedVoltageBattery2));
                }
            }
        }

        /// <summary>
        /// Same rules as LowLevelBattery1, applied to the second battery.
        /// </summary>
        public string LowLevelBattery2
        {
            get => lowLevelBattery2;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        lowLevelBattery2 = value;
                    }

                    OnPropertyChanged(nameof(LowLevelBattery2));
                    return;
                }

                if (lowLevelBattery2 != value)
                {
                    if (double.Parse(value) >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    lowLevelBattery2 = value;
                    OnPropertyChanged(nameof(LowLevelBattery2));
                }
            }
        }

        /// <summary>
        /// Same rules as HighLevelBattery1, applied to the second battery.
        /// </summary>
        public string HighLevelBattery2
        {
            get => highLevelBattery2;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        highLevelBattery2 = value;
                    }

                    OnPropertyChanged(nameof(HighLevelBattery2));
                    return;
                }

                if (highLevelBattery2 != value)
                {
                    if (double.Parse(value) >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    highLevelBattery2 = value;
                    OnPropertyChanged(nameof(HighLevelBattery2));
                }
            }
        }

        /// <summary>
        /// Third-battery counterpart of SelectedVoltageBattery1, writing through LowLevelBattery3
        /// and HighLevelBattery3.
        /// </summary>
        public PickerBatteryVoltage SelectedVoltageBattery3
        {
            get => selectedVoltageBattery3;
            set
            {
                if (selectedVoltageBattery3 != value)
                {
                    if (value.HighBatteryVoltage >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    LowLevelBattery3 = value.LowBatteryVoltage.ToString();
                    HighLevelBattery3 = value.HighBatteryVoltage.ToString();
                    selectedVoltageBattery3 = value;
                    OnPropertyChanged(nameof(SelectedVoltageBattery3));
                }
            }
        }

        /// <summary>
        /// Same rules as LowLevelBattery1, applied to the third battery.
        /// </summary>
        public string LowLevelBattery3
        {
            get => lowLevelBattery3;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        lowLevelBattery3 = value;
                    }

                    OnPropertyChanged(nameof(LowLevelBattery3));
                    return;
                }

                if (lowLevelBattery3 != value)
                {
                    if (double.Parse(value) >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    lowLevelBattery3 = value;
                    OnPropertyChanged(nameof(LowLevelBattery3));
                }
            }
        }

        /// <summary>
        /// Same rules as HighLevelBattery1, applied to the third battery.
        /// </summary>
        public string HighLevelBattery3
        {
            get => highLevelBattery3;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        highLevelBattery3 = value;
                    }

                    OnPropertyChanged(nameof(HighLevelBattery3));
                    return;
                }

                if (highLevelBattery3 != value)
                {
                    if (double.Parse(value) >= 60)
                    {
                        TriggerVoltageWarning();
                    }

                    highLevelBattery3 = value;
                    OnPropertyChanged(nameof(HighLevelBattery3));
                }
            }
        }

        /// <summary>
        /// Capacity fields use the same ValidateUShortMillies rules as the battery levels but never
        /// trigger the voltage warning.
        /// </summary>
        public string CapacityBattery1
        {
            get => capacityBattery1;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        capacityBattery1 = value;
                    }

                    OnPropertyChanged(nameof(CapacityBattery1));
                    return;
                }

                if (capacityBattery1 != value)
                {
                    capacityBattery1 = value;
                    OnPropertyChanged(nameof(CapacityBattery1));
                }
            }
        }

        public string CapacityBattery2
        {
            get => capacityBattery2;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        capacityBattery2 = value;
                    }

                    OnPropertyChanged(nameof(CapacityBattery2));
                    return;
                }

                if (capacityBattery2 != value)
                {
                    capacityBattery2 = value;
                    OnPropertyChanged(nameof(CapacityBattery2));
                }
            }
        }

        public string CapacityBattery3
        {
            get => capacityBattery3;
            set
            {
                try
                {
                    ValidateUShortMillies(value);
                    ;
                }
                catch
                {
                    if (value == "")
                    {
                        capacityBattery3 = value;
                    }

                    OnPropertyChanged(nameof(CapacityBattery3));
                    return;
                }

                if (capacityBattery3 != value)
                {
                    capacityBattery3 = value;
                    OnPropertyChanged(nameof(CapacityBattery3));
                }
            }
        }

        /// <summary>
        /// Builds a message from localized error texts, and an empty result means the inputs are
        /// valid. A parse failure, including an empty field, jumps straight to the catch and adds
        /// only WrongInputFields. The range checks below therefore run only when every field
        /// parsed.
        /// </summary>
        public string CheckValidInputs
        {
            get
            {
                var errors = "";
                try
                {
                    // These parses only confirm the text is readable as a number. Decimal places
                    // and battery ranges were already enforced by the setters that stored it.
                    var cir = ushort.Parse(WheelCircumference);
                    var lb1 = double.Parse(LowLevelBattery1);
                    var hb1 = double.Parse(HighLevelBattery1);

                    var ls2 = double.Parse(LowLevelBattery2);
                    var hb2 = double.Parse(HighLevelBattery2);

                    var ls3 = double.Parse(LowLevelBattery3);
                    var hb3 = double.Parse(HighLevelBattery3);

                    var cap1 = double.Parse(CapacityBattery1);
                    var cap2 = double.Parse(CapacityBattery2);
                    var cap3 = double.Parse(CapacityBattery3);

                    var v1 = byte.Parse(MaxSpeedRoad);
                    var v2 = byte.Parse(MaxSpeedOffRoad);

                    // A byte cannot be negative, so this rejects exactly a speed of 0.
                    if (byte.Parse(MaxSpeedRoad) <= 0 || byte.Parse(MaxSpeedOffRoad) <= 0)
                    {
                        errors += LocalizationResourceManager.Instance["SpeedOutOfBoundaries"];
                    }

                    // For protocols whose name matches this check, either speed above 72 adds a
                    // second error. Speeds from 1 to 72 pass.
                    if (SelectedProtocolType.Name.Contains("Kunteng"))
                    {
                        if (byte.Parse(MaxSpeedRoad) > 72 || byte.Parse(MaxSpeedOffRoad) > 72)
                        {
                            errors += LocalizationResourceManager.Instance["WrongKuntengMaxSpeed"];
                        }
                    }

                    // The same protocol check also rejects the assist-level entry whose byte value
                    // is 0.
                    if (SelectedProtocolType.Name.Contains("Kunteng") && SelectedAssistLevels.Value == 0)
                    {
                        errors += LocalizationResourceManager.Instance["WrongKuntengAssists"];
                    }
                }
                catch
                {
                    // Also catches a null SelectedProtocolType or SelectedAssistLevels, which then
                    // shows as the generic wrong-input error.
                    errors += LocalizationResourceManager.Instance["WrongInputFields"];
                }

                return errors;
            }
        }

        /// <summary>
        /// Static, so it is already set when the constructor logs with it.
        /// </summary>
        private static string TAG = "DisplaySettingsViewModel";

        /// <summary>
        /// Packs the current values into the write payload. It assumes CheckValidInputs has passed,
        /// since the parses here are unguarded.
        /// </summary>
        public byte[] getDisplaySettingsFrameData()
        {
            // BitConverter uses the platform's byte order, so on a little-endian device a
            // circumference of 2200 (0x0898) becomes 0x98 then 0x08.
            var Circumference = BitConverter.GetBytes(ushort.Parse(WheelCircumference));

            var LowLevelBattery1Ushot = GetUshort(LowLevelBattery1);
            var HighLevelBattery1Ushot = GetUshort(HighLevelBattery1);
            var CapacityBattery1Ushort = GetUshort(CapacityBattery1);
            var LowLevelBattery2Ushot = GetUshort(LowLevelBattery2);
            var HighLevelBattery2Ushot = GetUshort(HighLevelBattery2);
            var CapacityBattery2Ushort = GetUshort(CapacityBattery2);
            var LowLevelBattery3Ushot = GetUshort(LowLevelBattery3);
            var HighLevelBattery3Ushot = GetUshort(HighLevelBattery3);
            var CapacityBattery3Ushort = GetUshort(CapacityBattery3);

            // Each picker value is masked and shifted into its own position by MaskByte and the
            // results are ORed together. Which bits each field occupies comes from the
            // Frame.DisplaySettingsId29 items.
            var Configreg1 = (byte)(MaskByte(SelectedImmobilizer.Value, Frame.DisplaySettingsId29.Immobilizer) |
                                    MaskByte(SelectedPreferredUnits.Value, Frame.DisplaySettingsId29.PreferredUnits) |
                                    MaskByte(SelectedStartupKeepLightOn.Value,
                                        Frame.DisplaySettingsId29.StartupKeepLightOn) |

                                    MaskByte(SelectedBafangModeSwitch.Value,
                                        Frame.DisplaySettingsId29.BafangSwitchModeType) |
                                    MaskByte(SelectedResetTrip.Value, Frame.DisplaySettingsId29.ResetTrip) |
                                    MaskByte(SelectedStartupWithRoadMode.Value,
                                        Frame.DisplaySettingsId29.StartupWithRoadMode) |
                                    MaskByte(SelectedModeBtnPressFunction.Value,
                                        Frame.DisplaySettingsId29.ModeBtnPressFunction));

            // The second config byte combines shutdown time, battery used, mode labels and the
            // road restriction field.
            var Configreg2 = (byte)(MaskByte(SelectedPowerOff.Value, Frame.DisplaySettingsId29.ShutdownTime) |
                                    MaskByte(SelectedBatteryUsed.Value, Frame.DisplaySettingsId29.BatteryUsed) |

                                    MaskByte(SelectedModeLabels.Value, Frame.DisplaySettingsId29.ModeLabels) |
                                    MaskByte(SelectedRoadRestrict.Value, Frame.DisplaySettingsId29.RoadRestrictV5));

            var Configreg3 = (byte)(MaskByte(SelectedAssistLevels.Value, Frame.DisplaySettingsId29.AssistLevelType) |
                                    MaskByte(SelectedSecondaryUnit.Value, Frame.DisplaySettingsId29.SecondaryUnit));

            // The fourth config byte carries only the main-screen layout. The leading 0 leaves
            // every other bit clear.
            var Configreg4 = (byte)(0 |
                                    MaskByte(SelectedDisplayMainScreenLayout.Value,
                                        Frame.DisplaySettingsId29.DisplayMainScreenLayout));

            var shutdownTime =
                MaskByte(SelectedPowerOff.Value, Frame.DisplaySettingsId29.ShutdownTime);

            // Resulting 30-byte layout: four config bytes, two circumference bytes, road and
            // off-road speed, protocol byte, then for each of three batteries low, high and
            // capacity as two bytes each, and finally three zero bytes.
            return new[]
            {
                Configreg1, Configreg2, Configreg3, Configreg4, Circumference[0], Circumference[1],
                byte.Parse(MaxSpeedRoad), byte.Parse(MaxSpeedOffRoad), SelectedProtocolType.Value,
                LowLevelBattery1Ushot[0], LowLevelBattery1Ushot[1], HighLevelBattery1Ushot[0],
                HighLevelBattery1Ushot[1], CapacityBattery1Ushort[0], CapacityBattery1Ushort[1],
                LowLevelBattery2Ushot[0], LowLevelBattery2Ushot[1], HighLevelBattery2Ushot[0],
                HighLevelBattery2Ushot[1], CapacityBattery2Ushort[0], CapacityBattery2Ushort[1],
                LowLevelBattery3Ushot[0], LowLevelBattery3Ushot[1], HighLevelBattery3Ushot[0],
                HighLevelBattery3Ushot[1], CapacityBattery3Ushort[0], CapacityBattery3Ushort[1],
                (byte)0, (byte)0, (byte)0
            };
        }

        /// <summary>
        /// Clones the DisplaySettingsWrite template with the packed payload.
        /// </summary>
        public RequestModel GetWriteRequest()
        {
            var frameData = getDisplaySettingsFrameData();
            return RequestHelper.DisplaySettingsWrite.Clone(frameData);
        }

        /// <summary>
        /// Masks first and shifts second, and the byte cast drops bits pushed past bit 7. For
        /// example, with a mask of 0x03 and a shift of 4, value 2 becomes 0x20, and value 6 is
        /// first masked down to 2.
        /// </summary>
        private byte MaskByte(byte value, FrameItem frameItem)
        {
            return (byte)((value & frameItem.MaskNew) << frameItem.Shift);
        }

        /// <summary>
        /// Turns a decimal string into the two raw bytes the frame expects. The value is divided by
        /// the step and rounded to the nearest ushort. For example, 42.5 / 0.01 = 4250
        /// (0x109A) becomes { 0x9A, 0x10 } on a little-endian device. The step comes from the
        /// "DisplaySettingsFirmware" feature check, not from IsNewFrame.
        /// </summary>
        public byte[] GetUshort(string value)
        {
            var bitValue = FirmwareVersionUtils.IsFeatureCompatible("DisplaySettingsFirmware") ? 0.01 : 0.001;
            // Math.Round absorbs floating-point error when dividing by the step. The setters'
            // limits 655.35 and 65.535 each scale to 65535, the ushort maximum, when the step
            // matches IsNewFrame.
            return BitConverter.GetBytes((ushort)Math.Round(double.Parse(value) / bitValue));
        }

        /// <summary>
        /// Recomputes the layout-picker visibility like the constructor, but also shows the picker
        /// while no device is connected.
        /// </summary>
        public void UpdateFields()
        {
            IsDisplayMainScreenLayoutVisibile = MySettings.Default.SelectedDevice == null ||
                                                (!Util.IsConnected || 
                                                 (BtDeviceNames.IsV2Device(MySettings.Default.SelectedDevice
                                                     .DeviceName) &&
                                                  FirmwareVersionUtils.IsFeatureCompatible(
                                                      "DisplaySettingsV5")));
        }

        /// <summary>
        /// Copies four selections into MySettings.Default and saves them. Protocol and switch mode
        /// are overwritten here without the change messages, so ActionsBeforeStoring has to run
        /// first.
        /// </summary>
        public void StoreSettings()
        {
            Util.sendInfoLogMessage("Store SydeLio settings");
            MySettings.Default.AssistLevels = SelectedAssistLevels.Value;
            MySettings.Default.MotorProtocol = SelectedProtocolType.Value;
            MySettings.Default.BafangSwitchMode = SelectedBafangModeSwitch.Value;
            MySettings.Default.PreferredUnits = SelectedPreferredUnits.Value;
            StoredSettings.SaveDisplaySettings();
        }

        /// <summary>
        /// Both checks compare the selection with the value still saved in MySettings.Default. If
        /// StoreSettings ran first, the values would already match and no change message would be
        /// sent.
        /// </summary>
        public void ActionsBeforeStoring()
        {
            UpdateIfProtocolChanged();
            UpdateIfBafangSwitchModeChanged();
        }

        /// <summary>
        /// Only a real change updates the setting, logs the new byte in hex and broadcasts
        /// ProtocolTypeChanged.
        /// </summary>
        public void UpdateIfProtocolChanged()
        {
            if (MySettings.Default.MotorProtocol != SelectedProtocolType.Value)
            {
                MySettings.Default.MotorProtocol = SelectedProtocolType.Value;
                Util.sendInfoLogMessage($"Motor protocol changed to: 0x{MySettings.Default.MotorProtocol:X2}");
                WeakReferenceMessenger.Default.Send("ProtocolTypeChanged");
            }
        }

        /// <summary>
        /// On a change, saves the new mode and broadcasts BafangSwitchModeUpdate. If the current
        /// bike is of the matching type, it also tells the device.
        /// </summary>
        public void UpdateIfBafangSwitchModeChanged()
        {
            if (MySettings.Default.BafangSwitchMode != SelectedBafangModeSwitch.Value)
            {
                MySettings.Default.BafangSwitchMode = SelectedBafangModeSwitch.Value;
                WeakReferenceMessenger.Default.Send("BafangSwitchModeUpdate");
                if (Util.IsBafang)
                {
                    // Mode 0x00 calls BafangWriteModeSettings(false). Any other mode sends an
                    // AppEventSwitchMode status with RoadMode 0x00.
                    if (MySettings.Default.BafangSwitchMode == 0x00)
                    {
                        Util.BafangWriteModeSettings(false);
                    }
                    else
                    {
                        var roadModeRequestModel = new AppStatusModel
                        { RoadMode = 0x00, MessageType = "AppEventSwitchMode" };
                        MessageService.SendOnce(roadModeRequestModel.RequestModel);
                    }
                }
            }
        }

        /// <summary>
        /// Throws for any rejected value, and each text setter uses the exception as its rejection
        /// path. The parse itself throws for null or non-numeric text.
        /// </summary>
        internal void ValidateUShortMillies(string value)
        {
            var val = double.Parse(value);
            // Multiplying by 10000 and taking the last digit finds a fourth decimal place. For
            // example, 1.234 gives 12340 % 10 = 0 and is accepted, while 1.2345 gives 12345 % 10 =
            // 5 and is rejected.
            var dig = ((decimal)val * 10000) % 10;
            // These limits are 65535 steps of 0.01 or 0.001, matching the step GetStringUshort
            // uses for the same frame.
            var max = IsNewFrame ? 655.35d : 65.535d;
            if (dig != 0)
            {
                throw new Exception("Invalid decimals");
            }

            // Negative values and values above the limit are rejected. For example, 655.36 fails
            // on the new frame, and 65.536 fails otherwise.
            if (val < 0 || val > max)
            {
                throw new Exception("Value outside of boudaries");
            }
        }
    }
}
