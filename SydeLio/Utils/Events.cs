/*
 * Holds the string names under which parts of the app publish and subscribe to events, so both
 * sides share one constant instead of repeating a literal. The class has no state or methods, and
 * every member is a compile-time constant. Most values spell the member's own name, and the
 * exceptions are noted where they occur. Related names come in families: Read/Write pairs,
 * Road/OffRoad variants, Start/Stop pairs, and Raw/Forward prefixes on the same suffix. Because
 * const strings are compiled into each referencing assembly, changing a value means rebuilding
 * everything that uses it.
 */
namespace SydeLio.Utils
{
    /// <summary>
    /// EventBus event-name constants used across the app.
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// The value ends in V01 although the member name carries no version; VehStatusV04 below is
        /// a different event name.
        /// </summary>
        public const string VehStatus = "VehStatusV01";
        public const string VehStatusV04 = "VehStatusV04";
        /// <summary>
        /// The value uses upper-case BMS while the member name uses Bms, so copy the value, not the
        /// name, when a literal is needed.
        /// </summary>
        public const string BmsStatusMW = "BMSStatusMW";
        public const string BmsCellsInfo = "BmsCellsInfo";
        public const string BmsHwInfo = "BmsHwInfo";

        //Torque related callbacks from device
        public const string BafangTorqueLiveRead = "BafangTorqueLiveRead";
        /// <summary>
        /// The torque reads get three separate keys: live, pedal cadence and max value.
        /// DashboardTorqueMessage drops the Bafang prefix but belongs to the same group.
        /// </summary>
        public const string BafangTorquePedalCadenceRead = "BafangTorquePedalCadenceRead";
        public const string BafangTorqueMaxValueRead = "BafangTorqueMaxValueRead";
        public const string DashboardTorqueMessage = "DashboardTorqueMessage";

        //event bus sucesfull mode switching callback
        public const string SwitchModeSucessfully = "SwitchModeSucessfully";
        /// <summary>
        /// Counterpart of SwitchModeSucessfully, so a mode switch can end under either of two
        /// different names.
        /// </summary>
        public const string SwitchModeError = "SwitchModeError";

        public const string AppEventSwitchMode = "AppEventSwitchMode";
        public const string AppEventLevelChange = "AppEventLevelChange";

        //Getting live data related callbacks
        public const string ToggleLiveData = "ToggleProcessLive";

        /// <summary>
        /// Start/Stop pairs exist for the general and the torque live process. Note that
        /// ToggleLiveData above has the value ToggleProcessLive, not its own name.
        /// </summary>
        public const string StartProcessLive = "StartProcessLive";
        public const string StopProcessLive = "StopProcessLive";
        public const string StartProcessTorqueLive = "StartProcessTorqueLive";
        public const string StopProcessTorqueLive = "StopProcessTorqueLive";

        /// <summary>
        /// Live, Once and BulkMessagesOnce are three distinct names, so a publisher must use the
        /// one its subscriber listens on.
        /// </summary>
        public const string SendMessageLive = "SendMessageLive";
        public const string SendMessageOnce = "SendMessageOnce";
        public const string SendBulkMessagesOnce = "SendBulkMessagesOnce";

        //Settings related callbacks
        public const string Connect = "Connect";

        /// <summary>
        /// Settings keys mostly come as Read/Write pairs on one subject (VoltageRatio,
        /// CurrentRatio), but ResetBatteryWrite has no Read counterpart.
        /// </summary>
        public const string VoltageRatioWrite = "VoltageRatioWrite";
        public const string VoltageRatioRead = "VoltageRatioRead";
        public const string ResetBatteryWrite = "ResetBatteryWrite";
        public const string CurrentRatioWrite = "CurrentRatioWrite";
        public const string CurrentRatioRead = "CurrentRatioRead";
        public const string ForwardBafangMotorSpeedRead = "ForwardBafangMotorSpeedRead";
        public const string ForwardBafangMotorBatteryRead = "ForwardBafangMotorBatteryRead";

