/*
 * Backs the factory test page for one connected display. It fills a FactoryTestingDataModel with
 * device identity from stored settings and asks the display for debug data and build type. It lets
 * the operator enter a reference voltage, computes a voltage ratio from it and sends that ratio to
 * the device. It tracks light-sensor minimum and maximum readings, and posts the finished record
 * to the server after a checklist passes. The internal setters near the end take values from
 * outside, write them into the model and raise change notifications. The connector, display model,
 * voltage source and calibrate-button fields are static, so those choices carry over to the next
 * instance of the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.ModelsApi;
using SydeLio.Services;
using SydeLio.State;
using SydeLio.Tasks;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Requests;
using SydeLio.Views;
using Xamarin.Forms;

namespace SydeLio.ViewModels
{
    public class FactoryTestingViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Used to go back and to push the result page. Only the two-argument constructor sets it;
        /// the parameterless one leaves it null.
        /// </summary>
        public INavigation Navigation;
        /// <summary>
        /// Set by VoltageCalibrationDone and cleared after a successful send. The send checklist
        /// requires it only for users who can see the display testing page.
        /// </summary>
        public bool IsCalibrated = false;


        // HardwareVersion map
        private Dictionary<int, string> _hwVersionStrings = new Dictionary<int, string>() {
            { 0, "Version 0" },
            { 3, "Version 3" },
        };
        // Build map
        private Dictionary<int, string> _buildTypeStrings  = new Dictionary<int, string>() {
            { 1, "STANDARD_SYDELIO" },
            { 2, "PARTNER_A" },
            { 3, "PARTNER_B" },
            { 4, "PARTNER_B_48V" },
            { 5, "PARTNER_C" },
            { 6, "PARTNER_D" },
            { 7, "PARTNER_E" },
            { 8, "PARTNER_F" },
            { 9, "PARTNER_G" },
            { 10, "PARTNER_H" },
            { 11, "PARTNER_I_V2" },
        };

        public ICommand CalibrateVoltageCommand { get; }
        public ICommand SendToServerCommand { get; }
        public ICommand SelectConnectorCommand { get; }
        public ICommand ScanBarcodeCommand { get; }
        public ICommand ReadModuleStatusCommand { get; }

        public ICommand GoBackCommand { get; }

        //Display type options
        public IList<ConnectorTypeModel> ConnectorTypes => Defs.ConnectorTypeList;
        public IList < string > SydelioModels => Defs.SydeLioModelsList;

        private bool _isModalPage = false;
        public bool IsModalPage { get { return _isModalPage; } set { SetProperty(ref _isModalPage, value); } }

        /// <summary>
        /// Static, so the chosen connector survives across page instances and is copied into the
        /// model by the constructor and LoadFactoryModel. Its setter reads value.NameFull, so it
        /// expects a non-null value.
        /// </summary>
        private static ConnectorTypeModel _selectedConnector = null;
        public ConnectorTypeModel SelectedConnector
        {
            get => _selectedConnector;
            set
            {
                SetProperty(ref _selectedConnector, value);
                Model.ConnectorType = value.NameFull;
                OnPropertyChanged(nameof(Model));
            }
        }

        public bool IsFullTestingVisible { get; set; }

        /// <summary>
        /// IsFullTestingVisible is a plain auto-property, so it has to be notified by hand here
        /// along with the two computed flags.
        /// </summary>
        public void UpdateSectionsVisibility()
        {
            IsFullTestingVisible = AppState.Instance.CurrentUser.CanSeeDisplayTestingPage;
            OnPropertyChanged(nameof(IsFullTestingVisible));

            OnPropertyChanged(nameof(IsFlashCheckingAvailable));
            OnPropertyChanged(nameof(IsLightSensorPresent));
        }

        // This is the source voltage that we need to enter during factory testing
        public static string _voltageSource = ""; 

        public RawDataModel RawData { get; set; }
        public static bool _calibrateButtonState = Defs.CalibrationButtonStateDefault;
        private FactoryTestingDataModel _model = new FactoryTestingDataModel();



        public FactoryTestingDataModel Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        /// <summary>
        /// For example, a factor of 1.02345 with limits 0.9 and 1.1 gives "1.023 (min: 0.90; max:
        /// 1.10)".
        /// </summary>
        public string VoltageFactorStr => $"{Model.VoltageFactor:F3} (min: {MinAcceptableVoltageFactor:F2}; max: {MaxAcceptableVoltageFactor:F2})";

        /// <summary>
        /// Chooses the limit by device family: C1 names use the DM02 ratio, S1 names use the SWT102
        /// ratio, and anything else falls to the SW102 ratio. MaxAcceptableVoltageFactor below uses
        /// the same order.
        /// </summary>
        public double MinAcceptableVoltageFactor
        {
            get
            {
                if (BtDeviceNames.IsC1Device(Model?.DeviceName)) return BLELogger.TestingParameters.MinimumAcceptableVoltageRatioDM02; 
                if (BtDeviceNames.IsS1Device(Model?.DeviceName)) return BLELogger.TestingParameters.MinimumAcceptableVoltageRatioSWT102; 
                return BLELogger.TestingParameters.MinimumAcceptableVoltageRatioSW102; 
            }
        }
        public double MaxAcceptableVoltageFactor
        {
            get
            {
                if (BtDeviceNames.IsC1Device(Model?.DeviceName)) return BLELogger.TestingParameters.MaximumAcceptableVoltageRatioDM02; 
                if (BtDeviceNames.IsS1Device(Model?.DeviceName)) return BLELogger.TestingParameters.MaximumAcceptableVoltageRatioSWT102; 
                return BLELogger.TestingParameters.MaximumAcceptableVoltageRatioSW102; 
            }
        }

        public BLEMessageLoggingViewModel BLELogger => MessageService.BLELogger;

        /// <summary>
        /// Becomes true once either enough RTT samples have been collected or the connection has
        /// lasted long enough; it does not need both.
        /// </summary>
        public bool SendAvailable => BLELogger.RttHistory.Count >= BLELogger.TestingParameters.BleStatsMinModelsCount || BLELogger.ConnectionTimeS >= BLELogger.TestingParameters.BleConnectionTimeS;

        public string SendButtonText => SendAvailable ? "Send" : $"Test in progress...";

        /// <summary>
        /// Index 0 of the models list is the placeholder for "nothing chosen". It is stored as-is
        /// here but written to the model as an empty string.
        /// </summary>
        private static string _selectedModel = Defs.SydeLioModelsList[0];
        public string SelectedModel
        {
            get => _selectedModel;
            set
            {
                SetProperty(ref _selectedModel, value);
                // Mapping the placeholder to "" is what makes the send checklist report "Enter
                // display model type".
                Model.DisplayModel = value == Defs.SydeLioModelsList[0] ? "" : value;
                OnPropertyChanged(nameof(Model));
                OnPropertyChanged(nameof(IsLightSensorPresent));
            }
        }

        /// <summary>
        /// Only C1 devices count as having a light sensor, and only then are the light checks
        /// applied when sending.
        /// </summary>
        public bool IsLightSensorPresent => BtDeviceNames.IsC1Device(Model?.DeviceName);
        public bool IsFlashCheckingAvailable => FirmwareVersionUtils.IsFeatureCompatible("FactoryFlashCheck");

        public string LowLightThresholdString => $"< {FactoryTestingParameters.Instance.LightSensorLowestMvThreshold}";
        public string HighLightThresholdString => $"> {FactoryTestingParameters.Instance.LightSensorHighestMvThreshold}";

        /// <summary>
        /// Leaves Navigation and every command unset, and keeps the default empty model.
        /// </summary>
        public FactoryTestingViewModel()
        {
        }

        public FactoryTestingViewModel(INavigation _navigation, bool isModal)
        {
            IsModalPage = isModal;
            Navigation = _navigation;

            // Seeds test defaults: ErrorCode 255, VoltageFactor 1 and DisplayVoltage 0. While
            // DisplayVoltage stays 0, calibration refuses to run.
            Model = new FactoryTestingDataModel()
            {
                DeviceName = MySettings.Default.SelectedDevice?.DeviceName,
                MACAddress = MySettings.Default.SelectedDevice?.MacStr,
                ProtocolCode = MySettings.Default.DisplaySettings.ProtocolCode,
                ErrorCode = 255,
                AssistLevel = 0,
                RunningMode = "Road",
                FirmwareVersion = MySettings.Default.SelectedDevice?.FwVersionStr,
                AppVersion = BuildConfig.Version,
                DisplayVoltage = 0,
                SerialNumber = "",
                ConnectionStatus = Util.IsConnected,
                ConnectorType = _selectedConnector?.NameFull ?? "Select",
                DisplayModel = _selectedModel == Defs.SydeLioModelsList[0] ? "" : _selectedModel,
                VoltageFactor = 1,
            };

            // Lets SendAvailable and SendButtonText refresh whenever the logger's RTT history or
            // connection time changes.
            BLELogger.PropertyChanged += BLELogger_PropertyChanged;

            CalibrateVoltageCommand = new Command(() =>
            {
                ExecuteCalibrateVoltageCommand();
            });

            SendToServerCommand = new Command(async () =>
            {
                await ExecuteSendToServerCommand();
            });

            ScanBarcodeCommand = new Command(async () =>
            {
                await ExecuteScanBarcodeCommand();
            });

            GoBackCommand = new Command(async () =>
            {
                await ExecuteGoBackCommand();
            });


            // SetModuleFunctions is where the flash statuses become OK or Fail; until then they
            // stay Unknown and block sending.
            ReadModuleStatusCommand = new Command(() => {
                MessageService.SendOnce(Request.DisplayModuleTestingId53Read);
            });


            Log.Debug($@"created FactoryTestingViewModel");
            // These two reads are issued as soon as the page model is created.
            MessageService.SendOnce(Request.DisplayDebugDataId1DRead);
            MessageService.SendOnce(Request.DisplayBuildTypeId1ERead);
        }


        private void BLELogger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SendAvailable));
            OnPropertyChanged(nameof(SendButtonText));
        }

        /// <summary>
        /// Refreshes only identity and selection fields. Serial number, voltage, light readings and
        /// flash statuses keep their current values.
        /// </summary>
        public void LoadFactoryModel()
        {
            Model.DeviceName = MySettings.Default.SelectedDevice?.DeviceName;
            Model.MACAddress = MySettings.Default.SelectedDevice?.MacStr;
            Model.ProtocolCode = MySettings.Default.DisplaySettings.ProtocolCode;
            Model.FirmwareVersion = MySettings.Default.SelectedDevice?.FwVersionStr;
            Model.AppVersion = BuildConfig.Version;
            Model.ConnectionStatus = Util.IsConnected;
            Model.ConnectorType = _selectedConnector?.NameFull ?? "Select";
            Model.DisplayModel = _selectedModel == Defs.SydeLioModelsList[0] ? "" : _selectedModel;

            OnPropertyChanged(nameof(Model));
        }

        /// <summary>
        /// Does nothing when the page was not opened modally.
        /// </summary>
        async Task ExecuteGoBackCommand()
        {
            if (IsModalPage)
            {
                await Navigation.PopModalAsync();
            }
        }

        async Task ExecuteScanBarcodeCommand()
        {
        }

        /// <summary>
        /// A read is required only when the firmware supports the flash check and either status is
        /// still Unknown. Statuses go back to Unknown after every send attempt.
        /// </summary>
        private bool DeviceRequiresCheckingFlashMemory()
        {
            if (!IsFlashCheckingAvailable) return false;
            return Model.FlashStatus == FactoryTestingDataModel.DeviceModuleStatus.Unknown || 
                   Model.ExFlashStatus == FactoryTestingDataModel.DeviceModuleStatus.Unknown;
        }

        /// <summary>
        /// Collects every unmet item into one alert instead of stopping at the first. If anything
        /// is missing, nothing is sent.
        /// </summary>
        async Task ExecuteSendToServerCommand()
        {
            string errString = "";

            if (!IsCalibrated && AppState.Instance.CurrentUser.CanSeeDisplayTestingPage) errString += "\nCalibrate voltage";
            if (Model.DisplayModel == "") errString += "\nEnter display model type";
            if (Model.SerialNumber == "") errString += "\nEnter serial number";
            if (_selectedConnector == null) errString += "\nSelect connector type";
            if (DeviceRequiresCheckingFlashMemory()) errString += "\nRead Flash module status";
            // The maximum reading must reach the high threshold and the minimum must fall to the
            // low threshold, so the operator has to expose the sensor to both bright light and
            // darkness.
            if (IsLightSensorPresent && Model.HighestLight < FactoryTestingParameters.Instance.LightSensorHighestMvThreshold) errString += "\nLight Sensor Max: Expose the sensor to bright light";
            if (IsLightSensorPresent && Model.LowestLight > FactoryTestingParameters.Instance.LightSensorLowestMvThreshold) errString += "\nLight Sensor Min: Cover the sensor to simulate darkness";

            if (errString != "")
            {
                UserDialogs.Instance.Alert("Please make sure to:" + errString, AppResources.PopupErrorTitle);
                return;
            }

            // Stays null when the server call returns null; the result page then shows a single
            // "Request failed" entry.
            List<FactoryDeviceReply> reply = null;

            // The API call runs on the thread pool, with a loading dialog shown around it.
            await Task.Run
            (
            async () =>
            {
                UserDialogs.Instance.ShowLoading("Sending data...");
                var response = await SelreVioApi.CreateFactoryDevice(new FactoryDevice(Model));
                UserDialogs.Instance.HideLoading();

                if (response != null)
                {
                    reply = new List<FactoryDeviceReply>();

                    // The response is a sequence of dictionaries flattened into one list. For
                    // example, [{a:x},{b:y,c:z}] becomes three entries: a/x, b/y and c/z.
                    foreach (var dic in response)
                    {
                        foreach (var s in dic.Keys)
                        {
                            reply.Add(new FactoryDeviceReply { PropertyWithBadValue = s, AdditionalInformation = dic[s] });
                        }
                    }

                    // After a successful send, serial number, calibration flag and remarks are
                    // cleared for the next unit. Connector, model and voltage source stay because
                    // they are static.
                    Model.SerialNumber = "";

                    IsCalibrated = false;
                    Model.Remarks = "";

                    OnPropertyChanged(nameof(Model));
                }

                // Reset whether or not the send succeeded, so the flash module must be read again
                // before the next send.
                Model.FlashStatus = FactoryTestingDataModel.DeviceModuleStatus.Unknown;
                Model.ExFlashStatus = FactoryTestingDataModel.DeviceModuleStatus.Unknown;

                Util.ToastResult("Send data", response != null, 5000);
            }
            );


            // Users without display-testing rights see only the toast, not the result page.
            if (!AppState.Instance.CurrentUser.CanSeeDisplayTestingPage) return;

            if (reply != null)
            {
                await Navigation.PushModalAsync(new FactoryResultPage(reply));
            }
            else
            {
                await Navigation.PushModalAsync(new FactoryResultPage(new List<FactoryDeviceReply>
                    {new FactoryDeviceReply {PropertyWithBadValue = "Request failed"}}));
            }
        }
    

        public bool CalibrateButtonState
        {
            get => _calibrateButtonState;
            set => SetProperty(ref _calibrateButtonState, value);
        }

        /// <summary>
        /// Input that fails validation is dropped; only the empty string is accepted from the catch
        /// path. Notifying anyway makes the bound entry fall back to the stored text. A new valid
        /// value turns the calibrate button on.
        /// </summary>
        public string VoltageSource
        {
            get { return _voltageSource; }
            set {
                try
                {
                    ValidateUShortMillies(value);
                }
                catch
                {
                    if (value == "") _voltageSource = value;
                    OnPropertyChanged(nameof(VoltageSource));
                    return;
                }

                if (_voltageSource != value)
                {
                    _voltageSource = value;
                    CalibrateButtonState = true;
                    OnPropertyChanged(nameof(VoltageSource));
                }
            }
        }

        /// <summary>
        /// The factor is source divided by display, rounded to 4 decimals, then scaled by 10000
        /// into a ushort. For example, source 48.0 and display 47.5 give 1.0105263, which rounds to
        /// 1.0105 and is sent as 10105. Convert.ToUInt16 rounds to nearest, so a small
        /// floating-point error does not drop a unit.
        /// </summary>
        private void ExecuteCalibrateVoltageCommand()
        {
            ushort voltageRatio = 0;
            var voltageDisplay = Model.DisplayVoltage;

            if (voltageDisplay == 0)
            {
                Util.sendInfoLogMessage("Voltage reading is 0. Please connect to display", "ExecuteCalibrateVoltageCommand");
                return;
            }
            
            if (double.TryParse(VoltageSource, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out double voltageSource))
            {
                double voltageFactor = Math.Round(voltageSource / voltageDisplay, 4);
                Log.Debug($"voltage factor {voltageFactor} - {voltageSource / voltageDisplay}");

                var calibratedVoltage = voltageFactor * 1000 * 10;

                // The scaled value has to fit a ushort, which means the factor must stay below
                // 6.5535 and must not be negative.
                if (calibratedVoltage < ushort.MaxValue && calibratedVoltage >= 0)
                {
                    voltageRatio = Convert.ToUInt16(calibratedVoltage);
                    Model.VoltageFactor = voltageFactor;
                    Model.VoltageSource = voltageSource;

                    OnPropertyChanged(nameof(Model));
                    OnPropertyChanged(nameof(VoltageFactorStr));
                }
                else
                {
                    Log.Debug($"Voltage factor outside uint16 range!");
                    return;
                }
            }
            else
            {
                Util.sendInfoLogMessage($"VoltageSource '{VoltageSource}' couldn't be parsed to a double.");
                return;
            }

            // This request is sent only when parsing and the range check succeeded.
            MessageService.SendOnce(Request.VoltageRatioId0FV01, Utils.FrameHelpers.FrameHelper.GetUShortBytes(voltageRatio));
            // Reached only after the ratio request has been sent.
            Util.sendInfoLogMessage($"Calibration value: {voltageRatio}, {voltageSource}, {MySettings.Default.LatestVoltageRead}");
        }

        /// <summary>
        /// Accepts at most two decimals: the value is checked in millivolts, which must be a
        /// multiple of 10. For example, 12.34 gives 12340 and passes, while 12.345 gives 12345 and
        /// throws. The upper bound of 655.35 keeps hundredths of a volt within a ushort. A string
        /// that cannot be parsed also throws.
        /// </summary>
        internal void ValidateUShortMillies(string value)
        {
            // This uses the current culture, as does the parse in the calibration step.
            var volts = double.Parse(value);

            if (((decimal)volts * 1000) % 10 != 0) throw new Exception("Invalid decimals");
            if (volts < 0 || volts > 655.35) throw new Exception("Value outside of boudaries");
        }

        public string HardwareVersion { 
            get { 
                if (!_hwVersionStrings.ContainsKey(Model.HardwareVersion)) return $"Unknown ({Model.HardwareVersion})";
                return _hwVersionStrings[Model.HardwareVersion]; 
            }
        }
        public string BuildType { 
            get { 
                if (!_buildTypeStrings.ContainsKey(Model.BuildType)) return $"Unknown ({Model.BuildType})";
                return _buildTypeStrings[Model.BuildType]; 
            }
        }
        /// <summary>
        /// v1 is the hardware version and v2 the build type; both map to labels through the two
        /// dictionaries.
        /// </summary>
        internal void SetHardwareAndBuildType(byte v1, byte v2)
        {
            Model.HardwareVersion = v1;
            Model.BuildType = v2;
            OnPropertyChanged(nameof(HardwareVersion));
            OnPropertyChanged(nameof(BuildType));
        }

        internal void SetModuleFunctions(FactoryModuleFunctionsModel functions) 
        {
            Model.FlashStatus = functions.FlashStatus ? 
                FactoryTestingDataModel.DeviceModuleStatus.OK : FactoryTestingDataModel.DeviceModuleStatus.Fail;
            
            Model.ExFlashStatus = functions.ExFlashStatus ? 
                FactoryTestingDataModel.DeviceModuleStatus.OK : FactoryTestingDataModel.DeviceModuleStatus.Fail;

            OnPropertyChanged(nameof(Model));
        }

        /// <summary>
        /// Keeps running extremes, where a negative stored value means nothing has been recorded
        /// yet. For example, readings 500, 120 and 900 leave Lowest at 120 and Highest at 900.
        /// </summary>
        internal void SetLightSensor(int lightSensor)
        {
            Model.LightSensorMv = lightSensor;
            if (Model.LowestLight <0 || lightSensor < Model.LowestLight) Model.LowestLight = lightSensor;
            if (Model.HighestLight < 0  || lightSensor > Model.HighestLight) Model.HighestLight = lightSensor;

            OnPropertyChanged(nameof(IsLightSensorPresent));
        }

        /// <summary>
        /// Bytes 2 and 3 form a little-endian ushort divided by 10000, which reverses the
        /// calibration scaling. For example, bytes 121 and 39 give 121 + 39*256 = 10105, which is a
        /// factor of 1.0105. At least four bytes are needed.
        /// </summary>
        internal double GetVoltageRation(byte[] receivedBytes)
        {
            return ((receivedBytes[2] + receivedBytes[3] * 256) / 10000d);
        }

        /// <summary>
        /// After marking the unit calibrated, reads the ratio back from the device so the displayed
        /// factor is the one the device actually stored.
        /// </summary>
        internal void VoltageCalibrationDone()
        {
            IsCalibrated = true;

            var requestsBuffer = new RequestsBuffer(Request.VoltageRatioId0FV01Read.Clone())
            {
                ShowLoading = false,
                PostAction = (CommunicationTask c, RequestsBuffer b) => 
                {
                    // Uses the first buffered request's reply; if there is no result, the model is
                    // left unchanged.
                    var readBytes = b.Models[0]?.Result?.ReceiveBytes;
                    if (readBytes != null)
                    {
                        Model.VoltageFactor = GetVoltageRation(readBytes);
                        OnPropertyChanged(nameof(Model));
                        OnPropertyChanged(nameof(VoltageFactorStr));
                    }
                }
            };
            MessageService.SendBulkOnce(requestsBuffer);
        }
    }
}
