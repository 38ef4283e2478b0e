/*
 * Backs the advanced display settings page: most commands send read, write or reset requests to
 * the connected device through Util or MessageService, and the battery and odometer resets first
 * ask for confirmation through the page passed to the constructor. Text entry properties check the
 * user's input before keeping it, and raise a change event even on rejection so the bound field
 * shows the kept value again. The charging settings are copied from MySettings when the object is
 * built and written back with StoredSettings.Save on each real change. The two colour properties
 * start from fixed defaults and are replaced when SetColorsFromDisplay decodes a frame read from
 * the display.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Views;
using SydeLio.Views.AdvancedSettings;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using static SydeLio.Utils.FirmwareVersionUtils;

namespace SydeLio.ViewModels
{
    public class DisplayAdvancedSettingsViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// These two defaults seed Color1 and Color2 until SetColorsFromDisplay sets them from the
        /// display's own colours.
        /// </summary>
        static String DM02_DEFAULT_COLOR_1 = "#2B78B4";
        static String DM02_DEFAULT_COLOR_2 = "#B93A2E";
        public ICommand ResetBatteryCommand { get; private set; }
        public DisplayAdvancedSettingsPage _page { get; private set; }
        public Command OdoOffsetReadCommand { get; private set; }
        public Command OdoOffsetWriteCommand { get; private set; }
        public Command OdoResetCommand { get; private set; }
        public Command AsiPasswordRead { get; private set; }
        public Command AsiPasswordWrite { get; private set; }
        public Command DisplayColorsTappedCommand { get; private set; }
        /// <summary>
        /// Each read of these properties builds a new page instance, so two reads never return the
        /// same page object.
        /// </summary>
        public ContentPage VoltageCalibrationChildPage => new VoltageCalibrationPage();
        public ContentPage UnlockPasswordChildPage => new UnlockPasswordEnablePage();
        public ContentPage DataSourcesChildPage => new DataSourcesPage();
        public ContentPage DisplayColorSelectionChildPage => new DisplayColorSelectionPage(this, "RoadColor");
        /// <summary>
        /// Debug mode or no connection always show the option; otherwise it depends on the
        /// connected firmware supporting the feature.
        /// </summary>
        public bool IsPasswordChangeVisible => App.isDebugMode ? true : !App.IsConnected ? true : IsFeatureCompatible("PasswordUnlock");
        /// <summary>
        /// Same rule as above, but shown only for C1 or S1 device names when connected.
        /// </summary>
        public bool IsDisplayColorsSubmenuVisible => App.isDebugMode ? true : !App.IsConnected ? true : BtDeviceNames.IsC1Device(MySettings.Default.SelectedDevice?.DeviceName) || BtDeviceNames.IsS1Device(MySettings.Default.SelectedDevice?.DeviceName);
        /// <summary>
        /// These initialisers read the stored settings once, when the view model is constructed;
        /// the properties below then work on these copies.
        /// </summary>
        public bool monitorCharging = MySettings.Default.MonitorCharging;
        public double chargingVoltage = MySettings.Default.ChargingVoltageAlarm;
        public double currentRatio = 1;
        /// <summary>
        /// Both entries start as "0", a value their setters would accept, so the fields open with
        /// valid text.
        /// </summary>
        private string _assiPasswordEntry = "0";
        private string _odoOffsetEntry = "0";
        private string _color1 = DM02_DEFAULT_COLOR_1;
        private string _color2 = DM02_DEFAULT_COLOR_2;
        public DisplayAdvancedSettingsViewModel(DisplayAdvancedSettingsPage page)
        {
            _page = page;
            // The command parameter arrives as a string and is handed unchanged to ResetBattery,
            // which parses it.
            ResetBatteryCommand = new Command<string>(async (string a) => await ResetBattery(a));
            OdoOffsetReadCommand = new Command(() => ExecuteOdoOffsetReadCommand());
            OdoOffsetWriteCommand = new Command(() => ExecuteOdoOffsetWriteCommand());
            OdoResetCommand = new Command(async () => await ExecuteOdoResetCommand());
            AsiPasswordRead = new Command(() => ExecuteAsiPasswordRead());
            AsiPasswordWrite = new Command(() => ExecuteAsiPasswordWrite());
            // The tapped item's command parameter is cast to String and passed to the page, so a
            // parameter of any other type throws here.
            DisplayColorsTappedCommand = new Command((object color) =>
            {
                _page.OpenColorsPage((String)color);
            });
        }

        internal async Task ResetBattery(string battery)
        {
            // The command parameter is a zero-based battery index; the warning shows it one-based.
            // A non-numeric parameter throws here.
            byte batteryNumber = byte.Parse(battery);
            // The reset request and the log line are sent only when the user picks the OK action
            // in the warning.
            if (await _page.DisplayAlert(LocalizationResourceManager.Instance["PopupWarningTitle"],
                                    string.Format(LocalizationResourceManager.Instance["BatteryResetWarning"], batteryNumber + 1),
                                    LocalizationResourceManager.Instance["PopupOkAction"],
                                    LocalizationResourceManager.Instance["PopupCancelAction"]))
            {
                Util.SendAppComandOnce(Request.ResetBatteryId10Write, batteryNumber);
                Util.sendInfoLogMessage("Resetting battery " + battery);
            }
        }

        public bool MonitorCharging
        {
            get { return monitorCharging; }
            set
            {
                // Assigning the same value again does nothing, so repeated bindings cause no extra
                // save or change event.
                if (monitorCharging != value)
                {
                    monitorCharging = value;
                    MySettings.Default.MonitorCharging = monitorCharging;
                    StoredSettings.Save();
                    OnPropertyChanged("MonitorCharging");
                }
            }
        }

        public double ChargingVoltage
        {
            get { return chargingVoltage; }
            set
            {
                // Changes under 0.01 are ignored so small slider jitter does not save settings
                // repeatedly.
                if (Math.Abs(chargingVoltage - value) >= 0.01)
                {
                    chargingVoltage = value;
                    // The stored alarm keeps one decimal by truncation, e.g. 41.79 is saved as
                    // 41.7, while the view model keeps the full value.
                    MySettings.Default.ChargingVoltageAlarm = Math.Truncate(chargingVoltage * 10) / 10;
                    StoredSettings.Save();
                    OnPropertyChanged("ChargingVoltage");
                }
            }
        }

        /// <summary>
        /// Unlike the charging settings, this ratio is not saved, and every assignment raises the
        /// change event even when the value is unchanged.
        /// </summary>
        public double CurrentRatio
        {
            get { return currentRatio; }
            set
            {
                currentRatio = value;
                OnPropertyChanged("CurrentRatio");
            }
        }



        public string AssiPasswordEntry
        {
            get { return _assiPasswordEntry; }
            set
            {
                if (_assiPasswordEntry != value)
                {
                    try
                    {
                        // Only text that parses as a 16-bit signed integer is accepted; the empty
                        // string is also kept so the field can be cleared, and anything else is
                        // rejected while the change event still fires so the entry reverts.
                        Int16.Parse(value);
                        _assiPasswordEntry = value;
                        OnPropertyChanged("AssiPasswordEntry");
                    }
                    catch (Exception)
                    {
                        if (value == "")
                        {
                            _assiPasswordEntry = value;
                        }
                        OnPropertyChanged("AssiPasswordEntry");
                    }
                }
            }
        }

        /// <summary>
        /// The text must parse as an unsigned 16-bit number and, once converted by
        /// UnitsModel.PutDistance, the result must still be at most 65535; "70000" fails the parse
        /// and lands in the catch, while an empty string is kept so the field can be cleared. Any
        /// rejected text still raises the change event so the entry reverts.
        /// </summary>
        public string OdoOffsetEntry
        {
            get { return _odoOffsetEntry; }
            set
            {
                if (_odoOffsetEntry != value)
                {
                    try
                    {
                        // validate
                        if (UnitsModel.PutDistance(UInt16.Parse(value)) <= 65535)
                        {
                            _odoOffsetEntry = value;
                            OnPropertyChanged("OdoOffsetEntry");
                        }
                        else
                        {
                            OnPropertyChanged("OdoOffsetEntry");
                        }
                    }
                    catch (Exception)
                    {
                        if (value == "")
                        {
                            _odoOffsetEntry = value;
                        }
                        OnPropertyChanged("OdoOffsetEntry");
                    }
                }
            }
        }

        public string Color1
        {
            get { return _color1; }
            set { SetProperty(ref _color1, value); }
        }

        public string Color2
        {
            get { return _color2; }
            set { SetProperty(ref _color2, value); }
        }

        /// <summary>
        /// Only the request is sent here; this method does not change OdoOffsetEntry itself.
        /// </summary>
        public void ExecuteOdoOffsetReadCommand()
        {
            Log.Debug("Send odo offset read");
            Util.SendMessageOnce(Request.OdoOffsetRead);
        }
        
        public void ExecuteOdoOffsetWriteCommand()
        {
            Log.Debug("Send odo offset write");
            // Stays 0 only if parsing fails, and in that case the method returns before anything
            // is sent.
            UInt16 odo = 0;
            try
            {
                // Parse fails on an empty or out-of-range entry, in which case nothing is sent.
                odo = (UInt16)UnitsModel.PutDistance(UInt16.Parse(OdoOffsetEntry));
            }
            catch (Exception e)
            {
                Log.Debug("Odo conversion failed " + e.Message);
                Util.ToastAlert("Wrong ODO value");
                return;
            }
            
            // The 16-bit offset is turned into its frame bytes by FrameHelper.GetUShortBytes, then
            // sent once with the write request.
            byte[] request = FrameHelper.GetUShortBytes(odo);
            Util.SendRequestOnce(Request.OdoOffsetWrite, request);
        }

        internal async Task ExecuteOdoResetCommand()
        {
            // This log line is written before the confirmation, so it appears even when the user
            // cancels.
            Log.Debug("Resetting ODO");
            if (await _page.DisplayAlert(LocalizationResourceManager.Instance["PopupWarningTitle"],
                                       LocalizationResourceManager.Instance["OdoResetWarning"],
                                       LocalizationResourceManager.Instance["PopupOkAction"],
                                       LocalizationResourceManager.Instance["PopupCancelAction"]))
            {
                // value 0 is used to clean the save odo value
                Util.SendRequestOnce(Request.OdoReset, new byte[1] { 0 });
                Util.sendInfoLogMessage("Resetting ODO");
            }
        }

        /// <summary>
        /// This read goes straight to MessageService.SendOnce rather than through a Util helper
        /// like the other requests.
        /// </summary>
        public void ExecuteAsiPasswordRead()
        {
            Log.Debug("Send asi password read");
            Services.MessageService.SendOnce(Request.AsiPasswordRead);
        }

        public void ExecuteAsiPasswordWrite()
        {
            Log.Debug("Send asi password write");
            // The entry text is converted as stored, which may be the empty string after the user
            // cleared the field.
            byte[] request = FrameHelper.GetAsiShortValue(AssiPasswordEntry);
            Util.SendRequestOnce(Request.AsiPasswordWrite, request);
        }
        /// <summary>
        /// Decodes a colour frame read from the display and assigns both colour properties through
        /// their setters, so SetProperty notifies bound views.
        /// </summary>
        internal void SetColorsFromDisplay(byte[] readBytes)
        {
            DisplayColorsModel colors = new DisplayColorsModel();
            // The first two bytes of the frame are skipped before the colour payload is decoded.
            colors.FromBinaryFrame(readBytes.Skip(2).ToArray());
            // Color1 takes the road main colour and Color2 the off-road main colour, each as a hex
            // RGB string.
            Color1 = colors.RoadMain.ToHexRgbString();
            Color2 = colors.OffRoadMain.ToHexRgbString();
        }
    }
}
