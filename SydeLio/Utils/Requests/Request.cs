/*
 * Holds the catalogue of prebuilt RequestModel values the app sends. Each value sets its command
 * bytes and its expected reply size, either fixed in ReceiveLength or computed by a length
 * function in DynamicLength, plus a MessageType label and a receive timeout. Some values also set
 * a CRC flag or an extractor. Commands for the Bafang, Asi and Lishui models are mostly wrapped by
 * FrameHelper.GetPassThroughFrame, while the BMS and Raw* models send bytes as written with AddCrc
 * false. Every field is built once, during static initialization and in the order written, so a
 * raw byte array must be declared above any model that wraps it. The two methods at the end
 * compute a reply's full length from its first bytes.
 */
using System.Collections.Generic;
using SydeLio.MessageBuilders;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.Timeouts;

namespace SydeLio.Utils.Requests
{
    /// <summary>
    /// Every model here except DisplayStatsId0BManual is a single shared instance held in a public
    /// static, non-readonly field, so changing its Command, length or timeout changes it for every
    /// later caller. DisplayStatsId0BManual is an expression-bodied property that builds a new
    /// RequestModel on each access, so two reads give two distinct objects and a caller's edits to
    /// one never persist. If any field initializer throws, for example inside FrameHelper or
    /// AsiFrameBuilder, the runtime reports a TypeInitializationException and the whole class
    /// becomes unusable.
    /// </summary>
    public static class Request
    {
        // Message names the dashboard compares with, the same values as in Events
        public const string DisplayResetTrip = Events.DisplayResetTrip;
        /// <summary>
        /// These are const, so the compiler copies their values into each caller at build time.
        /// They only compile while the matching Events members are compile-time constants too.
        /// </summary>
        public const string SwitchModeSucessfully = Events.SwitchModeSucessfully;
        public const string SwitchModeError = Events.SwitchModeError;
        public const string UnsubscribeInBackground = Events.UnsubscribeInBackground;

        /// <summary>
        /// Used to control Bafang controller from display
        /// </summary>
        public static byte[] forwardCommand = new byte[] { 0x34 };
        /// <summary>
        /// These two-byte payloads are wrapped by GetPassThroughFrame to build
        /// ForwardBafangSpeedRead and ForwardBafangBatteryRead further down.
        /// </summary>
        public static byte[] bafangSpeedCommand = new byte[] { 0x11, 0x20 };
        public static byte[] bafangBatteryCommand = new byte[] { 0x11, 0x11 };
        /// <summary>
        /// This array is used in two ways. ForwardAsiSpeedRead wraps it, and RawAsiSpeedRead takes
        /// it as its Command directly. Arrays are reference types, so RawAsiSpeedRead holds this
        /// very object, and writing into either one changes both.
        /// </summary>
        public static byte[] asiSpeedRead = new byte[] { 0x01, 0x03, 0x01, 0x04, 0x00, 0x01, 0xC4, 0x37 };
        /// <summary>
        /// Parsed once from the spaced hex string by Extension.HexBytes and then handed unchanged,
        /// as the same array object, to RawAsiVersionRead.
        /// </summary>
        public static byte[] asiVersionFrame = Extension.HexBytes("01 03 00 43 00 01 75 DE");

        #region Bafang CAN commands

        /// <summary>
        /// The basic, pedal and throttle read payloads are each wrapped twice: once for the
        /// ForwardBafangMotor*Read fields and once again for the matching entries in
        /// BafangRequestsRead. The two wrappings are built independently at initialization.
        /// </summary>
        public static byte[] bafangMotorBasicReadCommand = new byte[] { 0x11, 0x52 };
        public static byte[] bafangMotorPedalReadCommand = new byte[] { 0x11, 0x53 };
        public static byte[] bafangMotorThrottleReadCommand = new byte[] { 0x11, 0x54 };
        /// <summary>
        /// At five bytes this is longer than the other read payloads. Only the "Version" entry of
        /// BafangRequestsRead uses it.
        /// </summary>
        public static byte[] bafangMotorVersionReadCommand = new byte[] { 0x11, 0x51, 0x04, 0xB0, 0x05 };
        public static byte[] bafangMotorTorqueReadCommand = new byte[] { 0x11, 0x55 };
        /// <summary>
        /// These two bytes are the same as the last two bytes of BafangTorqueLiveRead's command.
        /// That model spells its frame out inline instead of referring to this array, so editing
        /// this array leaves it unchanged.
        /// </summary>
        public static byte[] bafangMotorTorqueLiveReadCommand = new byte[] { 0x11, 0x56 };

        /// <summary>
        /// Each of the basic, pedal and throttle write prefixes equals the first three bytes of the
        /// matching example frame below. The torque prefix has no example frame in this class.
        /// </summary>
        public static byte[] bafangBasicWriteCommand = new byte[] { 0x16, 0x52, 0x18 };
        public static byte[] bafangPedalWriteCommand = new byte[] { 0x16, 0x53, 0x0b };
        public static byte[] bafangThrottleWriteCommand = new byte[] { 0x16, 0x54, 0x06 };
        public static byte[] bafangTorqueWriteCommand = new byte[] { 0x16, 0x55, 0x47 };

