using System.Collections.Generic;
using System.Linq;
using SydeLio.Languages;
using SydeLio.Models;
using SydeLio.Utils.Requests;
using SydeLio.ViewModels;
using static SydeLio.Utils.Enums;

namespace SydeLio.Utils.Definitions
{
    /// <summary>
    /// Picker entries, defaults and colours of the display and app settings. Picker values are
    /// the raw values of the display settings frame fields (Frame.DisplaySettingsId29).
    /// </summary>
    public static class Defs
    {
        #region Display settings pickers

        // Declared first: ProtocolTypeEntries below is built from it.
        private static readonly Dictionary<byte, string> ProtocolNames = new Dictionary<byte, string>
        {
            { (byte)BikeProtocol.Auto, "Auto" },
            { (byte)BikeProtocol.Bafang, "Bafang" },
            { (byte)BikeProtocol.BafangSwap, "Bafang Rx/Tx swap" },
            { (byte)BikeProtocol.Lishui, "Lishui" },
            { (byte)BikeProtocol.LishuiSwap, "Lishui Rx/Tx swap" },
            { (byte)BikeProtocol.Kunteng, "Kunteng" },
            { (byte)BikeProtocol.KuntengSwap, "Kunteng Rx/Tx swap" },
            { (byte)BikeProtocol.Tongsheng, "Tongsheng" },
            { (byte)BikeProtocol.TongshengSwap, "Tongsheng Rx/Tx swap" },
            { (byte)BikeProtocol.Asi, "ASI" },
            { (byte)BikeProtocol.AsiSwap, "ASI Rx/Tx swap" },
            { (byte)BikeProtocol.AsiLuna, "ASI Luna" },
            { (byte)BikeProtocol.Sydelio, "SydeLio" },
            { (byte)BikeProtocol.SydelioSwap, "SydeLio Rx/Tx swap" },
            { (byte)BikeProtocol.Vesc, "VESC" },
            { (byte)BikeProtocol.VescSwap, "VESC Rx/Tx swap" },
            { (byte)BikeProtocol.CanStarUnion, "CAN Star Union" },
            { (byte)BikeProtocol.CanBafang, "CAN Bafang" },
            { (byte)BikeProtocol.Li2, "Li2" },
            { (byte)BikeProtocol.Li2Swap, "Li2 Rx/Tx swap" },
            { (byte)BikeProtocol.Levcan, "Levcan" },
        };

        private static IList<PickerByte> NoYesEntries => new List<PickerByte>
        {
            new PickerByte(0, () => AppResources.No),
            new PickerByte(1, () => AppResources.Yes),
        };

        public static IList<PickerByte> PreferredUnitsEntries = new List<PickerByte>
        {
            new PickerByte(0, "km"),
            new PickerByte(1, "miles"),
        };

        public static IList<PickerByte> ImmobilizerEntries = NoYesEntries;
        public static IList<PickerByte> RoadRestrictEntries = NoYesEntries;
        public static IList<PickerByte> ResetTripEntries = NoYesEntries;
        public static IList<PickerByte> StartupWithRoadModeEntries = NoYesEntries;
        public static IList<PickerByte> StartupKeepLightOnEntries = NoYesEntries;
        /// <summary>
        /// 1 shows the mode label on the dashboard.
        /// </summary>
        public static IList<PickerByte> ModeLabelsEntries = NoYesEntries;

        public static IList<PickerByte> ModeBtnPressFunctionEntries = new List<PickerByte>
        {
            new PickerByte(0, "Switch mode"),
            new PickerByte(1, "Lights"),
        };

        public static IList<PickerByte> PowerOffEntries = new List<PickerByte>
        {
            new PickerByte(0, "Never"),
            new PickerByte(1, "5 min"),
            new PickerByte(2, "10 min"),
            new PickerByte(3, "30 min"),
        };

        public static IList<PickerByte> BatteryUsedEntries = new List<PickerByte>
        {
            new PickerByte(0, () => AppResources.First),
            new PickerByte(1, () => AppResources.Second),
            new PickerByte(2, () => AppResources.Third),
        };

