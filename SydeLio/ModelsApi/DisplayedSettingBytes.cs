/*
 * Wraps a stored setting entry (id, name and hex-string value) so that a profile screen can show
 * it. Each entry gets a display label, two visibility flags, an Applied switch and the page to
 * open when it is tapped. Every one of these is chosen by switching on the entry's name string. A
 * change to Applied notifies property listeners first and then tells the owning
 * DisplayedSettingBytesList, which can set the flag back through SetAppliedWithoutCascade without
 * starting the cascade again. The same owning list serves road/off-road lookups for some pages and
 * receives values copied by UpdateValueInListSetting.
 */
using SydeLio.Controls;
using SydeLio.Languages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Views;
using System.ComponentModel;
using Xamarin.Forms;

namespace SydeLio.ModelsApi
{
    /// <summary>
    /// A settings entry that can be bound to the UI. Entries whose names are not handled in the
    /// switches below get their raw name as a label, are hidden and open no page.
    /// </summary>
    public class DisplayedSettingBytes : SettingBytes, INotifyPropertyChanged
    {
        /// <summary>
        /// Setting names that the switches match against name. Other names are matched as string
        /// literals inline, so a rename must be made in both places.
        /// </summary>
        public const string BafangDisplayAllBasic = "BafangDisplayAllBasic";
        public const string BafangDisplayAllPedal = "BafangDisplayAllPedal";
        public const string BafangDisplayAllThrottle = "BafangDisplayAllThrottle";

        public const string BafangAllBasic = "BafangAllBasic";
        public const string BafangAllPedal = "BafangAllPedal";
        public const string BafangAllThrottle = "BafangAllThrottle";

        public const string BafangAppBasic = "BafangAppBasic";
        public const string BafangAppPedal = "BafangAppPedal";
        public const string BafangAppThrottle = "BafangAppThrottle";

        public const string CANBafang6011Road = "CANBafang6011Road";
        public const string CANBafangBasicSettings = "CANBafangBasicSettings";
        public const string CANBafangMotorVersion = "CANBafangMotorVersion";
        public const string AsssitLevelsMaps = "AssistLevelsMaps";
        public const string AsiSettings = "AsiSettings";
        public const string AsiLunaSettings = "AsiLunaSettings";
        public const string LishuiSettings = "LishuiSettings";
        public const string KuntengSettings = "KuntengSettings";
        public const string Li2LiveRead = "Li2LiveRead";

        /// <summary>
        /// The owning list, set by the constructors. Applied guards it with null-conditional calls,
        /// but the Bafang App cases of GetNavPage and UpdateValueInListSetting require it to be
        /// non-null.
        /// </summary>
        private DisplayedSettingBytesList _list;
        /// <summary>
        /// Starts true, so a new entry counts as applied, and assigning true to Applied before any
        /// change does nothing.
        /// </summary>
        private bool _applied = true;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raising this with no subscribers does nothing, because of the null-conditional invoke.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool Applied
        {
            get { return _applied; }
            set
            {
                // Acts only on a real change, so assigning the current value neither notifies nor
                // reaches the list.
                if (value != _applied)
                {
                    _applied = value;
                    // Listeners see the new state before the list reacts, and the list may in turn
                    // adjust other entries.
                    OnPropertyChanged(nameof(DisplayedSettingBytes.Applied));
                    if (value)
                        _list?.UpdateOnSettingEnabled(this);
                    else
                        _list?.UpdateOnSettingDisabled(this);
                }
            }
        }

        // Used by _list.UpdateOnSettingEnabled(), called when switch is updated, to avoid loop
        public void SetAppliedWithoutCascade(bool applied)
        {
            // Writes the field directly, skipping the setter's equality check and the list
            // callbacks. It still notifies, even when the value is unchanged, so a bound switch
            // redraws.
            _applied = applied;
            OnPropertyChanged(nameof(DisplayedSettingBytes.Applied));
        }