        /// <summary>
        /// In each example frame the third byte equals the number of bytes between it and the final
        /// byte. Here 0x18 is 24, and 3 + 24 + 1 gives the 28 bytes listed. For pedal, 0x0b is 11
        /// and the frame has 15 bytes; for throttle, 0x06 is 6 and the frame has 10. All three
        /// examples keep this relation.
        /// </summary>
        public static byte[] bafangMotorBasicWriteExample1 = new byte[] { 0x16, 0x52, 0x18, 0x28, 0x19, 0x01, 0x14, 0x14, 0x1e, 0x05, 0x0a, 0x0f, 0x14, 0x19, 0x64, 0x01, 0x1e, 0x33, 0x3a, 0x14, 0x19, 0x1e, 0x23, 0x28, 0x64, 0x34, 0x01, 0x5c };

        /// <summary>
        /// The pedal and throttle examples are sent alone by ForwardBafangMotorPedalWrite and
        /// ForwardBafangMotorThrottleWrite, together by ForwardBafangMotorPedalThrottleWrite, and
        /// together with the basic example by ForwardBafangAllSettingsWrite. The command bytes in
        /// those models are fixed when the type is initialized.
        /// </summary>
        public static byte[] bafangMotorPedalWriteExample1 = new byte[] { 0x16, 0x53, 0x0b, 0x03, 0x00, 0x19, 0x05, 0x06, 0x14, 0x0a, 0x19, 0x08, 0x14, 0x14, 0xEC };
        public static byte[] bafangMotorThrottleWriteExample1 = new byte[] { 0x16, 0x54, 0x06, 0x0b, 0x23, 0x00, 0x09, 0xFF, 0x03, 0x93 };
        #endregion

