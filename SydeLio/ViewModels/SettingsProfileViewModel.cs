/*
 * Lets the user view a stored settings profile, pick which of its byte settings to apply, open
 * detail pages for settings and files, and write the chosen settings to the connected device.
 * Applying runs as a chain: guard checks and a confirmation dialog, then MakeRequests builds the
 * writes, which are sent in bulk. CheckProfileAppliedCorrectly then checks each reply and sends
 * read-back requests from MakeConfirmationRequests. VerifyProfileAppliedCorrectly compares those
 * replies, and DoPostVerifyActions updates local caches. The _requestsToApply and _verifies fields
 * carry state between these steps, and the Applied flag on each ViewableBytes item is the
 * selection that every step reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SydeLio.Utils;
using SydeLio.ModelsApi;
using SydeLio.Models;
using Xamarin.Forms;
using SydeLio.Languages;
using Acr.UserDialogs;
using SydeLio.Services;
using SydeLio.Utils.RequestHelpers;
using SydeLio.State;
using SydeLio.MessageExtractors;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Texts;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using static SydeLio.Controls.SettingControlButtonPanel;
using SydeLio.Views;
using SydeLio.Tasks;

namespace SydeLio.ViewModels
{
    /// <summary>
    /// The parameterless constructor leaves Profile, Navigation and all three navigation and apply
    /// commands null; only the two-argument constructor sets them up.
    /// </summary>
    internal class SettingsProfileViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Backing cache for ViewableBytes, built once on first read from Profile.settings_bytes;
        /// assigning a new Profile later does not rebuild it.
        /// </summary>
        DisplayedSettingBytesList _viewableBytes;
        public SettingProfileListModel Profile { get; set; }
        public Command SendCommandApplyProfile { get; set; }
        public Command NavigateToDetailPageCommand { get; set; }
        public Command NavigateToDetailFilePageCommand { get; set; }

        INavigation Navigation { get; set; }

        public DisplayedSettingBytesList ViewableBytes
        {
            get
            {
                if (_viewableBytes == null)
                {
                    // Profile?. passes null when no profile is set, so the resulting list is
                    // whatever GenerateViewableList returns for null input.
                    _viewableBytes = DisplayedSettingBytesList.GenerateViewableList(Profile?.settings_bytes, false);
                }
                return _viewableBytes;
            }
        }
        /// <summary>
        /// Not cached: each read returns the profile's own file list, or null when Profile is null.
        /// </summary>
        public List<SettingFile> ViewableFiles
        {
            get
            {
                return Profile?.settings_files;
            }
        }

        /// <summary>
        /// Maps each read-back request to the hex string of the bytes its reply must contain;
        /// rebuilt by MakeConfirmationRequests and indexed by the buffer's models in
        /// VerifyProfileAppliedCorrectly.
        /// </summary>
        Dictionary<RequestModel, string> _verifies = new Dictionary<RequestModel, string>();
        /// <summary>
        /// Write requests from the last apply; DoPostVerifyActions finds the ones it needs by
        /// MessageType to refresh caches from the bytes that were written.
        /// </summary>
        List<RequestModel> _requestsToApply = new List<RequestModel>();

        public SettingsProfileViewModel()
        {
        }

        /// <summary>
        /// The navigation commands capture the profile argument rather than reading the Profile
        /// property. The two OnPropertyChanged calls make bound views read both lists, which builds
        /// the ViewableBytes cache at that point.
        /// </summary>
        public SettingsProfileViewModel(SettingProfileListModel profile, INavigation _navigation)
        {
            Profile = profile;
            Navigation = _navigation;

            SendCommandApplyProfile = new Command(async () => await ExecuteSendCommandApplyProfile());
            NavigateToDetailPageCommand = new Command<DisplayedSettingBytes>(async (s) => await NavigateToDetailPage(s, profile));
            NavigateToDetailFilePageCommand = new Command<SettingFile>(async (s) => await NavigateToDetailFilePage(s, profile));
            OnPropertyChanged(nameof(ViewableBytes));
            OnPropertyChanged(nameof(ViewableFiles));
        }

        /// <summary>
        /// An exception from GetNavPage is logged and treated the same as a null page, so the user
        /// gets a toast instead of a crash.
        /// </summary>
        async Task NavigateToDetailPage(DisplayedSettingBytes item, SettingProfileListModel profile)
        {
            Log.Debug($"navigating to {item?.name}");
            if (item == null)
                return;

            ContentPage page = null;
            try
            {
                page = item.GetNavPage(profile, SettingControlType.Upload);
            }
            catch (Exception ex)
            {
                Log.Debug($"Error opening page for {item?.name}, {ex}");
            }


            if (page != null)
            {
                await Navigation.PushAsync(page);
            }
            else
            {
                // A new DisplayedSettingBytes with a null first argument is built only to obtain
                // DisplayedName for the toast text.
                DisplayedSettingBytes obj = new DisplayedSettingBytes(null, item.id, item.name, item.value);
                Util.ToastAlert("Fail to load " + obj.DisplayedName);
            }
        }

        /// <summary>
        /// Only files whose protocol is exactly "asi_xml" (case-sensitive) get a page; any other
        /// value returns null, which the caller reports as a failed load.
        /// </summary>
        ContentPage GetNavPageBySettingFile(SettingFile item, SettingProfileListModel profile)
        {
            ContentPage page = null;

            if (item.protocol == "asi_xml")
            {
                page = new ProfileAsiXmlPage(profile);
            }

            return page;
        }


        async Task NavigateToDetailFilePage(SettingFile item, SettingProfileListModel profile)
        {
            Log.Debug($"navigating to {item?.name}");
            if (item == null)
                return;

            ContentPage page = null;
            try
            {
                page = GetNavPageBySettingFile(item, profile);
            }
            catch (Exception ex)
            {
                Log.Debug($"Error opening page for {item?.name}, {ex}");
            }

            if (page != null)
                await Navigation.PushAsync(page);
            else
                Util.ToastAlert("Fail to load " + item.name);
        }

        /// <summary>
        /// Maps each listed protocol to its Swap twin and back, so applying it twice gives the
        /// input again: Lishui gives LishuiSwap, and LishuiSwap gives Lishui. Protocols not in the
        /// table are returned unchanged. The dictionary is rebuilt on every call.
        /// </summary>
        Enums.BikeProtocol getSwapProtocol(Enums.BikeProtocol protocol)
        {
            Dictionary<Enums.BikeProtocol, Enums.BikeProtocol> swap = new Dictionary<Enums.BikeProtocol, Enums.BikeProtocol>
            {
                { Enums.BikeProtocol.Bafang,        Enums.BikeProtocol.BafangSwap },
                { Enums.BikeProtocol.BafangSwap,    Enums.BikeProtocol.Bafang },
                { Enums.BikeProtocol.Lishui,        Enums.BikeProtocol.LishuiSwap },
                { Enums.BikeProtocol.LishuiSwap,    Enums.BikeProtocol.Lishui },
                { Enums.BikeProtocol.Kunteng,       Enums.BikeProtocol.KuntengSwap },
                { Enums.BikeProtocol.KuntengSwap,   Enums.BikeProtocol.Kunteng },
                { Enums.BikeProtocol.Tongsheng,     Enums.BikeProtocol.TongshengSwap },
                { Enums.BikeProtocol.TongshengSwap, Enums.BikeProtocol.Tongsheng },
                { Enums.BikeProtocol.Asi,           Enums.BikeProtocol.AsiSwap },
                { Enums.BikeProtocol.AsiSwap,       Enums.BikeProtocol.Asi },
                { Enums.BikeProtocol.Sydelio,      Enums.BikeProtocol.SydelioSwap },
                { Enums.BikeProtocol.SydelioSwap,  Enums.BikeProtocol.Sydelio },
                { Enums.BikeProtocol.Vesc,          Enums.BikeProtocol.VescSwap },
                { Enums.BikeProtocol.VescSwap,      Enums.BikeProtocol.Vesc }
            };

            if (swap.ContainsKey(protocol))
                return swap[protocol];

            return protocol;
        }

        /// <summary>
        /// Returns true, allowing the apply, when no applied "NewDisplaySettings" entry exists,
        /// when the last live message has error code 255, or when no cached display settings can be
        /// read. Otherwise the profile's ProtocolType must equal the device's, or equal its swap
        /// twin. For example, a device on Bafang accepts a profile on Bafang or BafangSwap, but not
        /// one on Lishui.
        /// </summary>
        bool ProtocolIsCompatible()
        {
            DisplayedSettingBytes item = ViewableBytes.Find((b) => { return b.Applied && b.name == "NewDisplaySettings"; });
            if (item == null)
                return true;

            if (AppState.Instance.LastLiveMessage?.Data?.ErrorCode == 255)
                return true;

            DisplaySettingsFrameModel profileSettings = new DisplaySettingsExtractor(item.value.HexBytes(), 2).DisplaySettings;
            DisplaySettingsFrameModel currentSettings = new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS), 2).DisplaySettings;
            if (currentSettings == null)
                return true;

            // The cached ProtocolType byte is cast to the enum for the swap lookup and the result
            // cast back to byte, so the two sides compare as bytes.
            return profileSettings.ProtocolType == currentSettings.ProtocolType
                    || profileSettings.ProtocolType == ((byte)getSwapProtocol((Enums.BikeProtocol)currentSettings.ProtocolType));
        }

        /// <summary>
        /// Returns true, blocking the apply, only when an applied "BafangDisplayAllBasic" entry
        /// exists, a valid motor version is cached, and the profile's road-mode basic values exceed
        /// that motor's limits. Any missing or invalid data returns false, so the check does not
        /// block.
        /// </summary>
        bool ProfileIsIncompatibleBafang()
        {
            DisplayedSettingBytes item = ViewableBytes.Find((b) => { return b.Applied && b.name == "BafangDisplayAllBasic"; });
            if (item == null)
                return false;

            byte[] versionBytes = DBCache.Get(DBKey.BAFANG_VERSION);
            if (versionBytes == null)
                return false;

            BafangMotorExtractor motorExtractor = new BafangMotorExtractor(versionBytes);
            if (!motorExtractor.IsValid)
                return false;

            BafangMotorVersionModel version = motorExtractor.Version;

            BafangDisplaySettingsExtractor extractor = new BafangDisplaySettingsExtractor(item.value.HexBytes());
            BafangMotorBasicModel basic = extractor.Basic(Enums.Modes.Road).Basic;

            // Both range ends are accepted. With VoltageRange (36, 48), a LowBatteryProtect of 48
            // passes and 50 fails; a LimitedCurrent above MaxCurrent also fails.
            if (basic.LowBatteryProtect > version.VoltageRange.Item2 || basic.LowBatteryProtect < version.VoltageRange.Item1 || basic.LimitedCurrent > version.MaxCurrent)
                return true;

            return false;
        }

        /// <summary>
        /// The guards run in order (connection, protocol, Bafang limits, user confirmation), and
        /// each failure returns before any request is built or sent.
        /// </summary>
        async Task ExecuteSendCommandApplyProfile()
        {
            if (!Util.IsConnected)
            {
                Util.Toast(LocalizationResourceManager.Instance["ToastConnectFirstError"], 2500, true);
                return;
            }

            if (!ProtocolIsCompatible())
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PopupBadProfileProtocol);
                return;
            }

            if (ProfileIsIncompatibleBafang())
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PopupBadBafangProfileValues);
                return;
            }

            if (!await UserDialogs.Instance.ConfirmAsync(LocalizationResourceManager.Instance["PopupLoadProfileWarning"], LocalizationResourceManager.Instance["PopupWarningTitle"],
                LocalizationResourceManager.Instance["PopupIAmSure"], LocalizationResourceManager.Instance["PopupCancelAction"]))
                return;

            Log.Debug($"Starting apply profile");

            // Kept in the field because DoPostVerifyActions runs later, from the verification
            // callback, and reads these written bytes.
            _requestsToApply = MakeRequests();

            // PostAction chains the reply check onto this bulk write; nothing after this call
            // waits for it.
            MessageService.SendBulkOnce(new RequestsBuffer
            {
                MessageType = "ProfileBulkWrite",
                Models = _requestsToApply,
                PostAction = CheckProfileAppliedCorrectly
            });
        }

        /// <summary>
        /// Fails when there is no reply or the reply is shorter than ReceiveLength. A request whose
        /// first command byte is 52 then counts as accepted without a status check; every other
        /// request needs a reply whose first byte is 0.
        /// </summary>
        bool HasRequestReceivedPositiveReply(RequestModel req)
        {
            if (req.Result?.ReceiveBytes == null || req.Result.ReceiveBytes.Length < req.ReceiveLength)
                return false;

            if (req.Command[0] == 52)
                return true;

            return (req.Result.ReceiveBytes[0] == 0);
        }

        /// <summary>
        /// If any write lacks a positive reply, the read-back is skipped entirely. An empty model
        /// list passes, because All is true on an empty sequence.
        /// </summary>
        void CheckProfileAppliedCorrectly(CommunicationTask task, RequestsBuffer requests)
        {
            Log.Debug($"Starting profile verification");

            if (!requests.Models.All(m => HasRequestReceivedPositiveReply(m)))
            {
                Util.ToastAlert(AppResources.FailedLoadingProfile);
                return;
            }

            List<RequestModel> confirmationRequests = MakeConfirmationRequests();
            // The read-back requests are sent with VerifyProfileAppliedCorrectly as their
            // PostAction, which continues the apply chain.
            MessageService.SendBulkOnce(new RequestsBuffer
            {
                Models = confirmationRequests,
                LoadingMessage = "Verifying profile...",
                PostAction = VerifyProfileAppliedCorrectly
            });
        }

        /// <summary>
        /// Builds every Bafang write from the profile. Two sources for the display and road motor
        /// writes are mutually exclusive, while EPAC and individual motor-read entries add writes
        /// on top of either source.
        /// </summary>
        private List<RequestModel> AddBafangModels()
        {
            List<string> roadOrOfflist = new List<string>
            {
                "BafangRoadBasic",
                "BafangRoadPedal",
                "BafangRoadThrottle",
                "BafangOffRoadBasic",
                "BafangOffRoadPedal",
                "BafangOffRoadThrottle"
            };

            List<RequestModel> list = new List<RequestModel>();
            DisplayedSettingBytesList displayedSettings = ViewableBytes;

            // The first source needs all six road and off-road frames present by name (their
            // Applied flags are not checked) plus an applied "BafangAppBasic" entry.
            if (roadOrOfflist.All(settingName => ViewableBytes.Any(b => b.name == settingName))
                && ViewableBytes.Any(b => b.name == "BafangAppBasic" && b.Applied))
            {
                // The frames are concatenated in list order into one display write, so road basic,
                // pedal and throttle come first, then off-road basic, pedal and throttle;
                // reordering the list changes the payload.
                byte[] concat = new byte[0];
                foreach (string frame in roadOrOfflist)
                    concat = Extension.ConcatArrays(concat, ViewableBytes.Find(b => b.name == frame).value.HexBytes());

                list.Add(Request.BafangDisplaySettingsId11Write.Clone(concat));
                list.Add(new BafangMotorBasicViewModel(new BafangMotorExtractor(ViewableBytes.Find(b => b.name == "BafangRoadBasic").value.HexBytes())).GetRequestModel());
                list.Add(new BafangMotorPedalViewModel(new BafangMotorExtractor(ViewableBytes.Find(b => b.name == "BafangRoadPedal").value.HexBytes())).GetRequestModel());
                list.Add(new BafangMotorThrottleViewModel(new BafangMotorExtractor(ViewableBytes.Find(b => b.name == "BafangRoadThrottle").value.HexBytes())).GetRequestModel());
            }
            else if(displayedSettings.Any(a => a.name == "BafangDisplayAllBasic" && a.Applied))
            {
                BafangDisplaySettingsExtractor extractor = new BafangDisplaySettingsExtractor(displayedSettings.Find(a => a.name == "BafangDisplayAllBasic").value.HexBytes());
                if(extractor.IsValid)
                {
                    list.Add(Request.BafangDisplaySettingsId11Write.Clone(extractor.Data));
                    list.Add(new BafangMotorBasicViewModel(extractor.Basic(Enums.Modes.Road)).GetRequestModel());
                    list.Add(new BafangMotorPedalViewModel(extractor.Pedal(Enums.Modes.Road)).GetRequestModel());
                    list.Add(new BafangMotorThrottleViewModel(extractor.Throttle(Enums.Modes.Road)).GetRequestModel());
                }
            }

            List<string> epacList = new List<string>
            {
                "BafangEPACBasic",
                "BafangEPACPedal",
                "BafangEPACThrottle"
            };

            // EPAC frames add their own display write whenever all three names are present,
            // whether or not they are marked Applied.
            if (epacList.All(settingName => ViewableBytes.Any(b => b.name == settingName)))
            {
                byte[] concat = new byte[0];
                foreach (string frame in epacList)
                    concat = Extension.ConcatArrays(concat, ViewableBytes.Find(b => b.name == frame).value.HexBytes());

                list.Add(Request.BafangDisplaySettingsId11Write.Clone(concat));
            }

            // Each applied motor-read entry adds its own motor write, possibly in addition to the
            // road-mode motor writes added above.
            if (displayedSettings.Any(b => b.name == "BafangMotorBasicRead" && b.Applied))
                list.Add(new BafangMotorBasicViewModel(new BafangMotorExtractor(displayedSettings.Find(b => b.name == "BafangMotorBasicRead").value.HexBytes())).GetRequestModel());
            if (displayedSettings.Any(b => b.name == "BafangMotorPedalRead" && b.Applied))
                list.Add(new BafangMotorPedalViewModel(new BafangMotorExtractor(displayedSettings.Find(b => b.name == "BafangMotorPedalRead").value.HexBytes())).GetRequestModel());
            if (displayedSettings.Any(b => b.name == "BafangMotorThrottleRead" && b.Applied))
                list.Add(new BafangMotorThrottleViewModel(new BafangMotorExtractor(displayedSettings.Find(b => b.name == "BafangMotorThrottleRead").value.HexBytes())).GetRequestModel());

            return list;
        }

        /// <summary>
        /// For each applied setting, the page it opens in Upload mode supplies write models if it
        /// implements IDisplayWriteModelGenerator. Bafang writes come only from AddBafangModels,
        /// which is appended at the end.
        /// </summary>
        List<RequestModel> MakeRequests()
        {
            List<RequestModel> requests = new List<RequestModel>();
            List<IDisplayWriteModelGenerator> pages = new List<IDisplayWriteModelGenerator>();

            foreach (DisplayedSettingBytes setting in ViewableBytes.Where(b => b.Applied))
            {
                IDisplayWriteModelGenerator page = setting.GetNavPage(Profile, SettingControlType.Upload) as IDisplayWriteModelGenerator;
                // The device's cached ProtocolType is handed to the display settings page before
                // its write models are taken. This is skipped under the same conditions that make
                // ProtocolIsCompatible skip its comparison.
                if (setting.name == "NewDisplaySettings")
                {
                    DisplaySettingsFrameModel displaySettingsDB = new DisplaySettingsExtractor(DBCache.Get(DBKey.DISPLAY_SETTINGS), 2).DisplaySettings;
                    if (displaySettingsDB != null && AppState.Instance.LastLiveMessage?.Data?.ErrorCode != 255)
                        ((DisplaySettingsPage)page).SetProtocolForProfileApply(displaySettingsDB.ProtocolType);
                }
                if (page != null)
                {
                    // Only the first page of each concrete type is used, so a later setting that
                    // maps to the same page type adds no requests and is only logged.
                    if (pages.Any(p => p.GetType() == page.GetType()))
                    {
                        Log.Debug($"Found another page of type {page.GetType()}");
                    }
                    else
                    {
                        pages.Add(page);

                        // Bafang pages still enter the pages list, so they still block later pages
                        // of their type, but they add no requests here.
                        if (!setting.name.Contains("Bafang"))
                            requests.AddRange(page.GetDisplayWriteModels());
                    }
                }
            }

            requests.AddRange(AddBafangModels());

            return requests;
        }

        /// <summary>
        /// Selects pages the same way as MakeRequests, except that Bafang pages are not left out.
        /// It then asks each page for the frames it expects to read back.
        /// </summary>
        List<RequestModel> MakeConfirmationRequests()
        {
            Log.Debug("Starting MakeConfirmationRequests");

            List<IDisplayWriteModelGenerator> pages = new List<IDisplayWriteModelGenerator>();

            foreach (DisplayedSettingBytes setting in ViewableBytes.Where(b => b.Applied))
            {
                IDisplayWriteModelGenerator page = setting.GetNavPage(Profile, SettingControlType.Upload) as IDisplayWriteModelGenerator;
                if (page != null)
                {
                    if (pages.Any(p => p.GetType() == page.GetType()))
                    {
                        Log.Debug($"Found another page of type {page.GetType()}");
                    }
                    else
                    {
                        pages.Add(page);
                    }
                }
            }

            // Replaced rather than cleared, so entries from an earlier apply never take part in
            // this verification.
            _verifies = new Dictionary<RequestModel, string>();
            foreach(IDisplayWriteModelGenerator page in pages)
            {
                foreach(KeyValuePair<RequestModel, byte[]> pair in page.GetExpectedFrames())
                {
                    // When two pages return the same request key, the first page's expected bytes
                    // are kept.
                    if (!_verifies.ContainsKey(pair.Key))
                        _verifies.Add(pair.Key, pair.Value.HexStr());
                }
            }

            return _verifies.Keys.ToList();
        }

        /// <summary>
        /// True when any Bafang motor-read entry is applied; DoPostVerifyActions then reinitialises
        /// Bafang state from the motor.
        /// </summary>
        public bool HasToApplyBafangMotorSettings()
        {
            List<string> bafangMotorStrings = new List<string>
            {
                "BafangMotorBasicRead",
                "BafangMotorPedalRead",
                "BafangMotorThrottleRead",
            };

            return ViewableBytes.Any(b => bafangMotorStrings.Contains(b.name) && b.Applied);
        }

        /// <summary>
        /// True for any applied entry in this list. "BafangDisplayAllBasic" and the EPAC names are
        /// not in it, so applying only those does not trigger the mode-switch step in
        /// DoPostVerifyActions.
        /// </summary>
        public bool HasToApplyAnyBafangSettings()
        {
            List<string> bafangStrings = new List<string>
            {
                "BafangDisplayReadAll",
                "BafangMotorBasicRead",
                "BafangMotorPedalRead",
                "BafangMotorThrottleRead",
                "BafangRoadBasic",
                "BafangOffRoadBasic",
                "BafangRoadPedal",
                "BafangOffRoadPedal",
                "BafangRoadThrottle",
                "BafangOffRoadThrottle",
                "BafangAppBasic",
                "BafangAppPedal",
                "BafangAppThrottle"
            };

            return ViewableBytes.Any(b => bafangStrings.Contains(b.name) && b.Applied);
        }

        /// <summary>
        /// Stops at the first reply that is missing or does not match, showing a toast; the cache
        /// updates in DoPostVerifyActions run only when every reply matches.
        /// </summary>
        void VerifyProfileAppliedCorrectly(CommunicationTask task, RequestsBuffer buffer)
        {
            Log.Debug($"Starting VerifyProfileAppliedCorrectly");

            foreach(RequestModel model in buffer.Models)
            {
                if(model.Result == null || model.Result.ReceiveBytes == null)
                {
                    Util.ToastAlert("Frame " + model.MessageType + " did not verify correctly, null");
                    Log.Debug($"Frame {model.MessageType} is null result, result={model?.Result}, ReceiveBytes={model?.Result?.ReceiveBytes}");
                    return;
                }

                byte[] expected = _verifies[model].HexBytes();
                // The first two reply bytes are skipped and the next expected.Length bytes are
                // compared. If expected is "0A0B", a reply {x, y, 0A, 0B, ...} matches, and a
                // reply with fewer than four bytes returns fewer bytes and fails.
                byte[] received = model.Result.ReceiveBytes.Skip(2).Take(expected.Length).ToArray();

                if (!expected.SequenceEqual(received))
                {
                    Util.ToastAlert("Frame " + model.MessageType + " did not verify correctly");
                    Log.Debug($"Frame {model.MessageType}, Expected={expected.HexStr()}, received=" + model?.Result?.ReceiveBytes?.HexStr());
                    return;
                }
            }

            Util.Toast("Profile verified correctly!", 2500, false);

            DoPostVerifyActions(buffer);
        }

        /// <summary>
        /// Refreshes local caches from the CommandCRC bytes of the requests that were written,
        /// found by MessageType in _requestsToApply. Power levels and Asi settings are stored only
        /// when both the road and the off-road writes are present.
        /// </summary>
        void DoPostVerifyActions(RequestsBuffer confirmationRequests)
        {
            if (HasToApplyBafangMotorSettings())
            {
                BafangService.InitializeBafangFromMotor(false);
            }

            RequestModel model = _requestsToApply.FirstOrDefault(b => b.MessageType == "BafangDisplaySettingsWrite");
            if (model != null)
            {
                BafangService.UpdateCacheFromBafangDisplaySettings(model.CommandCRC);
            }

            model = _requestsToApply.FirstOrDefault(b => b.MessageType == "DisplaySettingsNewWrite");
            if (model != null)
            {
                UpdateCacheDisplaySettings(model.CommandCRC);
            }

            model = _requestsToApply.FirstOrDefault(b => b.MessageType == "PowerLevelsRoadWrite");
            RequestModel modelOffRoad = _requestsToApply.FirstOrDefault(b => b.MessageType == "PowerLevelsOffRoadWrite");
            if (model != null && modelOffRoad != null)
            {
                new AssistLevelsMapViewModel(model.CommandCRC, modelOffRoad.CommandCRC).StoreSettings();
            }

            model = _requestsToApply.FirstOrDefault(b => b.MessageType == "AsiSettingsRoadWrite");
            modelOffRoad = _requestsToApply.FirstOrDefault(b => b.MessageType == "AsiSettingsOffRoadWrite");
            if (model != null && modelOffRoad != null)
            {
                new AsiSettingsViewModel(null, model.CommandCRC, modelOffRoad.CommandCRC).StoreSettings();
            }

            model = _requestsToApply.FirstOrDefault(b => b.MessageType == "KuntengSettingsWrite");
            if (model != null)
            {
                // Kunteng and Lishui bytes are parsed again from what was written, and invalid
                // data is only logged, leaving the stored settings unchanged.
                KuntengDisplaySettingsExtractor extractor = new KuntengDisplaySettingsExtractor(model.CommandCRC);
                if (extractor.IsValid)
                {
                    new KuntengSettingsSmartViewModel(extractor.Road, extractor.OffRoad).StoreSettings();
                }
                else
                {
                    Log.Debug("Kunteng settings are not valid, " + model.CommandCRC?.HexStr());
                }
            }

            model = _requestsToApply.FirstOrDefault(b => b.MessageType == "LishuiSettingsWrite");
            if (model != null)
            {
                LishuiDisplaySettingsExtractor extractor = new LishuiDisplaySettingsExtractor(model.CommandCRC);
                if (extractor.IsValid)
                {
                    new LishuiSettingsViewModel(extractor).StoreSettings();
                }
                else
                {
                    Log.Debug("Lishui settings are not valid, " + model.CommandCRC?.HexStr());
                }
            }

            // Sends the mode-switch event with payload {0, 1} and sets App.OffRoadMode to false at
            // the same time.
            if (HasToApplyAnyBafangSettings())
            {
                MessageService.SendOnce(Request.AppEventSwitchMode, new byte[] { 0, 1 });
                App.OffRoadMode = false;
            }

            // A final live request is sent after every cache update has been queued.
            MessageService.SendOnce(RequestHelper.LiveRequest.Clone());
        }

        /// <summary>
        /// The bytes are written to DBCache before UpdateIfProtocolChanged runs, so any code after
        /// that point reads the new display settings from DBKey.DISPLAY_SETTINGS. Invalid bytes
        /// leave every cache untouched.
        /// </summary>
        void UpdateCacheDisplaySettings(byte[] displaySettingBytes)
        {
            Log.Debug("Starting UpdateCacheDisplaySettings");

            DisplaySettingsExtractor extractor = new DisplaySettingsExtractor(displaySettingBytes, 2);
            if(extractor.IsValid)
            {
                DisplaySettingsViewModel vm = new DisplaySettingsViewModel(extractor, Navigation);

                MySettings.Default.DisplaySettings = new DisplaySettingsModel(extractor.DisplaySettings);
                DBCache.SaveSettings(DBKey.DISPLAY_SETTINGS, displaySettingBytes);
                vm.UpdateIfProtocolChanged();

                vm.StoreSettings();
            }
            else
            {
                Log.Debug("Display settings are not valid, " + displaySettingBytes?.HexStr());
            }
        }

        /// <summary>
        /// The getter builds a new Command on each read.
        /// </summary>
        public Command SelectAllSettingsCommand => new Command(SelectAllSettings);
        /// <summary>
        /// Marks every item as Applied, so the next apply, and both compatibility checks, consider
        /// every setting in the profile.
        /// </summary>
        void SelectAllSettings()
        {
            foreach (DisplayedSettingBytes element in ViewableBytes)
            {
                element.Applied = true;
            }
        }

        public Command DeselectAllSettingsCommand => new Command(DeselectAllSettings);
        /// <summary>
        /// Clears every Applied flag; with nothing selected, MakeRequests builds only the Bafang
        /// writes, which do not all depend on Applied flags.
        /// </summary>
        void DeselectAllSettings()
        {
            foreach (DisplayedSettingBytes element in ViewableBytes)
            {
                element.Applied = false;
            }
        }
    }
}