        /// <summary>
        /// Maps name to a label. The Bafang templates have "{0}" replaced with a vendor prefix; for
        /// example, BafangAppPedal takes the "BafangPedal" resource and inserts "Bafang App". Any
        /// name not listed is returned unchanged.
        /// </summary>
        public string DisplayedName
        {
            get
            {
                switch (this.name)
                {
                    case SettingBytesName.NewDisplaySettings:
                        return LocalizationResourceManager.Instance["Display"];
                    case AsssitLevelsMaps:
                        return LocalizationResourceManager.Instance["PowerLevels"];
                    case AsiSettings:
                        return "Asi";
                    case AsiLunaSettings:
                        return "Asi Luna";
                    case BafangAppBasic:
                        return LocalizationResourceManager.Instance["BafangBasic"].Replace("{0}", "Bafang App");
                    case BafangAppPedal:
                        return LocalizationResourceManager.Instance["BafangPedal"].Replace("{0}", "Bafang App");
                    case BafangAppThrottle:
                        return LocalizationResourceManager.Instance["BafangThrottle"].Replace("{0}", "Bafang App");
                    case BafangDisplayAllBasic:
                        return LocalizationResourceManager.Instance["BafangBasic"].Replace("{0}", "Bafang");
                    case BafangDisplayAllPedal:
                        return LocalizationResourceManager.Instance["BafangPedal"].Replace("{0}", "Bafang");
                    case BafangDisplayAllThrottle:
                        return LocalizationResourceManager.Instance["BafangThrottle"].Replace("{0}", "Bafang");
                    case "BafangMotorBasicRead":
                        return LocalizationResourceManager.Instance["BafangBasic"].Replace("{0}", "Bafang Motor");
                    case "BafangMotorPedalRead":
                        return LocalizationResourceManager.Instance["BafangPedal"].Replace("{0}", "Bafang Motor");
                    case "BafangMotorThrottleRead":
                        return LocalizationResourceManager.Instance["BafangThrottle"].Replace("{0}", "Bafang Motor");
                    case "BafangMotorTorque":
                        return LocalizationResourceManager.Instance["BafangTorque"].Replace("{0}", "Bafang Motor");
                    case LishuiSettings:
                        return "Lishui App";
                    case "LishuiReadAll":
                        return "Lishui";
                    case KuntengSettings:
                        return "Kunteng App";
                    case "KuntengReadAll":
                        return "Kunteng";
                    case CANBafangMotorVersion:
                        return "CAN Bafang";
                    case "BafangMotorVersion":
                        return "Bafang Motor Version";
                    case "DisplayDebugData":
                        return "Debug Data";
                    case "DisplayPersistentSettings":
                        return "Persistent Settings";
                    case "LastDisplayIdentity":
                        return "Last Identity";
                    case "LastDisplayVehicleStatus":
                        return "Last Vehicle Status";
                    case "DisplayStats":
                        // This label comes from AppResources rather than
                        // LocalizationResourceManager.
                        return AppResources.DisplayStats;
                    case Li2LiveRead:
                        return "Li2"; // no need localisation
                    default:
                        return this.name;
                }
            }
        }

