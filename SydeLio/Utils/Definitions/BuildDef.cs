using System;
using System.Collections.Generic;
using SydeLio.Models;

namespace SydeLio.Utils.Definitions
{
    /// <summary>
    /// What this build is: the SydeLio brand's release build.
    /// </summary>
    public static class BuildDef
    {
        public static readonly Enums.BuildCustomer Customer = Enums.BuildCustomer.SydeLio;
        public static bool IsSydeLio => Customer == Enums.BuildCustomer.SydeLio;
        public static bool IsRalteVan => Customer == Enums.BuildCustomer.RalteVan;
        public static bool IsGarvevo => Customer == Enums.BuildCustomer.GARVEVO;

        public const string BrandName = "SydeLio";
        public const string ShopName = "SydeLio";
        /// <summary>
        /// The brand is written as text, so the brand images below are not shown.
        /// </summary>
        public const bool IsBrandTextVisible = true;
        public const string BrandImgBlackSource = "resource://SydeLio.Resources.brand_black.svg";
        public const string BrandImgWhiteSource = "resource://SydeLio.Resources.brand_white.svg";

        public const string HeaderSection_title_android_TextColor = "#FFFFFF";
        public const string HeaderSection_line_android_BackgroundColor = "#FF7597";

        public const bool ActivateNowPage_NeedHelpButton_IsVisible = true;
        public const bool AppSettingsPage_dashboardPicker_IsVisible = true;
        public const bool AppSettingsPage_rangeAdaptabilityFactorEntry_IsVisible = true;
        public const bool AppSettingsPage_systemAppSettingsBtn_IsVisible = true;

        /// <summary>
        /// 1 reconnects the saved display at start.
        /// </summary>
        public const byte StoredSettings_StartupConnection_Default = 1;
        /// <summary>
        /// Seconds between connection tries in the background; 0 is off.
        /// </summary>
        public const int StoredSettings_BackgroundConnection_Default = 30;

        /// <summary>
        /// Displays and batteries the device search lists.
        /// </summary>
        public static readonly List<string> AllowedDevicesName = new List<string>
        {
            BtDeviceNames.SydeLioV2,
            BtDeviceNames.SydeLioV2R,
            BtDeviceNames.SydeLioC1,
            BtDeviceNames.SydeLioC1R,
            BtDeviceNames.SydeLioS1,
            BtDeviceNames.SydeLioS1R,
            BtDeviceNames.XiaoxiangBms,
        };

        /// <summary>
        /// Displays in firmware update (bootloader) mode.
        /// </summary>
        public static readonly List<string> AllowedUpdatersName = new List<string>
        {
            BtDeviceNames.SydeLioBL,
            BtDeviceNames.DispUpdV2,
            BtDeviceNames.DispUpdV3,
            BtDeviceNames.DispUpdV2R,
            BtDeviceNames.DispUpdC1,
            BtDeviceNames.DispUpdC1R,
            BtDeviceNames.DispUpdC1C,
            BtDeviceNames.DispUpdS1,
            BtDeviceNames.DispUpdS1R,
            BtDeviceNames.DispUpdS1C,
        };

        /// <summary>
        /// The release flags: no authentication bypass, no public key held here (so no activation
        /// signature verifies), no log page, and the vendor API from SYDELIO_API_URL.
        /// </summary>
        public static readonly BuildConfigModel ReleaseFlags = new BuildConfigModel
        {
            SkipAuth = false,
            ForceAuth = false,
            ForceDebug = false,
            ShowLog = false,
            ExtenrnalDb = false,
            PublicKey = "",
            EndpointAPI = Environment.GetEnvironmentVariable("SYDELIO_API_URL") ?? "http://127.0.0.1:5180",
            ApiVersion = "v1",
            Token = "",
            ClientID = "sydelio-app",
            ClientSecret = "",
            SydeLioAppLoginOauthId = "sydelio-app",
        };
    }
}