        /// <summary>
        /// Values are the AssistLevelsType; the view model finds the nine-level entry by its name
        /// "9".
        /// </summary>
        public static IList<PickerByte> AssistLevelsEntries = new List<PickerByte>
        {
            new PickerByte((byte)AssistLevelsType.ThreeLevels, "3"),
            new PickerByte((byte)AssistLevelsType.FiveLevels, "5"),
            new PickerByte((byte)AssistLevelsType.NineLevels, "9"),
        };

        public static IList<PickerByte> AssistLevel9Entries = Enumerable.Range(0, 10).Select(i => new PickerByte((byte)i, i.ToString())).ToList();

        /// <summary>
        /// MySettings.BafangSwitchMode, see BafangSwitchModeEnum.
        /// </summary>
        public static IList<PickerByte> BafangModeSwitchEntries = new List<PickerByte>
        {
            new PickerByte((byte)BafangSwitchModeEnum.Off, "Off"),
            new PickerByte((byte)BafangSwitchModeEnum.Profiles, "Profiles"),
        };

        public static IList<PickerByte> SecondaryUnitEntries = new List<PickerByte>
        {
            new PickerByte(0, "None"),
            new PickerByte(1, "Voltage"),
            new PickerByte(2, "Current"),
            new PickerByte(3, "Power"),
        };

        public static IList<PickerByte> DisplayMainScreenLayoutEntries = new List<PickerByte>
        {
            new PickerByte(0, "Layout 1"),
            new PickerByte(1, "Layout 2"),
            new PickerByte(2, "Layout 3"),
        };

        /// <summary>
        /// Every motor protocol of BikeProtocol the display can be set to; the view model shows
        /// extra fields by a "Bafang" or "Kunteng" in the name.
        /// </summary>
        public static IList<PickerByte> ProtocolTypeEntries = ProtocolNames.Select(p => new PickerByte(p.Key, p.Value)).ToList();

        /// <summary>
        /// Indexed by (int)RalteVanModes.
        /// </summary>
        public static List<PickerByte> RalteVanBafangModesList = new List<PickerByte>
        {
            new PickerByte((byte)RalteVanModes.EPAC, RalteVanModes.EPAC.ToString()),
            new PickerByte((byte)RalteVanModes.Road, RalteVanModes.Road.ToString()),
            new PickerByte((byte)RalteVanModes.OffRoad, RalteVanModes.OffRoad.ToString()),
        };

        /// <summary>
        /// Wheel circumferences in mm.
        /// </summary>
        public static IList<PickerString> WheelSizeEntries = new List<PickerString>
        {
            new PickerString("26\"", "2074"),
            new PickerString("27.5\"", "2199"),
            new PickerString("28\" / 700C", "2234"),
            new PickerString("29\"", "2281"),
            new PickerString("24\"", "1915"),
            new PickerString("20\"", "1596"),
            new PickerString("16\"", "1276"),
        };

        /// <summary>
        /// Lithium packs by nominal voltage: empty, full (high) and charged (full) voltages.
        /// </summary>
        public static IList<PickerBatteryVoltage> BatteryVoltageEntries = new List<PickerBatteryVoltage>
        {
            new PickerBatteryVoltage("36V", 30, 42, 42, 36),
            new PickerBatteryVoltage("48V", 39, 54.6, 54.6, 48),
            new PickerBatteryVoltage("52V", 42, 58.8, 58.8, 52),
            new PickerBatteryVoltage("24V", 20, 29.4, 29.4, 24),
            new PickerBatteryVoltage("60V", 48, 67.2, 67.2, 60),
            new PickerBatteryVoltage("72V", 60, 84, 84, 72),
        };

        public static DisplaySettingsFrameModel DisplaySettingsDefault => new DisplaySettingsFrameModel
        {
            FrameDataId = 0x29,
            PreferredUnits = 0,
            AssistLevels = (byte)AssistLevelsType.NineLevels,
            WheelCircumference = 2234,
            MaxSpeedRoadMode = 25,
            MaxSpeedOffRoadMode = 45,
            ProtocolType = (byte)BikeProtocol.Auto,
            LowLevelBattery1 = 3900,
            HighLevelBattery1 = 5460,
            CapacityBattery1 = 1400,
        };