        /// <summary>
        /// Besides Read, this family has a separate ReadSuccess name, so requesting a read and
        /// reporting its success are different events.
        /// </summary>
        public const string BafangDisplaySettingsWrite = "BafangDisplaySettingsWrite";
        public const string BafangDisplaySettingsRead = "BafangDisplaySettingsRead";
        public const string BafangDisplaySettingsReadSuccess = "BafangDisplaySettingsReadSuccess";
        public const string BafangSettingsInit = "BafangSettingsInit";

        /// <summary>
        /// The member names spell Epac, but the values use upper-case EPAC.
        /// </summary>
        public const string BafangDisplayEpacWrite = "BafangDisplayEPACWrite";
        public const string BafangDisplayEpacRead = "BafangDisplayEPACRead";
        public const string BafangDisplayEpacReadSuccess = "BafangDisplayEPACReadSuccess";
        /// <summary>
        /// DisplaySettingsRead and DisplaySettingsNewRead are distinct keys, and so are the
        /// matching Write names further down.
        /// </summary>
        public const string DisplaySettingsRead="DisplaySettingsRead";
        public const string DisplaySettingsNewRead = "DisplaySettingsNewRead";
        public const string DisplayPersistentSettingsRead = "DisplayPersistentSettingsRead";
        public const string DisplayBuildTypeRead = "DisplayBuildTypeRead";
        /// <summary>
        /// The value is DisplayModuleTesting, not the member name FactoryModuleTesting, so search
        /// for both when tracing this event.
        /// </summary>
        public const string FactoryModuleTesting = "DisplayModuleTesting";
        public const string DisplayDebugDataRead = "DisplayDebugDataRead";

        public const string DisplaySettingsWrite = "DisplaySettingsWrite";
        public const string DisplaySettingsNewWrite = "DisplaySettingsNewWrite";
        public const string InfoData = "InfoData"; 
        public const string DisplayIdentity = "DisplayIdentity";
        public const string DisplayStatsReadAuto = "DisplayStatsReadAuto";
        public const string DisplayStatsReadManual = "DisplayStatsReadManual";
        public const string ProtocolTypeChanged = "ProtocolTypeChanged";
        public const string DisplayTimeWrite = "DisplayTimeWrite";
        public const string UnknownVersion = "UnknownVersion";

        public const string BafangSwitchModeUpdate = "BafangSwitchModeUpdate";
        public const string BafangSwitchModeBulkWrite = "BafangSwitchModeBulkWrite";
        /// <summary>
        /// The value uses upper-case CRC, while InfoDataCrc further down uses Crc; they are
        /// different names.
        /// </summary>
        public const string LiveDataWrongCRC = "LiveDataWrongCRC";
        public const string TripAppRestart = "TripAppRestart";
        public const string CreateNewTrip = "CreateNewTrip";
        public const string DisplayResetTrip = "DisplayResetTrip";
        public const string IncreaseAssist = "IncreaseAssist";
        public const string DecreaseAssist = "DecreaseAssist";
        public const string ChangeAssist = "ChangeAssist";
        public const string ChangeTorch = "ChangeTorch";
        public const string AppIdentityWrite = "AppIdentityWrite";
        /// <summary>
        /// RalteVan has one Read name and two separate Write names, one for Unlock and one for
        /// Lock, rather than a single Write.
        /// </summary>
        public const string RalteVanRead = "RalteVanRead";
        public const string RalteVanUnlockWrite = "RalteVanUnlockWrite";
        public const string RalteVanLockWrite = "RalteVanLockWrite";
        public const string AppCommandLight = "AppCommandLight";
        public const string AppCommandLock = "AppCommandLock";

        public const string PermissionsGranted = "PermissionsGranted";
        public const string StopBackgroundTask = "StopBackgroundTask";
        public const string StartBackgroundTask = "StartBackgroundTask";