        #region Param C1
        /// <summary>
        /// Uses the live receive timeout, as do VehStatusV04 and the three BMS models. InfoDataCrc
        /// sends the same two bytes and also expects 16 bytes back (written there as 0x10); the two
        /// differ only in MessageType and timeout.
        /// </summary>
        public static RequestModel VehStatusV01 = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x01 },
            ReceiveLength = 16,
            MessageType = "VehStatusV01",
            ReceiveTimeout = MySettings.COMMUNICATION_LIVE_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Same live timeout as V01, but this one expects a 24-byte reply.
        /// </summary>
        public static RequestModel VehStatusV04 = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x3A },
            ReceiveLength = 24,
            MessageType = "VehStatusV04",
            ReceiveTimeout = MySettings.COMMUNICATION_LIVE_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// The three BafangTorque* commands are written out in full. Their first byte equals
        /// forwardCommand's single byte, and they differ only in the last byte (0x56, 0x21, 0x22).
        /// All three expect 12 bytes and use the settings timeout.
        /// </summary>
        public static RequestModel BafangTorqueLiveRead = new RequestModel()
        {
            Command = new byte[] { 0x34, 0x02, 0xFF, 0x11, 0x56 },
            ReceiveLength = 12,
            MessageType = "BafangTorqueLiveRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel BafangTorquePedalCadenceRead = new RequestModel()
        {
            Command = new byte[] { 0x34, 0x02, 0xFF, 0x11, 0x21 },
            ReceiveLength = 12,
            MessageType = "BafangTorquePedalCadenceRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel BafangTorqueMaxValueRead = new RequestModel()
        {
            Command = new byte[] { 0x34, 0x02, 0xFF, 0x11, 0x22 },
            ReceiveLength = 12,
            MessageType = "BafangTorqueMaxValueRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Only Command and ReceiveLength are set. MessageType and ReceiveTimeout keep whatever
        /// RequestModel gives by default, as they also do for DisplayStatusV02, the
        /// ForwardBafangMotor* writes and reads, and several later write models.
        /// </summary>
        public static RequestModel AppStatusV04 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x04 },
            ReceiveLength = 4
        };
        #endregion

        #region Param C2

        /// <summary>
        /// This model and AppIdentityId18Write are the only two here that use
        /// COMMUNICATION_SETTINGS_INTERNAL_RECEIVE_TIMEOUT.
        /// </summary>
        public static RequestModel DisplayIdentityId12 = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x12 },
            ReceiveLength = 14,
            MessageType = "DisplayIdentity",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_INTERNAL_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Unlike most writes in this block, the command carries a fixed third byte of 0x00. It
        /// expects the 4-byte reply common to the write models.
        /// </summary>
        public static RequestModel DisplayResetTripId14V01 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x14, 0x00 },
            ReceiveLength = 4,
            MessageType = "DisplayResetTrip",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// The light and lock commands are the only models here that use COMMUNICATION_NO_TIMEOUT.
        /// Both expect 4 bytes back.
        /// </summary>
        public static RequestModel AppComandLightId24 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x24 },
            ReceiveLength = 4,
            MessageType = "AppCommandLight",
            ReceiveTimeout = MySettings.COMMUNICATION_NO_TIMEOUT
        };
        public static RequestModel AppComandLockId25 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x25 },
            ReceiveLength = 4,
            MessageType = "AppCommandLock",
            ReceiveTimeout = MySettings.COMMUNICATION_NO_TIMEOUT
        };
        /// <summary>
        /// The write models in this block send two command bytes and expect a 4-byte reply. Each
        /// read partner keeps the same second byte but starts with 0x22 instead of 0x2E, as with
        /// VoltageRatio on 0x0F and CurrentRatio on 0x19.
        /// </summary>
        public static RequestModel ResetBatteryId10Write = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x10 },
            ReceiveLength = 4,
            MessageType = "ResetBatteryWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Write half of the 0x0F pair. Its read partner, next, expects 6 bytes where the write
        /// expects 4.
        /// </summary>
        public static RequestModel VoltageRatioId0FV01 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x0F },
            ReceiveLength = 4,
            MessageType = "VoltageRatioWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel VoltageRatioId0FV01Read = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x0F },
            ReceiveLength = 6,
            MessageType = "VoltageRatioRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// CurrentRatio's read expects 5 bytes, one fewer than VoltageRatio's read, so the reply
        /// sizes of the two pairs are not interchangeable.
        /// </summary>
        public static RequestModel CurrentRatioId19V01Write = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x19 },
            ReceiveLength = 4,
            MessageType = "CurrentRatioWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel CurrentRatioId19V01Read = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x19 },
            ReceiveLength = 5,
            MessageType = "CurrentRatioRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Read half of the 0x50 pair. The matching write is ControllerVoltageBatteryWrite further
        /// down.
        /// </summary>
        public static RequestModel ControllerVoltageBatteryRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x50 },
            ReceiveLength = 5,
            MessageType = "ControllerVoltageBatteryRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Read half of the 0x52 pair, with a 9-byte reply. UnlockPasswordWrite further down is its
        /// write partner.
        /// </summary>
        public static RequestModel UnlockPasswordRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x52 },
            ReceiveLength = 9,
            MessageType = "UnlockPasswordRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Read half of the 0x1F pair, with a 16-byte reply. DisplayColorsWrite further down is its
        /// write partner.
        /// </summary>
        public static RequestModel DisplayColorsRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x1F },
            ReceiveLength = 16,
            MessageType = "DisplayColorsRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Carries no command bytes and a zero reply length, and sets neither MessageType nor
        /// ReceiveTimeout.
        /// </summary>
        public static RequestModel EmptyFrame = new RequestModel()
        {
            Command = new byte[] { },
            ReceiveLength = 0,
        };
        /// <summary>
        /// At 110 bytes this is the largest fixed ReceiveLength in the class. Its write partner on
        /// 0x11 expects only 4.
        /// </summary>
        public static RequestModel BafangDisplaySettingsId11Read = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x11 },
            ReceiveLength = 110,
            MessageType = "BafangDisplaySettingsRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel BafangDisplaySettingsId11Write = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x11 },
            ReceiveLength = 4,
            MessageType = "BafangDisplaySettingsWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// EPAC read on 0x27 expects 57 bytes. The write partner follows.
        /// </summary>
        public static RequestModel BafangDisplayEpacId27Read = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x27 },
            ReceiveLength = 57,
            MessageType = "BafangDisplayEPACRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel BafangDisplayEpacId27Write = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x27 },
            ReceiveLength = 4,
            MessageType = "BafangDisplayEPACWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Road and off-road settings use neighbouring second bytes, 0x1A and 0x1B. Both reads
        /// expect 15 bytes and both writes expect 4.
        /// </summary>
        public static RequestModel AsiSettingsRoadWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x1A },
            ReceiveLength = 4,
            MessageType = "AsiSettingsRoadWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AsiSettingsOffRoadWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x1B },
            ReceiveLength = 4,
            MessageType = "AsiSettingsOffRoadWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AsiSettingsRoadRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x1A },
            ReceiveLength = 15,
            MessageType = "AsiSettingsRoadRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AsiSettingsOffRoadRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x1B },
            ReceiveLength = 15,
            MessageType = "AsiSettingsOffRoadRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Time write on 0x0A. No read partner is defined in this class.
        /// </summary>
        public static RequestModel DisplayTimeId0AWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x0A },
            ReceiveLength = 4,
            MessageType = "DisplayTimeWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AppIdentityId18Write = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x18 },
            ReceiveLength = 4,
            MessageType = "AppIdentityWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_INTERNAL_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Write partners for the 0x50, 0x52 and 0x1F reads above. All three expect the common
        /// 4-byte reply.
        /// </summary>
        public static RequestModel ControllerVoltageBatteryWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x50 },
            ReceiveLength = 4,
            MessageType = "ControllerVoltageBatteryWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel UnlockPasswordWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x52 },
            ReceiveLength = 4,
            MessageType = "UnlockPasswordWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel DisplayColorsWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x1F },
            ReceiveLength = 4,
            MessageType = "DisplayColorsWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        /// <summary>
        /// Param C3
        /// </summary>
        public static RequestModel BmsStatusMw = new RequestModel()
        {
            AddCrc = false,
            Command = Extension.HexBytes("DD A5 03 00 FF FD 77"),
            DynamicLength = BmsStatusFrameLength,
            MessageType = "BMSStatusMW",
            ReceiveTimeout = MySettings.COMMUNICATION_LIVE_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Like BmsStatusMw, these set AddCrc to false and skip GetPassThroughFrame, so the listed
        /// bytes go out as written. They use fixed lengths of 37 and 17, while BmsStatusMw works
        /// out its length through BmsStatusFrameLength. Referring to that method before its
        /// declaration is fine, because only field initializers depend on textual order.
        /// </summary>
        public static RequestModel BmsCellsInfo = new RequestModel()
        {
            AddCrc = false,
            Command = new byte[] { 0xDD, 0xA5, 0x04, 0x00, 0xFF, 0xFC, 0x77 },
            ReceiveLength = 37,
            MessageType = "BmsCellsInfo",
            ReceiveTimeout = MySettings.COMMUNICATION_LIVE_RECEIVE_TIMEOUT
        };
        public static RequestModel BmsHwInfo = new RequestModel()
        {
            AddCrc = false,
            Command = new byte[] { 0xDD, 0xA5, 0x05, 0x00, 0xFF, 0xFB, 0x77 },
            ReceiveLength = 17,
            MessageType = "BmsHwInfo",
            ReceiveTimeout = MySettings.COMMUNICATION_LIVE_RECEIVE_TIMEOUT
        };

        #endregion

        #region Forward ASi request

        /// <summary>
        /// Wraps the 8-byte asiSpeedRead frame for pass-through and expects 7 bytes back.
        /// Throughout the ASi block, reads expect 7 bytes and writes expect 8.
        /// </summary>
        public static RequestModel ForwardAsiSpeedRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(asiSpeedRead),
            ReceiveLength = 7,
            MessageType = "ForwardAsiSpeedRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// ForwardAsiEmptyRead and RawAsiEmptyRead are built from the same "01 03" bytes. This one
        /// neither wraps them nor turns off the CRC. The Raw one sets AddCrc to false and uses the
        /// long settings timeout.
        /// </summary>
        public static RequestModel ForwardAsiEmptyRead = new RequestModel()
        {
            Command = "01 03".HexBytes(),
            ReceiveLength = 7,
            MessageType = "ForwardAsiEmptyRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardAsiParameterRead = new RequestModel()
        {
            Command = "281".HexBytes(),
            ReceiveLength = 7,
            MessageType = "ForwardAsiParameterRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// This is the only model in the class that uses COMMUNICATION_SETTINGS_LONG_TIMEOUT.
        /// </summary>
        public static RequestModel RawAsiEmptyRead = new RequestModel()
        {
            AddCrc = false,
            Command = "01 03".HexBytes(),
            ReceiveLength = 7,
            MessageType = "RawAsiSpeedRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_LONG_TIMEOUT
        };
        public static RequestModel ForwardAsiRead = new RequestModel()
        {
            Command = "".HexBytes(),
            ReceiveLength = 7,
            MessageType = "ForwardAsiRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardAsiWrite = new RequestModel()
        {
            Command = "".HexBytes(),
            ReceiveLength = 8,
            MessageType = "ForwardAsiWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// The two slice models are the only ones here that take their timeout from
        /// CommunicationTimeout.SETTINGS_ASI_SLICES instead of MySettings.
        /// </summary>
        public static RequestModel ForwardAsiReadFileSlice = new RequestModel()
        {
            Command = "".HexBytes(),
            ReceiveLength = 8,
            MessageType = "ForwardAsiReadSlice",
            ReceiveTimeout = CommunicationTimeout.SETTINGS_ASI_SLICES
        };
        public static RequestModel ForwardAsiWriteFileSlice = new RequestModel()
        {
            Command = "".HexBytes(),
            ReceiveLength = 8,
            MessageType = "ForwardAsiWriteSlice",
            ReceiveTimeout = CommunicationTimeout.SETTINGS_ASI_SLICES
        };
        /// <summary>
        /// AddCrc is false, so no CRC is added when this model is sent.
        /// </summary>
        public static RequestModel RawAsiWrite = new RequestModel()
        {
            AddCrc = false,
            Command = "".HexBytes(),
            ReceiveLength = 8,
            MessageType = "RawAsiWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Takes asiSpeedRead as its Command unwrapped and leaves AddCrc unset, unlike the Raw
        /// models around it that set it to false.
        /// </summary>
        public static RequestModel RawAsiSpeedRead = new RequestModel()
        {
            Command = asiSpeedRead,
            ReceiveLength = 7,
            MessageType = "RawAsiSpeedRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        /// <summary>
        /// These five reads differ only in the number passed to AsiFrameBuilder.BuildMessageRead
        /// (256, 0, 1, 70, 72). Each result is wrapped by GetPassThroughFrame once, at type
        /// initialization, and all five use the ASi receive timeout.
        /// </summary>
        public static RequestModel ForwardAsiVersionRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageRead(256)),
            ReceiveLength = 7,
            MessageType = "ForwardAsiVersionRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_ASI_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardAsiMaxCurrentRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageRead(0)),
            ReceiveLength = 7,
            MessageType = "ForwardAsiMaxCurrentRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_ASI_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardAsiMaxVoltageRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageRead(1)),
            ReceiveLength = 7,
            MessageType = "ForwardAsiMaxVoltageRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_ASI_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardAsiRatedSystemVoltageRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageRead(70)),
            ReceiveLength = 7,
            MessageType = "ForwardAsiRatedVoltageRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_ASI_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardAsiRatedRpmRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageRead(72)),
            ReceiveLength = 7,
            MessageType = "ForwardAsiRatedRpmRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_ASI_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// The default and runtime password writes pass the same arguments (498, 0) to
        /// BuildMessageWrite, so they produce identical bytes and differ only in MessageType. The
        /// Luna write uses the same first argument with 2211.
        /// </summary>
        public static RequestModel ForwardAsiPasswordDefaultWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageWrite(498, 0)),
            ReceiveLength = 8,
            MessageType = "ForwardAsiPasswordDefaultWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardAsiPasswordLunaWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageWrite(498, 2211)),
            ReceiveLength = 8,
            MessageType = "ForwardAsiPasswordLunaWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardAsiPasswordRuntimeWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageWrite(498, 0)),
            ReceiveLength = 8,
            MessageType = "ForwardAsiPasswordRuntimeWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Built like the password writes but with different arguments to BuildMessageWrite. Like
        /// the other writes, it expects an 8-byte reply within the settings timeout.
        /// </summary>
        public static RequestModel ForwardAsiSaveToFlashWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(AsiFrameBuilder.BuildMessageWrite(511, 32767)),
            ReceiveLength = 8,
            MessageType = "ForwardAsiSaveToFlashWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };


        /// <summary>
        /// Sends asiVersionFrame as it stands, with AddCrc false. It shares its MessageType string
        /// with ForwardAsiVersionRead but uses the general settings timeout rather than the ASi
        /// one.
        /// </summary>
        public static RequestModel RawAsiVersionRead = new RequestModel()
        {
            AddCrc = false,
            Command = asiVersionFrame,
            ReceiveLength = 7,
            MessageType = "ForwardAsiVersionRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        #endregion

        #region Forward Lishui request

        /// <summary>
        /// Both Lishui frames are parsed from spaced hex strings and then wrapped by
        /// GetPassThroughFrame at initialization. Each expects a 13-byte reply.
        /// </summary>
        public static RequestModel ForwardLishuiSettingsWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame("3A 1A 53 07 40 64 01 00 E6 00 FD FC 02 0D 0A".HexBytes()),
            ReceiveLength = 13,
            MessageType = "ForwardLishuiSettingsWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardLishuiLiveWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame("3A 1A 52 02 33 00 A1 00 0D 0A".HexBytes()),
            ReceiveLength = 13,
            MessageType = "ForwardLishuiLiveWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardLishuiKM5sSettings = new RequestModel()
        {
            Command = "".HexBytes(),
            ReceiveLength = 13,
            MessageType = "ForwardLishuiLiveWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel ForwardLishuiKM5sLive = new RequestModel()
        {
            Command = "".HexBytes(),
            ReceiveLength = 13,
            MessageType = "ForwardLishuiLiveWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        #endregion

        #region ASiLuna

        /// <summary>
        /// The Luna road and off-road settings use 0x35 and 0x36. Both reads expect 68 bytes and
        /// both writes expect 4.
        /// </summary>
        public static RequestModel AsiLunaSettingsRoadWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x35 },
            ReceiveLength = 4,
            MessageType = "AsiLunaSettingsRoadWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AsiLunaSettingsOffRoadWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x36 },
            ReceiveLength = 4,
            MessageType = "AsiLunaSettingsOffRoadWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AsiLunaSettingsRoadRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x35 },
            ReceiveLength = 68,
            MessageType = "AsiLunaSettingsRoadRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AsiLunaSettingsOffRoadRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x36 },
            ReceiveLength = 68,
            MessageType = "AsiLunaSettingsOffRoadRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        #endregion

        #region Egg protocol settings requests

        /// <summary>
        /// The egg-protocol writes use 0x42 and 0x43. Their reads further down share these second
        /// bytes.
        /// </summary>
        public static RequestModel EggProtocolSettingsRoadWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x42 },
            ReceiveLength = 4,
            MessageType = "EggProtocolSettingsRoadWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel EggProtocolSettingsOffRoadWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x43 },
            ReceiveLength = 4,
            MessageType = "EggProtocolSettingsOffRoadWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// DirectionsInfoV1 is a write on 0x51 that sits among the egg-protocol models and expects
        /// the usual 4-byte reply.
        /// </summary>
        public static RequestModel DirectionsInfoV1 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x51 },
            ReceiveLength = 4,
            MessageType = "DirectionsInfoV1",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// These two reads set DynamicLength to EggProtocolFrameLength instead of a fixed
        /// ReceiveLength, so the reply size is worked out from the reply's own header.
        /// </summary>
        public static RequestModel EggProtocolSettingsRoadRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x42 },
            DynamicLength = EggProtocolFrameLength,
            MessageType = "EggProtocolSettingsRoadRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel EggProtocolSettingsOffRoadRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x43 },
            DynamicLength = EggProtocolFrameLength,
            MessageType = "EggProtocolSettingsOffRoadRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        /// <summary>
        /// This field has no access modifier, so it is private. It must stay above
        /// EggProtocolSettingsInit, because static initializers run in the order written; if it
        /// came later, GetPassThroughFrame would receive null.
        /// </summary>
        static byte[] eggProtocolInitFrame = new byte[] { 0x55, 0x02, 0x08, 0x00, 0x01, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x8A, 0x9E };
        /// <summary>
        /// Sets AddCrc to true explicitly and expects a 30-byte reply to the wrapped init frame.
        /// </summary>
        public static RequestModel EggProtocolSettingsInit = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(eggProtocolInitFrame),
            ReceiveLength = 30,
            AddCrc = true,
            MessageType = "EggProtocolSettingsInit",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// ASi password pair on 0x34. The read expects 6 bytes and the write 4.
        /// </summary>
        public static RequestModel AsiPasswordRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x34 },
            ReceiveLength = 6,
            MessageType = "AsiPasswordRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AsiPasswordWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x34 },
            ReceiveLength = 4,
            MessageType = "AsiPasswordWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Odometer offset read and write share 0x3E. OdoReset is a separate write on 0x3F.
        /// </summary>
        public static RequestModel OdoOffsetRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x3E },
            ReceiveLength = 6,
            MessageType = "OdoOffsetRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel OdoOffsetWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x3E },
            ReceiveLength = 4,
            MessageType = "OdoOffsetWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel OdoReset = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x3F },
            ReceiveLength = 4,
            MessageType = "OdoReset",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        #endregion
        /// <summary>
        /// 0x10 is 16. Sends the same bytes as VehStatusV01 but with the settings timeout instead
        /// of the live one.
        /// </summary>
        public static RequestModel InfoDataCrc = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x01 },
            ReceiveLength = 0x10,
            MessageType = "InfoDataCrc",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        /// <summary>
        /// Has no command bytes of its own and allows a 0x20 (32-byte) reply.
        /// </summary>
        public static RequestModel RawForward = new RequestModel()
        {
            Command = new byte[] { },
            ReceiveLength = 0x20,
            MessageType = "RawForward",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        /// <summary>
        /// Allows a 0x40 (64-byte) reply. It shares the MessageType "RawCANBafangRead" with
        /// CANBafangSettings6011Read.
        /// </summary>
        public static RequestModel RawCANBafang = new RequestModel()
        {
            Command = new byte[] { },
            ReceiveLength = 0x40,
            MessageType = "RawCANBafangRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// The literals 05, 00 and 17 are decimal, and a leading zero does not make them octal in
        /// C#. So 17 is the byte 0x11, and the command is 35 05 00 11 60 11 05 00 in hex.
        /// </summary>
        public static RequestModel CANBafangSettings6011Read = new RequestModel()
        {
            Command = new byte[] { 0x35, 05, 00, 17, 0x60, 0x11, 05, 00 },
            ReceiveLength = 0x40,
            MessageType = "RawCANBafangRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        /// <summary>
        /// Sets neither MessageType nor ReceiveTimeout, and expects a 26-byte reply.
        /// </summary>
        public static RequestModel DisplayStatusV02 = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x02 },
            ReceiveLength = 26
        };
        /// <summary>
        /// The third byte chooses the mode: 0x01 for RalteVanUnlockWrite and 0x00 for
        /// RalteVanLockWrite.
        /// </summary>
        public static RequestModel RalteVanUnrestrictID28 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x28, 0x01 },
            MessageType = "RalteVanUnlockWrite",
            ReceiveLength = 4
        };
        /// <summary>
        /// The lock variant sets no ReceiveTimeout, just like the unlock variant above it.
        /// </summary>
        public static RequestModel RalteVanRestrictID28 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x28, 0x00 },
            MessageType = "RalteVanLockWrite",
            ReceiveLength = 4
        };
        /// <summary>
        /// Two event writes on 0x21 and 0x22. Both expect 4 bytes and leave ReceiveTimeout at its
        /// default.
        /// </summary>
        public static RequestModel AppEventSwitchMode = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x21 },
            ReceiveLength = 4,
            MessageType = "AppEventSwitchMode",
        };
        public static RequestModel AppEventLevelChange = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x22 },
            ReceiveLength = 4,
            MessageType = "AppEventLevelChange",
        };

        #region Id 38, Areas and assist management

        /// <summary>
        /// The field names say AssistLevelsMap while the MessageType strings say PowerLevels. Road
        /// uses 0x38 and off-road uses 0x39. The reads expect 24 bytes.
        /// </summary>
        public static RequestModel AssistLevelsMapRoadWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x38 },
            ReceiveLength = 4,
            MessageType = "PowerLevelsRoadWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AssistLevelsMapOffRoadWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x39 },
            ReceiveLength = 4,
            MessageType = "PowerLevelsOffRoadWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AssistLevelsMapRoadRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x38 },
            ReceiveLength = 24,
            MessageType = "PowerLevelsRoadRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel AssistLevelsMapOffRoadRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x39 },
            ReceiveLength = 24,
            MessageType = "PowerLevelsOffRoadRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        #endregion

        #region Id 09 - Kunteng - FOC torque data

        /// <summary>
        /// The Kunteng pair on 0x09 sets no timeout. The read expects 30 bytes.
        /// </summary>
        public static RequestModel KuntengWriteV09 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x09 },
            MessageType = "KuntengSettingsWrite",
            ReceiveLength = 4,
        };
        public static RequestModel KuntengReadV09 = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x09 },
            MessageType = "KuntengSettingsRead",
            ReceiveLength = 30,
        };
        #endregion

        /// <summary>
        /// The Lishui pair on 0x08 sets no timeout. The read expects 22 bytes.
        /// </summary>
        public static RequestModel LishuiWriteV08 = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x08 },
            MessageType = "LishuiSettingsWrite",
            ReceiveLength = 4
        };
        public static RequestModel LishuiReadV08 = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x08 },
            MessageType = "LishuiSettingsRead",
            ReceiveLength = 22
        };
        /// <summary>
        /// Settings on 0x05. The read expects 34 bytes, the same size as the 0x29 read, but carries
        /// no extractor.
        /// </summary>
        public static RequestModel DisplaySettingsId05V01Write = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x05 },
            ReceiveLength = 4,
            MessageType = "DisplaySettingsWrite",
        };
        public static RequestModel DisplaySettingsId05V01Read = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x05 },
            ReceiveLength = 34,
            MessageType = "DisplaySettingsRead"
        };

        public static RequestModel DisplaySettingsId29V01Write = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x29 },
            ReceiveLength = 4,
            MessageType = "DisplaySettingsNewWrite",
        };
        /// <summary>
        /// The extractor is built once at type initialization, with null and NewDisplayType, and
        /// the same instance is reused by every send of this model. The five models in this class
        /// that set an Extractor each get their own instance.
        /// </summary>
        public static RequestModel DisplaySettingsId29Read = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x29 },
            ReceiveLength = 34,
            MessageType = "DisplaySettingsNewRead",
            Extractor = new DisplaySettingsExtractor(null, DisplaySettingsTypeEnum.NewDisplayType)
        };
        /// <summary>
        /// The two restart commands start with 0x10 rather than 0x22 or 0x2E and differ only in
        /// their second byte. Both expect a 0x04 (4-byte) reply.
        /// </summary>
        public static RequestModel RestartDisplayNormal = new RequestModel()
        {
            Command = new byte[] { 0x10, 0x01 },
            ReceiveLength = 0x04,
            MessageType = "RestartDisplayNormal"
        };
        public static RequestModel RestartDisplayBootloader = new RequestModel()
        {
            Command = new byte[] { 0x10, 0x03 },
            ReceiveLength = 0x04,
            MessageType = "RestartDisplayBootloader"
        };
        /// <summary>
        /// Auto-recognition of display type
        /// </summary>
        public static RequestModel DisplayStatsId0BAuto = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x0B },
            ReceiveLength = 54,
            MessageType = "DisplayStatsReadAuto",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Manual type of display
        /// </summary>
        public static RequestModel DisplayStatsId0BManual => new RequestModel()
        {
            Command = new byte[] { 0x22, 0x0B },
            ReceiveLength = 54,
            MessageType = "DisplayStatsReadManual",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Id 44
        /// </summary>
        public static RequestModel CANBafangBasicSettingsRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x44 },
            ReceiveLength = 44,
            MessageType = "CANBafangBasicSettingsRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Id 44
        /// </summary>
        public static RequestModel CANBafangBasicSettingsWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x44 },
            ReceiveLength = 4,
            MessageType = "CANBafangBasicSettingsWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Id 45
        /// </summary>
        public static RequestModel CANBafangMotorVersionRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x45 },
            ReceiveLength = 83,
            MessageType = "CANBafangMotorVersionRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Id 46
        /// </summary>
        public static RequestModel CANBafangUnknownFramesRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x46 },
            ReceiveLength = 84,
            MessageType = "CANBafangUnknownFramesRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Li2 live pair on 0x47. The read expects 24 bytes.
        /// </summary>
        public static RequestModel Li2LiveRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x47 },
            ReceiveLength = 24,
            MessageType = "Li2LiveRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel Li2LiveWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x47 },
            ReceiveLength = 4,
            MessageType = "Li2LiveWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Levcan basic settings pair on 0x48. The read expects 52 bytes.
        /// </summary>
        public static RequestModel LevcanBasicSettingsRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x48 },
            ReceiveLength = 52,
            MessageType = "LevcanBasicSettingsRead",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        public static RequestModel LevcanBasicSettingsWrite = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x48 },
            ReceiveLength = 4,
            MessageType = "LevcanBasicSettingsWrite",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Id 54. Disables "debug" values
        /// </summary>
        public static RequestModel DebugScreenDisable = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x54, 0x00, 0x00, 0x00, 0x00 },
            ReceiveLength = 4,
            MessageType = "DebugScreenConfig",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };
        /// <summary>
        /// Id 54. Enables "debug" values
        /// </summary>
        public static RequestModel DebugScreenEnable = new RequestModel()
        {
            Command = new byte[] { 0x2E, 0x54, 0x01, 0x00, 0x00, 0x00 },
            ReceiveLength = 4,
            MessageType = "DebugScreenConfig",
            ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
        };

        #region Param F0

        /// <summary>
        /// The ForwardBafangMotor* models set only Command and ReceiveLength. The dictionary below
        /// wraps the same read payloads again with a MessageType and a timeout, and uses the same
        /// lengths of 27, 14 and 9.
        /// </summary>
        public static RequestModel ForwardBafangMotorBasicRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangMotorBasicReadCommand),
            ReceiveLength = 27
        };

        /// <summary>
        /// The write models wrap the fixed example frames from the Bafang CAN region and expect a
        /// 3-byte reply.
        /// </summary>
        public static RequestModel ForwardBafangMotorBasicWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangMotorBasicWriteExample1),
            ReceiveLength = 3
        };

        public static RequestModel ForwardBafangMotorPedalRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangMotorPedalReadCommand),
            ReceiveLength = 14
        };

        public static RequestModel ForwardBafangMotorPedalWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangMotorPedalWriteExample1),
            ReceiveLength = 3
        };

        public static RequestModel ForwardBafangMotorThrottleRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangMotorThrottleReadCommand),
            ReceiveLength = 9
        };

        public static RequestModel ForwardBafangMotorThrottleWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangMotorThrottleWriteExample1),
            ReceiveLength = 3
        };

        /// <summary>
        /// GetPassThroughFrame takes several frames here. With two frames the expected reply is 4
        /// bytes, and with three frames in the next model it is 6.
        /// </summary>
        public static RequestModel ForwardBafangMotorPedalThrottleWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangMotorPedalWriteExample1, bafangMotorThrottleWriteExample1),
            ReceiveLength = 4
        };

        public static RequestModel ForwardBafangAllSettingsWrite = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangMotorBasicWriteExample1, bafangMotorPedalWriteExample1, bafangMotorThrottleWriteExample1),
            ReceiveLength = 6,
        };

        /// <summary>
        /// The speed read expects 3 bytes. The battery read, next, expects 2.
        /// </summary>
        public static RequestModel ForwardBafangSpeedRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangSpeedCommand),
            ReceiveLength = 3,
            MessageType = "ForwardBafangMotorSpeedRead"
        };
        public static RequestModel ForwardBafangBatteryRead = new RequestModel()
        {
            Command = FrameHelper.GetPassThroughFrame(bafangBatteryCommand),
            ReceiveLength = 2,
            MessageType = "ForwardBafangMotorBatteryRead"
        };

        /// <summary>
        /// Has eight entries, built by a collection initializer. The initializer calls Add, so a
        /// repeated key would throw during type initialization. Keys use the default case-sensitive
        /// string comparison, and looking up an absent key with the indexer throws
        /// KeyNotFoundException. The three *Dealer entries build the same command and length as
        /// Basic, Pedal and Throttle, and differ only in MessageType.
        /// </summary>
        public static Dictionary<string, RequestModel> BafangRequestsRead = new Dictionary<string, RequestModel>
        {
            { "Basic",  new RequestModel()
            {
                Command = FrameHelper.GetPassThroughFrame(bafangMotorBasicReadCommand),
                ReceiveLength = 27,
                MessageType = "BafangBasicRead",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            }},
            { "Pedal",  new RequestModel()
            {
                Command = FrameHelper.GetPassThroughFrame(bafangMotorPedalReadCommand),
                ReceiveLength = 14,
                MessageType = "BafangPedalRead",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            }},
            { "Throttle",  new RequestModel()
            {
                Command = FrameHelper.GetPassThroughFrame(bafangMotorThrottleReadCommand),
                ReceiveLength = 9,
                MessageType = "BafangThrottleRead",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            }},
            { "Version",  new RequestModel()
            {
                Command = FrameHelper.GetPassThroughFrame(bafangMotorVersionReadCommand),
                ReceiveLength = 19,
                MessageType = "BafangVersionRead",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            }},
            { "TorqueSettings",  new RequestModel()
            {
                Command = FrameHelper.GetPassThroughFrame(bafangMotorTorqueReadCommand),
                ReceiveLength = 74,
                MessageType = "BafangTorqueSettingsRead",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            }},
            { "BasicDealer",  new RequestModel()
            {
                Command = FrameHelper.GetPassThroughFrame(bafangMotorBasicReadCommand),
                ReceiveLength = 27,
                MessageType = "BafangBasicDealerRead",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            }},
            { "PedalDealer",  new RequestModel()
            {
                Command = FrameHelper.GetPassThroughFrame(bafangMotorPedalReadCommand),
                ReceiveLength = 14,
                MessageType = "BafangPedalDealerRead",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            }},
            { "ThrottleDealer",  new RequestModel()
            {
                Command = FrameHelper.GetPassThroughFrame(bafangMotorThrottleReadCommand),
                ReceiveLength = 9,
                MessageType = "BafangThrottleDealerRead",
                ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
            }},
        };

        #endregion

        /// <summary>
        /// The 0x1C, 0x1D, 0x1E and 0x53 reads expect 19, 9, 6 and 8 bytes. Each one gets its own
        /// DisplaySettingsExtractor built with NewDisplayType.
        /// </summary>
        public static RequestModel DisplayPersistentSettingsId1CRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x1C },
            ReceiveLength = 19,
            MessageType = "DisplayPersistentSettingsRead",
            Extractor = new DisplaySettingsExtractor(null, DisplaySettingsTypeEnum.NewDisplayType)
        };

        public static RequestModel DisplayDebugDataId1DRead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x1D },
            ReceiveLength = 9,
            MessageType = "DisplayDebugDataRead",
            Extractor = new DisplaySettingsExtractor(null, DisplaySettingsTypeEnum.NewDisplayType)
        };

        public static RequestModel DisplayBuildTypeId1ERead = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x1E },
            ReceiveLength = 6,
            MessageType = "DisplayBuildTypeRead",
            Extractor = new DisplaySettingsExtractor(null, DisplaySettingsTypeEnum.NewDisplayType)
        };


        public static RequestModel DisplayModuleTestingId53Read = new RequestModel()
        {
            Command = new byte[] { 0x22, 0x53 },
            ReceiveLength = 8,
            MessageType = "DisplayModuleTesting",
            Extractor = new DisplaySettingsExtractor(null, DisplaySettingsTypeEnum.NewDisplayType)
        };

        #region Dynamic length

        /// <summary>
        /// Gives the full reply length once the first four bytes have arrived. A null array throws
        /// on Length.
        /// </summary>
        public static int BmsStatusFrameLength(byte[] array)
        {
            // Returns -1 when fewer than four bytes are present, so array[3] is never read out of
            // range. Any real result is at least 7, so -1 cannot be mistaken for one.
            if (array.Length < 4)
                return -1;
            // array[3] is a byte from 0 to 255, so the result ranges from 7 to 262. For example,
            // if array[3] is 10, the length is 4 + 10 + 2 + 1 = 17.
            return 4 + array[3] + 2 + 1;
        }
        /// <summary>
        /// Gives the full reply length once the first three bytes have arrived. A null array throws
        /// on Length.
        /// </summary>
        public static int EggProtocolFrameLength(byte[] array)
        {
            // Returns -1 when fewer than three bytes are present, so array[2] is never read out of
            // range. Real results start at 6.
            if (array.Length < 3)
                return -1;
            // array[2] is a byte from 0 to 255, so the result ranges from 6 to 771 and cannot
            // overflow an int. For example, if array[2] is 4, the length is 6 + 4 * 3 = 18.
            return 6 + array[2] * 3;
        }

        #endregion

    }
}