        public static bool CalibrationButtonStateDefault = false;

        #endregion

        #region App settings pickers

        public static IList<PickerByte> StartupConnectionEntries = new List<PickerByte>
        {
            new PickerByte(0, "Manual"),
            new PickerByte(1, "Auto connect"),
        };

        /// <summary>
        /// Seconds between connection tries in the background.
        /// </summary>
        public static IList<PickerInt> BackgroundConnectionEntries = new List<PickerInt>
        {
            new PickerInt(0, "Off"),
            new PickerInt(10, "10 s"),
            new PickerInt(30, "30 s"),
            new PickerInt(60, "60 s"),
        };

        public static IList<PickerInt> DashboardVersionEntries = new List<PickerInt>
        {
            new PickerInt((int)DashboardVersions.V1, "V1"),
            new PickerInt((int)DashboardVersions.V2, "V2"),
            new PickerInt((int)DashboardVersions.V3, "V3"),
        };

        /// <summary>
        /// Indices of LocalizationResourceManager.AvailableCultures.
        /// </summary>
        public static IList<PickerInt> AppLanguagesEntries = new List<PickerInt>
        {
            new PickerInt((int)AppLanguages.English, "English"),
            new PickerInt((int)AppLanguages.Italian, "Italiano"),
            new PickerInt((int)AppLanguages.Spanish, "Español"),
            new PickerInt((int)AppLanguages.German, "Deutsch"),
        };

        #endregion

        #region Protocols and errors

        public static string GetProtocolName(this byte protocol)
        {
            return ProtocolNames.GetValueOrDefault(protocol, "Unknown");
        }

        private static readonly Dictionary<byte, string> NoErrorCodes = new Dictionary<byte, string> { { 0x00, "Normal" } };

        /// <summary>
        /// The controller's error texts for a protocol; 0 (or 1 on Bafang) is "Normal".
        /// </summary>
        public static Dictionary<byte, string> GetErrorCodes(byte protocol)
        {
            switch ((BikeProtocol)protocol)
            {
                case BikeProtocol.Bafang:
                case BikeProtocol.BafangSwap:
                    return BafangDefinitions.BafangErrorCodes;
                case BikeProtocol.Asi:
                case BikeProtocol.AsiSwap:
                case BikeProtocol.AsiLuna:
                    return AsiDefinitions.AsiErrorCodes;
                case BikeProtocol.Sydelio:
                case BikeProtocol.SydelioSwap:
                    return EggProtocolDefinitions.EggProtocolErrorCodes;
                case BikeProtocol.Li2:
                case BikeProtocol.Li2Swap:
                    return Li2Definitions.Li2ErrorCodes;
                default:
                    return NoErrorCodes;
            }
        }

        #endregion

        #region Defaults of frames and views

        public static DisplayIdentityModel DisplayIdentityDefault => new DisplayIdentityModel
        {
            MACAddress = new byte[6],
        };

        public static DisplayStatsModel DisplayStatsDefault => new DisplayStatsModel();

        public static AssistLevelsMapModeViewModel AssistLevelsMapViewModelRoad => AssistLevelsMapDefault(25);
        public static AssistLevelsMapModeViewModel AssistLevelsMapViewModelOffRoad => AssistLevelsMapDefault(45);

        /// <summary>
        /// Ten levels (0 to 9): current rising in even steps to 100%, each assisted level up to
        /// maxSpeed.
        /// </summary>
        private static AssistLevelsMapModeViewModel AssistLevelsMapDefault(int maxSpeed)
        {
            var map = new AssistLevelsMapModeViewModel();
            for (int level = 0; level < 10; level++)
            {
                map.Levels.Add(new AssistLevelViewModel
                {
                    Current = (level * 100 / 9).ToString(),
                    Speed = (level == 0 ? 0 : maxSpeed).ToString(),
                });
            }
            return map;
        }