        /// <summary>
        /// These Cancelled names are separate from StopBackgroundTask above, and as names they do
        /// not stand for one another.
        /// </summary>
        public const string CancelledTripTask = "CancelledTripTask";
        public const string CancelledConnectionTask = "CancelledConnectionTask";
        public const string DisconnectMessage = "DisconnectMessage";
        public const string DeviceConnected = "DeviceConnected";
        public const string AddPagesWithSettings = "AddPagesWithSettings";

        /// <summary>
        /// These are per-kind permission names that sit beside the general PermissionsGranted
        /// above.
        /// </summary>
        public const string PermissionBluetoothGranted = "PermissionBluetoothGranted";
        public const string PermissionStorageGranted = "PermissionStorageGranted";
        public const string BafangBasicRead = "BafangBasicRead";
        public const string BafangPedalRead = "BafangPedalRead";
        public const string BafangThrottleRead = "BafangThrottleRead";
        public const string BafangVersionRead = "BafangVersionRead";
        public const string BafangTorqueSettingsRead = "BafangTorqueSettingsRead";

        /// <summary>
        /// The Dealer variants repeat BafangBasic, Pedal and ThrottleRead with a Dealer infix.
        /// Version and TorqueSettings have no dealer counterpart.
        /// </summary>
        public const string BafangBasicDealerRead = "BafangBasicDealerRead";
        public const string BafangPedalDealerRead = "BafangPedalDealerRead";
        public const string BafangThrottleDealerRead = "BafangThrottleDealerRead";

        public const string BluetoothOn = "BluetoothOn";
        public const string BluetoothOff = "BluetoothOff";

        /// <summary>
        /// Ending a connection has several distinct names: BleDisconnected, BleConnectionLost,
        /// ConnectionFailed, and DisconnectMessage above.
        /// </summary>
        public const string BleConnectionReady = "BleConnectionReady";
        public const string BleDisconnected = "BleDisconnected";
        public const string BleConnectionLost = "BleConnectionLost";
        public const string ConnectionFailed = "ConnectionFailed";
        public const string UnsubscribeInBackground = "UnsubscribeInBackground";

        public const string StopLocationTracking = "StopLocationTracking";
        public const string StartLocationTracking = "StartLocationTracking";
        public const string AutoConnectChanged = "AutoConnectChanged";
        public const string AutoConnectFinished = "AutoConnectFinished";

        public const string BatteryUsedChanged = "BatteryUsedChanged";
        public const string DBInitialized = "DBInitialized";

        //ASI related
        public const string AsiSettingsRoadRead = "AsiSettingsRoadRead";
        /// <summary>
        /// ASI settings come in Road and OffRoad variants for both Read and Write. The Luna set
        /// below repeats the same four names with a Luna infix.
        /// </summary>
        public const string AsiSettingsOffRoadRead = "AsiSettingsOffRoadRead";

        public const string AsiSettingsRoadWrite = "AsiSettingsRoadWrite";
        public const string AsiSettingsOffRoadWrite = "AsiSettingsOffRoadWrite";

        public const string AsiLunaSettingsRoadRead = "AsiLunaSettingsRoadRead";
        public const string AsiLunaSettingsOffRoadRead = "AsiLunaSettingsOffRoadRead";

        public const string AsiLunaSettingsRoadWrite = "AsiLunaSettingsRoadWrite";
        public const string AsiLunaSettingsOffRoadWrite = "AsiLunaSettingsOffRoadWrite";
        /// <summary>
        /// RestartDisplayBootloader and CommRestartDisplayBootloader differ only by the Comm prefix
        /// and are separate keys.
        /// </summary>
        public const string RestartDisplayNormal = "RestartDisplayNormal";
        public const string RestartDisplayBootloader = "RestartDisplayBootloader";
        public const string CommRestartDisplayBootloader = "CommRestartDisplayBootloader";