        /// <summary>
        /// Decides whether the entry is listed in a profile's settings view. Summary entries are
        /// shown. Their road/off-road halves are hidden because GetNavPage reaches them through the
        /// summary entry; for example, AsiSettings opens AsiSettingsRoad and AsiSettingsOffRoad.
        /// The default is false, so a new name stays hidden until it is added here.
        /// </summary>
        public bool IsDisplayed
        {
            get
            {
                switch (this.name)
                {
                    // To be general in a profile settings list view
                    case SettingBytesName.NewDisplaySettings:
                    case AsssitLevelsMaps:
                        // Bafang read all, listed too
                    case BafangDisplayAllBasic:
                    case BafangDisplayAllPedal:
                    case BafangDisplayAllThrottle:
                    case "BafangMotorBasicRead":
                    case "BafangMotorPedalRead":
                    case "BafangMotorThrottleRead":
                    case "BafangMotorTorque":

                    case AsiSettings:
                    case AsiLunaSettings:
                    case CANBafangMotorVersion:

                    case LishuiSettings:
                    case "LishuiReadAll":
                    case KuntengSettings:
                    case "KuntengReadAll":
                    case Li2LiveRead:
                        return true;

                    // Debug Data
                    case "BafangMotorVersion":
                    case "DisplayDebugData":
                    case "DisplayPersistentSettings":
                    case "DisplayStats":
                    case "LastDisplayIdentity":
                    case "LastDisplayVehicleStatus":
                        // The OR short-circuits, so CurrentUser is read only when App.isDebugMode
                        // is false. In that case it must not be null.
                        return App.isDebugMode || AppState.Instance.CurrentUser.CanSeeProfilesDebugPages;


                    // Not to be displayed
                    case "BafangEPACBasic":
                    case "BafangRoadBasic":
                    case "BafangOffRoadBasic":
                    case "BafangEPACPedal":
                    case "BafangRoadPedal":
                    case "BafangOffRoadPedal":
                    case "BafangEPACThrottle":
                    case "BafangRoadThrottle":
                    case "BafangOffRoadThrottle":
                    case "BafangDisplayReadAll":

                    case "AsssitLevelsMapRoad":
                    case "AsssitLevelsMapOffRoad":

                    case "AsiSettingsRoad":
                    case "AsiSettingsOffRoad":
                    case "AsiLunaSettingsRoad":
                    case "AsiLunaSettingsOffRoad":

                    case "LishuiSettingsRoad":
                    case "LishuiSettingsOffRoad":
                    case "KuntengRoad":
                    case "KuntengOffRoad":
                        return false;

                    // SydeLio App integrated
                    case BafangAppBasic:
                    case BafangAppPedal:
                    case BafangAppThrottle:
                        return true;

                    // CAN Bafang 
                    case CANBafang6011Road:
                    case CANBafangBasicSettings:
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// A narrower set used for new profiles. Compared with IsDisplayed, it leaves out
        /// AsiLunaSettings, LishuiReadAll, KuntengReadAll and every debug entry. Anything not
        /// listed returns false.
        /// </summary>
        public bool IsDisplayedInNewProfile
        {
            get
            {
                switch (this.name)
                {
                    case SettingBytesName.NewDisplaySettings:
                    case AsssitLevelsMaps:
                    case BafangDisplayAllBasic:
                    case BafangDisplayAllPedal:
                    case BafangDisplayAllThrottle:
                    case "BafangMotorBasicRead":
                    case "BafangMotorPedalRead":
                    case "BafangMotorThrottleRead":
                    case "BafangMotorTorque":

                    case BafangAppBasic:
                    case BafangAppPedal:
                    case BafangAppThrottle:
                    case AsiSettings:
                    case CANBafangMotorVersion:

                    case LishuiSettings:
                    case KuntengSettings:
                    case Li2LiveRead:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Builds the detail page for this entry, or returns null for a name with no case. Paired
        /// pages get their road and off-road halves by name. AssistLevels, Asi, AsiLuna, Lishui and
        /// Kunteng search profile.settings_bytes, while the Bafang App cases search the owning
        /// list. Read entries pass the entry itself.
        /// </summary>
        public ContentPage GetNavPage(SettingProfileListModel profile, SettingControlButtonPanel.SettingControlType settingControlType)
        {
            ContentPage navPage = null;
            // This entry's value decoded from hex, or null when value is null. It is used by the
            // BafangMotorTorque and DisplayStats cases, and the AsiLuna case reuses the variable
            // for other data.
            var bytes = this.value?.HexBytes();
            switch (this.name)
            {
                case SettingBytesName.NewDisplaySettings:
                    navPage = new DisplaySettingsPage(this);
                    break;
                case AsssitLevelsMaps:
                    AssistLevelsMapPage asssistLevelsMapPage = new AssistLevelsMapPage(
                        profile.settings_bytes.Find(b => b.name == SettingBytesName.AsssitLevelsMapRoad),
                        profile.settings_bytes.Find(b => b.name == SettingBytesName.AsssitLevelsMapOffRoad)
                        );
                    navPage = asssistLevelsMapPage;
                    break;
                // SydeLio App integrated
                case AsiSettings:
                    var asiSettingsPage = new AsiSettingsPage(
                        profile.settings_bytes.Find(b => b.name == SettingBytesName.AsiSettingsRoad),
                        profile.settings_bytes.Find(b => b.name == SettingBytesName.AsiSettingsOffRoad)
                        );
                    navPage = asiSettingsPage;
                    break;

                case AsiLunaSettings:
                    // Decodes each half itself into an extractor tagged as profile data. If a half
                    // or its value is absent, the ?. chain passes null bytes to the extractor.
                    bytes = profile.settings_bytes.Find(b => b.name == SettingBytesName.AsiLunaSettingsRoad)?.value?.HexBytes();
                    var asiLunaExtractorRoad = new AsiLunaSettingsExtractor(bytes, AsiLunaSettingsExtractor.DataOrigin.Profile);
                    bytes = profile.settings_bytes.Find(b => b.name == SettingBytesName.AsiLunaSettingsOffRoad)?.value?.HexBytes();
                    var asiLunaExtractorOffRoad = new AsiLunaSettingsExtractor(bytes, AsiLunaSettingsExtractor.DataOrigin.Profile);

                    var asiLunaSettingsPage = new AsiLunaSettingsPage(asiLunaExtractorRoad, asiLunaExtractorOffRoad);
                    navPage = asiLunaSettingsPage;
                    break;
                // The halves come from the owning list rather than profile.settings_bytes, so
                // _list must be set here.
                case BafangAppBasic:
                    navPage = new BafangMotorBasicPage(
                        _list.Find(b => b.name == SettingBytesName.BafangRoadBasic),
                        _list.Find(b => b.name == SettingBytesName.BafangOffRoadBasic)
                        );
                    break;
                case BafangAppPedal:
                    navPage = new BafangMotorPedalPage(
                        _list.Find(b => b.name == SettingBytesName.BafangRoadPedal),
                        _list.Find(b => b.name == SettingBytesName.BafangOffRoadPedal)
                        );
                    break;
                case BafangAppThrottle:
                    navPage = new BafangMotorThrottlePage(
                        _list.Find(b => b.name == SettingBytesName.BafangRoadThrottle),
                        _list.Find(b => b.name == SettingBytesName.BafangOffRoadThrottle)
                        );
                    break;

                // Bafang Read All transform (requires true) for Bafang Pages to be adapted FindAll
                case BafangDisplayAllPedal:
                    navPage = new BafangMotorPedalPage(this, true);
                    break;
                case BafangDisplayAllThrottle:
                    navPage = new BafangMotorThrottlePage(this, true);
                    break;
                case BafangDisplayAllBasic:
                    navPage = new BafangMotorBasicPage(this, true);
                    break;
                case "BafangMotorBasicRead":
                    navPage = new BafangMotorBasicPage(this, false); // false for Not ReadAll (single bafang msg like EPAC)
                    break;
                case "BafangMotorPedalRead":
                    navPage = new BafangMotorPedalPage(this, false); // false for Not ReadAll (single bafang msg like EPAC)
                    break;
                case "BafangMotorThrottleRead":
                    navPage = new BafangMotorThrottlePage(this, false); // false for Not ReadAll (single bafang msg like EPAC)
                    break;
                case "BafangMotorTorque":
                    // The torque page receives an extractor built from this entry's own decoded
                    // bytes, which may be null.
                    navPage = new BafangMotorTorquePage(new BafangMotorExtractor(bytes));
                    break;

                // SydeLio App integrated
                case LishuiSettings:
                    var lishuiSettingsPage = new LishuiSettingsPage(
                        profile.settings_bytes.Find(b => b.name == SettingBytesName.LishuiSettingsRoad),
                        profile.settings_bytes.Find(b => b.name == SettingBytesName.LishuiSettingsOffRoad)
                        );
                    navPage = lishuiSettingsPage;
                    break;
                case "LishuiReadAll":
                    var lishuiDisplayPage = new LishuiSettingsPage(this);
                    navPage = lishuiDisplayPage;
                    break;

                // SydeLio App integrated
                case KuntengSettings:
                    var kuntengSettingsPage = new KuntengSettingsSmartPage(
                        profile.settings_bytes.Find(b => b.name == SettingBytesName.KuntengRoad),
                        profile.settings_bytes.Find(b => b.name == SettingBytesName.KuntengOffRoad)
                        );
                    navPage = kuntengSettingsPage;
                    break;
                case "KuntengReadAll":
                    var kuntengDisplayPage = new KuntengSettingsSmartPage(this);
                    navPage = kuntengDisplayPage;
                    break;

                case Li2LiveRead:
                    var Li2Page = new Li2SettingsPage(this);
                    navPage = Li2Page;
                    break;

                // CAN Bafang
                case CANBafangMotorVersion:
                    // The CAN page receives the whole profile rather than a single entry.
                    navPage = new CANBafangMotorBasicPage(profile);
                    break;


                // Debug Data
                case "BafangMotorVersion":
                case "DisplayDebugData":
                case "DisplayPersistentSettings":
                case "LastDisplayIdentity":
                case "LastDisplayVehicleStatus":
                case "LastDisplayVehicleStatusV04":
                case "AsiFirmwareVersion":
                    navPage = new DisplayDebugDataPage(profile);
                    break;
                case "DisplayStats":
                    // Trip statistics are built from this entry's decoded bytes.
                    navPage = new TripDisplayStatsDetailPage(bytes);
                    break;
            }
            // Pages that do not implement ISettingActionButtons are returned untouched. A null
            // navPage also fails the type test, so no page is configured.
            if (navPage is ISettingActionButtons actionPage)
            {
                actionPage.SetPageActions(settingControlType);
            }

            return navPage;
        }

        /// <summary>
        /// Binds the base id, name and value to the owning list, which is used later by Applied,
        /// GetNavPage and UpdateValueInListSetting.
        /// </summary>
        public DisplayedSettingBytes(DisplayedSettingBytesList list, int id, string name, string value) : base(id, name, value)
        {
            _list = list;
        }

        /// <summary>
        /// Builds a displayed entry from a plain SettingBytes by passing its id, name and value to
        /// the main constructor.
        /// </summary>
        public DisplayedSettingBytes(DisplayedSettingBytesList list, SettingBytes bytes) : this(list, bytes.id, bytes.name, bytes.value)
        {
        }

        /// <summary>
        /// Debug text such as "[DSB] AsiSettings=0A1B" for name AsiSettings and value "0A1B".
        /// </summary>
        public override string ToString()
        {
            return "[DSB] " + name + "=" + value;
        }

        // Used in Profile, when an alternative setting was selected (cascade on value)
        internal void UpdateValueInListSetting(string settingNameToReceiveUpdate)
        {
            // Looks up the first entry in the owning list whose name equals the argument. If there
            // is none, the call does nothing. Otherwise that entry's value is set directly, which
            // leaves its Applied state alone and raises nothing from this class.
            var toBeUpdated = _list.Find(s => s.name == settingNameToReceiveUpdate);
            if (toBeUpdated != null)
                toBeUpdated.value = this.value;
        }
    }
}
