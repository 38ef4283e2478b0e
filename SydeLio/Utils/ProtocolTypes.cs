namespace SydeLio.Utils
{
    // The names below are the ones the pages use for the protocol numbers of Enums.BikeProtocol,
    // which MySettings.Default.MotorProtocol holds as a byte (see MainPage.AddExtraPages).

    /// <summary>
    /// Protocol numbers as the about page names them.
    /// </summary>
    public static class MotorTypeUtil
    {
        public const byte Bafang = (byte)Enums.BikeProtocol.Bafang;
        public const byte BafangSwap = (byte)Enums.BikeProtocol.BafangSwap;
        public const byte Lishui = (byte)Enums.BikeProtocol.Lishui;
        public const byte LishuiSwap = (byte)Enums.BikeProtocol.LishuiSwap;
        public const byte Kunteng = (byte)Enums.BikeProtocol.Kunteng;
        public const byte KuntengSwap = (byte)Enums.BikeProtocol.KuntengSwap;
        public const byte Tongsheng = (byte)Enums.BikeProtocol.Tongsheng;
        public const byte TongshengSwap = (byte)Enums.BikeProtocol.TongshengSwap;
        public const byte ASI_NORMAL = (byte)Enums.BikeProtocol.Asi;
        public const byte ASI_SWAP = (byte)Enums.BikeProtocol.AsiSwap;
        public const byte ASI_FROG_SWAP = (byte)Enums.BikeProtocol.AsiLuna;
        public const byte Vesc = (byte)Enums.BikeProtocol.Vesc;
        public const byte VescSwap = (byte)Enums.BikeProtocol.VescSwap;
        public const byte CanBafang = (byte)Enums.BikeProtocol.CanBafang;
        public const byte Li2 = (byte)Enums.BikeProtocol.Li2;
        public const byte Li2Swap = (byte)Enums.BikeProtocol.Li2Swap;
    }

    /// <summary>
    /// Protocol numbers as the communication task names them. SciBaf is the ASI protocol whose
    /// controllers come locked (the Luna one), so no lock warning is shown for it.
    /// </summary>
    public static class MotorProtocol
    {
        public const byte None = (byte)Enums.BikeProtocol.Auto;
        public const byte SciBaf = (byte)Enums.BikeProtocol.AsiLuna;
    }

    /// <summary>
    /// Protocol numbers as the dashboard and the ASI parameter list name them.
    /// </summary>
    public static class ProtocolType
    {
        public const byte Bafang = (byte)Enums.BikeProtocol.Bafang;
        public const byte Bafang33 = (byte)Enums.BikeProtocol.BafangSwap;
        public const byte ForwardAsiSWX02 = (byte)Enums.BikeProtocol.Asi;
        public const byte ForwardAsiSWX03 = (byte)Enums.BikeProtocol.AsiSwap;
        public const byte Tsdz2WsLcd5 = (byte)Enums.BikeProtocol.AsiLuna;
        public const byte Luna23 = (byte)Enums.BikeProtocol.AsiLuna;
    }

    /// <summary>
    /// Protocol numbers as the about view model names them.
    /// </summary>
    public enum SelectedMotorProtocol : byte
    {
        Bafang = (byte)Enums.BikeProtocol.Bafang,
        Shimano = (byte)Enums.BikeProtocol.BafangSwap,
        BafangCAN = (byte)Enums.BikeProtocol.Asi,
        BroseCAN = (byte)Enums.BikeProtocol.AsiSwap,
        BroseCANnew = (byte)Enums.BikeProtocol.AsiLuna,
    }

    /// <summary>
    /// Header length of the display's new settings frames (command id and data id), passed to
    /// the extractors as their data offset.
    /// </summary>
    public static class DisplaySettingsTypeEnum
    {
        public const int NewDisplayType = 2;
    }

    /// <summary>
    /// MySettings.BafangSwitchMode: Off keeps one profile set, Profiles switches road/off-road by
    /// writing the stored profiles.
    /// </summary>
    public enum BafangSwitchModeEnum : byte
    {
        Off = 0,
        Profiles = 1,
    }
}