        /// <summary>
        /// The odometer offset has a Read and a Write name, and OdoReset is a separate key.
        /// </summary>
        public const string OdoOffsetRead = "OdoOffsetRead";
        public const string OdoOffsetWrite = "OdoOffsetWrite";
        public const string OdoReset = "OdoReset";

        //password page read / write
        public const string AsiPasswordRead = "AsiPasswordRead";
        public const string AsiPasswordWrite = "AsiPasswordWrite";
        public const string PushDashboardView = "PushDashboardView";
        /// <summary>
        /// These two put the verb first, unlike the Read/Write suffix used elsewhere in this class.
        /// </summary>
        public const string ReadSettingsAsiFile = "ReadSettingsAsiFile";
        public const string WriteSettingsAsiFile = "WriteSettingsAsiFile";
        public const string NewTripStarted = "NewTripStarted";
        public const string UpdateTripList = "UpdateTripList";

        //raw asi register related callbacks
        public const string RawAsiSpeedRead = "RawAsiSpeedRead";
        /// <summary>
        /// The Raw and Forward prefixes give each ASI read two distinct names, for example
        /// RawAsiSpeedRead and ForwardAsiSpeedRead.
        /// </summary>
        public const string RawAsiEmptyRead = "RawAsiEmptyRead";

        public const string ForwardAsiSpeedRead = "ForwardAsiSpeedRead";
        public const string ForwardAsiEmptyRead = "ForwardAsiEmptyRead";
        public const string ForwardLishuiSettingsWrite = "ForwardLishuiSettingsWrite";
        public const string ForwardLishuiLiveWrite = "ForwardLishuiLiveWrite";

        /// <summary>
        /// These ForwardAsi reads share subjects with AsiRegister constants such as MaxVoltage and
        /// MaxCurrent, but nothing in this class links an event to an address.
        /// </summary>
        public const string ForwardAsiParameterRead = "ForwardAsiParameterRead";
        public const string ForwardAsiVersionRead = "ForwardAsiVersionRead";
        public const string ForwardAsiMaxVoltageRead = "ForwardAsiMaxVoltageRead";
        public const string ForwardAsiRatedVoltageRead = "ForwardAsiRatedVoltageRead";
        public const string ForwardAsiMaxCurrentRead = "ForwardAsiMaxCurrentRead";
        public const string ForwardAsiRatedRpmRead = "ForwardAsiRatedRpmRead";
        public const string RawAsiVersionRead = "RawAsiVersionRead";

        public const string ForwardAsiRead = "ForwardAsiRead";
        public const string ForwardAsiWrite = "ForwardAsiWrite";
        public const string RawAsiWrite = "RawAsiWrite";

        /// <summary>
        /// Slice variants of read and write, and password writes split into Default, Luna and
        /// Runtime names. ForwardAsiSaveToFlashWrite shares its subject with
        /// AsiRegister.SaveToFlash.
        /// </summary>
        public const string ForwardAsiReadSlice = "ForwardAsiReadSlice";
        public const string ForwardAsiWriteSlice = "ForwardAsiWriteSlice";
        public const string ForwardAsiPasswordDefaultWrite = "ForwardAsiPasswordDefaultWrite";
        public const string ForwardAsiPasswordLunaWrite = "ForwardAsiPasswordLunaWrite";
        public const string ForwardAsiPasswordRuntimeWrite = "ForwardAsiPasswordRuntimeWrite";
        public const string ForwardAsiSaveToFlashWrite = "ForwardAsiSaveToFlashWrite";

        public const string InfoDataCrc = "InfoDataCrc";

        public const string DebugScreenConfig = "DebugScreenConfig";

        public const string RawForward = "RawForward";

        /// <summary>
        /// The CAN names keep upper-case CAN, as do the CANBafang names further down.
        /// </summary>
        public const string RawCANBafangRead = "RawCANBafangRead";
        public const string RawCANBafangWrite = "RawCANBafangWrite";

