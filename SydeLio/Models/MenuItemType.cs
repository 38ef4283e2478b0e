namespace SydeLio.Models
{
    /// <summary>
    /// Menu entries; the number is the page id MainPage.AddPage builds a page for.
    /// </summary>
    public enum MenuItemType
    {
        Search = 0,
        Rides = 1,
        SettingsDisplay = 2,
        SettingsApp = 3,
        About = 4,
        Basic = 5,
        Pedal = 6,
        Throttle = 7,
        Torque = 8,
        Lishui = 9,
        LishuiAdvanced = 10,
        Kunteng = 11,
        Log = 12,
        SydeLioAdvanced = 13,
        AsiSettings = 14,
        Contact = 15,
        CustomerSupport = 16,
        Documentation = 17,
        DealerBasic = 18,
        DealerPedal = 19,
        DealerThrottle = 20,
        SettingsProfilesList = 21,
        SettingProfileDetail = 22,
        AsiParametersList = 23,
        AsiParameterDetail = 24,
        AsiLunaSettings = 25,
        AssistLevelsMap = 26,
        FirmwareVersions = 27,
        DisplayTesting = 28,
        SettingsDisplayMW = 29,
        EggProtocolSettings = 30,
        CANBafangSettings = 31,
        UserProfile = 32,
        Directions = 33,
        Li2Settings = 34,
        LevcanSettings = 35
    }
}