        public static IList<PickerLogFrame> LogFrameTypeEntries = new List<PickerLogFrame>
        {
            new PickerLogFrame("Display identity", Request.DisplayIdentityId12),
            new PickerLogFrame("Live status", Request.VehStatusV04),
            new PickerLogFrame("Display settings", Request.DisplaySettingsId29Read),
            new PickerLogFrame("Display stats", Request.DisplayStatsId0BManual),
            new PickerLogFrame("Raw forward", Request.RawForward),
        };

        public static PickerLogFrame LogFrameTypeDefault = LogFrameTypeEntries[0];

        #endregion

        #region Factory testing

        /// <summary>
        /// The first entry stands for "no model chosen".
        /// </summary>
        public static IList<string> SydeLioModelsList = new List<string>
        {
            "Select", "SW102", "SW102R", "DM02", "DM02R", "DM02C", "SWT102", "SWT102R", "SWT102C",
        };

        public static IList<ConnectorTypeModel> ConnectorTypeList = new List<ConnectorTypeModel>
        {
            new ConnectorTypeModel { Name = "Bafang", NameFull = "Bafang 5 pin", ImageUrl = "resource://SydeLio.Resources.connector.svg" },
            new ConnectorTypeModel { Name = "Higo", NameFull = "Higo 5 pin", ImageUrl = "resource://SydeLio.Resources.connector.svg" },
            new ConnectorTypeModel { Name = "Julet", NameFull = "Julet 5 pin", ImageUrl = "resource://SydeLio.Resources.connector.svg" },
            new ConnectorTypeModel { Name = "JST-SM", NameFull = "JST-SM 5 pin", ImageUrl = "resource://SydeLio.Resources.connector.svg" },
        };

        #endregion

        #region Colours

        public static System.Drawing.Color RedPermisionsColor = System.Drawing.Color.FromArgb(0xD7, 0x3C, 0x2C);
        public static System.Drawing.Color OrangePermisionsColor = System.Drawing.Color.FromArgb(0xF3, 0x9C, 0x12);

        public static Dictionary<SearchListColorTypes, TypeColorModel> SearchListTypeColors = new Dictionary<SearchListColorTypes, TypeColorModel>
        {
            { SearchListColorTypes.Connected, new TypeColorModel("#25C743", "#FFFFFF") },
            { SearchListColorTypes.Disconnected, new TypeColorModel("#6C6C6C", "#FFFFFF") },
            { SearchListColorTypes.ConnectionLost, new TypeColorModel("#D73C2C", "#FFFFFF") },
            { SearchListColorTypes.InRage, new TypeColorModel("#00B4D1", "#FFFFFF") },
            { SearchListColorTypes.InDB, new TypeColorModel("#A0A0A0", "#000000") },
            { SearchListColorTypes.Default, new TypeColorModel("#A0A0A0", "#000000") },
        };

        /// <summary>
        /// Keyed by whether the release is stable.
        /// </summary>
        public static Dictionary<bool, ListItemTypeColor> FirmwareReleaseTypeColor = new Dictionary<bool, ListItemTypeColor>
        {
            { true, new ListItemTypeColor("#25C743", "#FFFFFF") },
            { false, new ListItemTypeColor("#FF7B00", "#FFFFFF") },
        };

        /// <summary>
        /// Keyed by TripListDB.TripType.
        /// </summary>
        public static Dictionary<string, ListItemTypeColor> TripTypeColor = new Dictionary<string, ListItemTypeColor>
        {
            { Constants.TYPE_TRIP_APP, new ListItemTypeColor("#FF7597", "#000000") },
            { Constants.TYPE_TRIP_DISPLAY_A, new ListItemTypeColor("#00B4D1", "#000000") },
            { "Display M", new ListItemTypeColor("#AB47BC", "#FFFFFF") },
            { "GPX", new ListItemTypeColor("#AAFF66", "#000000") },
        };

        #endregion
    }
}
