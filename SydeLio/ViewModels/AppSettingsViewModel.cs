/*
 * A settings-screen view model in which each bindable property mirrors one persisted setting: the
 * backing fields are seeded from MySettings and StoredSettings, and each setter writes the new
 * value back, calls StoredSettings.Save and raises PropertyChanged. The graph toggles switch
 * IsVisible on entries of MySettings.GraphLinesMap, and the numeric options are edited as text and
 * only stored once they parse. Location tracking goes through an asynchronous permission request,
 * and some changes are broadcast as string messages through WeakReferenceMessenger. Whether the
 * saved-devices option is shown follows the current user in AppState.
 */
using System.Collections.Generic;
using SydeLio.Models;
using SydeLio.Utils;
using static SydeLio.Utils.Enums;
using CommunityToolkit.Mvvm.Messaging;
using Xamarin.Forms;
using static SydeLio.Utils.Definitions.Defs;
using SydeLio.Utils.Extensions;
using SydeLio.IPermissions;
using SydeLio.State;
using System;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// Field initializers run once per instance, so every cached value below is a copy taken at
    /// construction; the setters compare against these copies, not against the stores.
    /// </summary>
    class AppSettingsViewModel : SimpleBaseViewModel
    {
        bool _checkShowSavedDevices = StoredSettings.ShowSavedDevices;
        bool checkLocation = MySettings.Default.LocationTracking;
        bool checkVoltage = MySettings.GraphLinesMap[GraphLine.Voltage].IsVisible;
        bool checkCurrent = MySettings.GraphLinesMap[GraphLine.Current].IsVisible;
        bool checkSpeed = MySettings.GraphLinesMap[GraphLine.Speed].IsVisible;
        bool checkSpeedGps = MySettings.GraphLinesMap[GraphLine.SpeedGps].IsVisible;
        bool checkAltitude = MySettings.GraphLinesMap[GraphLine.Altitude].IsVisible;
        bool checkBattery = MySettings.GraphLinesMap[GraphLine.Battery].IsVisible;
        bool checkDisplayTemp = MySettings.GraphLinesMap[GraphLine.DisplayTemp].IsVisible;
        bool checkMotorTemp = MySettings.GraphLinesMap[GraphLine.MotorTemp].IsVisible;
        bool checkBatteryTemp = MySettings.GraphLinesMap[GraphLine.BatteryTemp].IsVisible;
        bool checkControllerTemp = MySettings.GraphLinesMap[GraphLine.ControllerTemp].IsVisible;
        bool checkAccuracyPosition = MySettings.GraphLinesMap[GraphLine.AccuracyPosition].IsVisible;
        /// <summary>
        /// Text held for the entry field, seeded straight from the stored integer; the setter turns
        /// edited text back into the stored unit with GetAltitudeReverse.
        /// </summary>
        string _altitudeAccuracyThreshold = MySettings.Default.AltitudeAccuracyThreshold.ToString();
        /// <summary>
        /// Seeded through UnitsModel.GetSpeed so the field shows the display unit; the setter
        /// reverses this with GetSpeedReverse before storing.
        /// </summary>
        string _tripStartMovingThreshold = UnitsModel.GetSpeed(StoredSettings.TripStartMovingThreshold).ToString();
        string _rangeAdaptibilityFactor = MySettings.Default.RangeAdaptibilityFactor.ToString();
        bool checkEfficiency = MySettings.GraphLinesMap[GraphLine.Efficiency].IsVisible;
        bool checkPower = MySettings.GraphLinesMap[GraphLine.Power].IsVisible;
        bool checkCadence = MySettings.GraphLinesMap[GraphLine.PedalCadence].IsVisible;
        bool checkTorque = MySettings.GraphLinesMap[GraphLine.HumanTorque].IsVisible;
        bool checkHeartRate = MySettings.GraphLinesMap[GraphLine.HeartRate].IsVisible;
        bool checkAssistLevel = MySettings.GraphLinesMap[GraphLine.AssistLevel].IsVisible;
        bool checkMode = MySettings.GraphLinesMap[GraphLine.AssistMode].IsVisible;
        bool checkErrorCode = MySettings.GraphLinesMap[GraphLine.ErrorCode].IsVisible;
        bool checkIsDarkGraph = MySettings.Default.IsDarkGraph;

        /// <summary>
        /// The picker lists are the shared entry tables exposed as they are; the Selected*
        /// properties hold one entry from them.
        /// </summary>
        public IList<PickerByte> StartupConnectionList => StartupConnectionEntries;
        public IList<PickerInt> BackgroundConnectionList => BackgroundConnectionEntries;
        public IList<PickerInt> DashboardVersionList => DashboardVersionEntries;
        public IList<PickerInt> AppLanguagesList => AppLanguagesEntries;

        bool _isVisibleShowSavedDevices;
        /// <summary>
        /// Drives whether the saved-devices switch is shown; it is set from the current user at
        /// construction and again on every user change.
        /// </summary>
        public bool IsVisibleShowSavedDevices { get => _isVisibleShowSavedDevices; set => SetProperty(ref _isVisibleShowSavedDevices, value); }

        public AppSettingsViewModel()
        {
            // Assigning through the properties runs their setters, so construction also writes
            // each matching entry back to the settings and saves; for the startup connection it
            // also sends "AutoConnectChanged". If GetFirstOrDefault yields null, the setters see
            // no change from the null field and store nothing.
            SelectedStartupConnection = StartupConnectionEntries.GetFirstOrDefault(StoredSettings.StartupConnection);
            SelectedBackgroundConnection = BackgroundConnectionEntries.GetFirstOrDefault(MySettings.Default.BackgroundConnection);
            SelectedDashboardVersion = DashboardVersionEntries.GetFirstOrDefault(MySettings.Default.DashboardVersion);
            SelectedLanguage = AppLanguagesEntries.GetFirstOrDefault(MySettings.Default.Language);
            IsVisibleShowSavedDevices = AppState.Instance.CurrentUser.CanSeeSavedDevices;
            // Removing before adding keeps this instance's handler attached at most once; while it
            // is attached, AppState's event holds a reference to this view model.
            AppState.Instance.OnUserChanged -= Instance_OnUserChanged;
            AppState.Instance.OnUserChanged += Instance_OnUserChanged;
        }

        /// <summary>
        /// Re-reads CurrentUser so the saved-devices option hides or shows as soon as a different
        /// user is set in AppState.
        /// </summary>
        private void Instance_OnUserChanged(object sender, EventArgs e)
        {
            IsVisibleShowSavedDevices = AppState.Instance.CurrentUser.CanSeeSavedDevices;
        }

        PickerByte selectedStartupConnection;
        /// <summary>
        /// SetProperty both stores the field and raises PropertyChanged, and it returns false when
        /// nothing changed, so the save and the "AutoConnectChanged" broadcast only happen on a
        /// real change.
        /// </summary>
        public PickerByte SelectedStartupConnection
        {
            get { return selectedStartupConnection; }
            set
            {
                if (SetProperty(ref selectedStartupConnection, value))
                {
                    StoredSettings.StartupConnection = value.Value;
                    StoredSettings.Save(nameof(SelectedStartupConnection));
                    WeakReferenceMessenger.Default.Send("AutoConnectChanged");
                }
            }
        }

        PickerInt selectedBackgroundConnection;
        public PickerInt SelectedBackgroundConnection
        {
            get { return selectedBackgroundConnection; }
            set
            {
                if (selectedBackgroundConnection != value)
                {
                    selectedBackgroundConnection = value;
                    // The new entry's Value is what gets persisted; the entry object itself is
                    // only kept for the binding.
                    MySettings.Default.BackgroundConnection = value.Value;
                    StoredSettings.Save(nameof(SelectedBackgroundConnection));
                    OnPropertyChanged();
                }
            }
        }

        PickerInt selectedDashboardVersion;
        public PickerInt SelectedDashboardVersion
        {
            get { return selectedDashboardVersion; }
            set
            {
                if (selectedDashboardVersion != value)
                {
                    selectedDashboardVersion = value;
                    MySettings.Default.DashboardVersion = value.Value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The language Value serves two purposes: the app's own LocalizationResourceManager
        /// receives it directly, and it is also an index into AvailableCultures, so it must lie
        /// within that array's range or the toolkit culture line throws.
        /// </summary>
        PickerInt selectedLanguage;
        public PickerInt SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                if (selectedLanguage != value)
                {
                    selectedLanguage = value;
                    MySettings.Default.Language = value.Value;
                    StoredSettings.Save();
                    LocalizationResourceManager.Instance.SetCulture(value.Value);
                    // The toolkit's localization manager is kept on the same culture so that its
                    // translated bindings update together with the app's own resources.
                    Xamarin.CommunityToolkit.Helpers.LocalizationResourceManager.Current.CurrentCulture = new System.Globalization.CultureInfo(LocalizationResourceManager.AvailableCultures[value.Value]);
                    OnPropertyChanged();
                }
            }
        }

        public bool CheckShowSavedDevices
        {
            get => _checkShowSavedDevices;
            set
            {
                if (_checkShowSavedDevices != value)
                {
                    _checkShowSavedDevices = value;
                    StoredSettings.ShowSavedDevices = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Turning tracking on is asynchronous: the setter returns at once with the field still
        /// false, and only the permission result settles the final state through SetCheckLocation.
        /// A refused request writes false back, which also undoes the early stored true. Turning it
        /// off stores false and then broadcasts "StopLocationTracking".
        /// </summary>
        public bool CheckLocation
        {
            get => checkLocation;
            set
            {
                if (checkLocation == value)
                    return;

                if (value)
                {
                    // The lambda is queued on the main thread and awaited there, so the permission
                    // prompt and the later property change both happen on the UI thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // stored first: the tracking start the granted request sends checks this setting
                        MySettings.Default.LocationTracking = true;
                        SetCheckLocation(await Permission.TryEnableLocationPermission());
                    });
                }
                else
                {
                    SetCheckLocation(false);
                    WeakReferenceMessenger.Default.Send("StopLocationTracking");
                }
            }
        }
        /// <summary>
        /// Skips the change check, so it always saves and notifies; that lets a refused permission
        /// flip the switch back even when the field was already false.
        /// </summary>
        public void SetCheckLocation(bool value)
        {
            checkLocation = value;
            MySettings.Default.LocationTracking = value;
            StoredSettings.Save();
            OnPropertyChanged(nameof(CheckLocation));
        }
        /// <summary>
        /// Each graph-line toggle follows the same pattern: the cached flag and the matching
        /// GraphLinesMap entry's IsVisible are set together, then the settings are saved. A
        /// repeated value causes no save and no notification.
        /// </summary>
        public bool CheckVoltage
        {
            get => checkVoltage;
            set
            {
                if (checkVoltage != value)
                {
                    checkVoltage = value;
                    MySettings.GraphLinesMap[GraphLine.Voltage].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckCurrent
        {
            get => checkCurrent;
            set
            {
                if (checkCurrent != value)
                {
                    checkCurrent = value;
                    MySettings.GraphLinesMap[GraphLine.Current].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckSpeed
        {
            get => checkSpeed;
            set
            {
                if (checkSpeed != value)
                {
                    checkSpeed = value;
                    MySettings.GraphLinesMap[GraphLine.Speed].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckSpeedGps
        {
            get => checkSpeedGps;
            set
            {
                if (checkSpeedGps != value)
                {
                    checkSpeedGps = value;
                    MySettings.GraphLinesMap[GraphLine.SpeedGps].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckAltitude
        {
            get => checkAltitude;
            set
            {
                if (checkAltitude != value)
                {
                    checkAltitude = value;
                    MySettings.GraphLinesMap[GraphLine.Altitude].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckBattery
        {
            get => checkBattery;
            set
            {
                if (checkBattery != value)
                {
                    checkBattery = value;
                    MySettings.GraphLinesMap[GraphLine.Battery].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckDisplayTemp
        {
            get => checkDisplayTemp;
            set
            {
                if (checkDisplayTemp != value)
                {
                    checkDisplayTemp = value;
                    MySettings.GraphLinesMap[GraphLine.DisplayTemp].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckMotorTemp
        {
            get => checkMotorTemp;
            set
            {
                if (checkMotorTemp != value)
                {
                    checkMotorTemp = value;
                    MySettings.GraphLinesMap[GraphLine.MotorTemp].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckBatteryTemp
        {
            get => checkBatteryTemp;
            set
            {
                if (checkBatteryTemp != value)
                {
                    checkBatteryTemp = value;
                    MySettings.GraphLinesMap[GraphLine.BatteryTemp].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckControllerTemp
        {
            get => checkControllerTemp;
            set
            {
                if (checkControllerTemp != value)
                {
                    checkControllerTemp = value;
                    MySettings.GraphLinesMap[GraphLine.ControllerTemp].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckAccuracyPosition
        {
            get => checkAccuracyPosition;
            set
            {
                if (checkAccuracyPosition != value)
                {
                    checkAccuracyPosition = value;
                    MySettings.GraphLinesMap[GraphLine.AccuracyPosition].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// The text is checked with int.Parse first. For unparsable text the empty string is kept
        /// so the user can clear the field, while any other bad text is dropped, and the
        /// PropertyChanged makes the binding re-read the previous value. For example, typing "12a"
        /// after "12" shows "12" again, and "" leaves the field empty with the stored threshold
        /// unchanged.
        /// </summary>
        public string AltitudeAccuracyThreshold
        {
            get => _altitudeAccuracyThreshold;
            set
            {
                try
                {
                    int.Parse(value);
                }
                catch
                {
                    if (value == "")
                        _altitudeAccuracyThreshold = value;
                    OnPropertyChanged();
                    return;
                }
                if (_altitudeAccuracyThreshold != value)
                {
                    _altitudeAccuracyThreshold = value;
                    // The text is in the user's display unit; GetAltitudeReverse turns it back
                    // into the stored unit, and the result is rounded to the nearest int.
                    var temp = UnitsModel.GetAltitudeReverse(int.Parse(_altitudeAccuracyThreshold));
                    // Math.Round uses banker's rounding by default, so a converted 2.5 is stored
                    // as 2, 3.5 as 4, and 9.7 as 10.
                    MySettings.Default.AltitudeAccuracyThreshold = (int)Math.Round(temp);
                    Log.Debug($"Saved AltitudeAccuracy from {value} to  {temp}");
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The same text rules apply here, except the parse is double.Parse under the current
        /// culture, so the decimal separator follows the device locale; the reversed speed is
        /// stored unrounded as a double.
        /// </summary>
        public string TripStartMovingThreshold
        {
            get => _tripStartMovingThreshold;
            set
            {
                try
                {
                    double.Parse(value);
                }
                catch
                {
                    if (value == "")
                        _tripStartMovingThreshold = value;
                    OnPropertyChanged();
                    return;
                }
                // This compares text, not numbers, so "5" followed by "5.0" is treated as a change
                // and saved again with the same value.
                if (_tripStartMovingThreshold != value)
                {
                    _tripStartMovingThreshold = value;
                    StoredSettings.TripStartMovingThreshold = UnitsModel.GetSpeedReverse(double.Parse(_tripStartMovingThreshold));
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The same text rules apply here, with no unit conversion: the parsed integer is stored as
        /// it is, and a signed value such as "-3" passes int.Parse and is accepted.
        /// </summary>
        public string RangeAdaptibilityFactor
        {
            get => _rangeAdaptibilityFactor;
            set
            {
                try
                {
                    int.Parse(value);
                }
                catch
                {
                    if (value == "")
                        _rangeAdaptibilityFactor = value;
                    OnPropertyChanged();
                    return;
                }
                if (_rangeAdaptibilityFactor != value)
                {
                    _rangeAdaptibilityFactor = value;
                    MySettings.Default.RangeAdaptibilityFactor = int.Parse(_rangeAdaptibilityFactor);
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckEfficiency
        {
            get => checkEfficiency;
            set
            {
                if (checkEfficiency != value)
                {
                    checkEfficiency = value;
                    MySettings.GraphLinesMap[GraphLine.Efficiency].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckPower
        {
            get => checkPower;
            set
            {
                if (checkPower != value)
                {
                    checkPower = value;
                    MySettings.GraphLinesMap[GraphLine.Power].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Backed by checkCadence and the PedalCadence line.
        /// </summary>
        public bool CheckPedalCadence
        {
            get => checkCadence;
            set
            {
                if (checkCadence != value)
                {
                    checkCadence = value;
                    MySettings.GraphLinesMap[GraphLine.PedalCadence].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Backed by checkTorque and the HumanTorque line.
        /// </summary>
        public bool CheckHumanTorque
        {
            get => checkTorque;
            set
            {
                if (checkTorque != value)
                {
                    checkTorque = value;
                    MySettings.GraphLinesMap[GraphLine.HumanTorque].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckHeartRate
        {
            get => checkHeartRate;
            set
            {
                if (checkHeartRate != value)
                {
                    checkHeartRate = value;
                    MySettings.GraphLinesMap[GraphLine.HeartRate].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckAssistLevel
        {
            get => checkAssistLevel;
            set
            {
                if (checkAssistLevel != value)
                {
                    checkAssistLevel = value;
                    MySettings.GraphLinesMap[GraphLine.AssistLevel].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Toggles the AssistMode graph line.
        /// </summary>
        public bool CheckMode
        {
            get => checkMode;
            set
            {
                if (checkMode != value)
                {
                    checkMode = value;
                    MySettings.GraphLinesMap[GraphLine.AssistMode].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
        public bool CheckErrorCode
        {
            get => checkErrorCode;
            set
            {
                if (checkErrorCode != value)
                {
                    checkErrorCode = value;
                    MySettings.GraphLinesMap[GraphLine.ErrorCode].IsVisible = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A plain setting rather than a graph line: it only stores MySettings.Default.IsDarkGraph
        /// and saves.
        /// </summary>
        public bool CheckIsDarkGraph
        {
            get => checkIsDarkGraph;
            set
            {
                if (checkIsDarkGraph != value)
                {
                    checkIsDarkGraph = value;
                    MySettings.Default.IsDarkGraph = value;
                    StoredSettings.Save();
                    OnPropertyChanged();
                }
            }
        }
    }
}