        //asi and 40 speed power levels files

        public const string AssistLevelsMapRoadRead = "PowerLevelsRoadRead";
        /// <summary>
        /// The values read PowerLevels while the member names say AssistLevelsMap. The value is the
        /// event name.
        /// </summary>
        public const string AssistLevelsMapOffRoadRead = "PowerLevelsOffRoadRead";

        public const string AssistLevelsMapRoadWrite = "PowerLevelsRoadWrite";
        public const string AssistLevelsMapOffRoadWrite = "PowerLevelsOffRoadWrite";

        /// <summary>
        /// Kunteng and Lishui each have a settings Read/Write pair. ForwardLishuiSettingsWrite
        /// above is a different key.
        /// </summary>
        public const string KuntengSettingsRead = "KuntengSettingsRead";

        public const string KuntengSettingsWrite = "KuntengSettingsWrite";

        public const string LishuiSettingsRead = "LishuiSettingsRead";

        public const string LishuiSettingsWrite = "LishuiSettingsWrite";

        //stats resetting from dashboard

        public const string ResetTripRangeStats = "ResetTripRangeStats";

        //controller related data

        public const string ControllerVoltageBatteryRead = "ControllerVoltageBatteryRead";
        public const string ControllerVoltageBatteryWrite = "ControllerVoltageBatteryWrite";


        /// <summary>
        /// UnlockPasswordRead and UnlockPasswordWrite are separate from AsiPasswordRead and
        /// AsiPasswordWrite above.
        /// </summary>
        public const string UnlockPasswordRead = "UnlockPasswordRead";
        public const string UnlockPasswordWrite = "UnlockPasswordWrite";

        public const string DisplayColorsRead = "DisplayColorsRead";
        public const string DisplayColorsWrite = "DisplayColorsWrite";

        public const string CloseAppFromNotification = "CloseAppFromNotification";
        public const string ReceiveDisplayDump = "ReceiveDisplayDump";

        //egg protocol settings
        public const string EggProtocolSettingsRoadRead = "EggProtocolSettingsRoadRead";
        /// <summary>
        /// Egg protocol settings follow the ASI layout, with Road and OffRoad for both Read and
        /// Write, and add an Init name like BafangSettingsInit.
        /// </summary>
        public const string EggProtocolSettingsOffRoadRead = "EggProtocolSettingsOffRoadRead";

        public const string EggProtocolSettingsRoadWrite = "EggProtocolSettingsRoadWrite";
        public const string EggProtocolSettingsOffRoadWrite = "EggProtocolSettingsOffRoadWrite";

        public const string EggProtocolSettingsInit = "EggProtocolSettingsInit";

        //profiles
        public const string ProfileBulkWrite = "ProfileBulkWrite";

        //google maps stuff
        public const string DirectionsInfoV1 = "DirectionsInfoV1";

        //new can bafang motor settings

        public const string CANBafangBasicSettingsRead = "CANBafangBasicSettingsRead";
        /// <summary>
        /// There is a Read/Write pair for basic settings, plus read-only names for the motor
        /// version and for unknown frames.
        /// </summary>
        public const string CANBafangBasicSettingsWrite = "CANBafangBasicSettingsWrite";
        public const string CANBafangMotorVersionRead = "CANBafangMotorVersionRead";
        public const string CANBafangUnknownFramesRead = "CANBafangUnknownFramesRead";

        public const string Li2LiveRead = "Li2LiveRead";
        public const string Li2LiveWrite = "Li2LiveWrite";

        /// <summary>
        /// Li2Live and LevcanBasicSettings each add one Read/Write pair, keeping the
        /// subject-plus-verb naming used throughout.
        /// </summary>
        public const string LevcanBasicSettingsRead = "LevcanBasicSettingsRead";
        public const string LevcanBasicSettingsWrite = "LevcanBasicSettingsWrite";
    }
}
