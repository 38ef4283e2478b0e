/*
 * Backs the page for editing road and off-road controller settings, each held in its own mode
 * model. Both modes start from defaults and are replaced by cached frames only when both frames
 * are stored. The commands confirm an initialization, send both modes as write requests, or
 * request both reads. Replies are handled by ExtractFromRead, which checks the CRC, then parses
 * and caches the frame, and by WriteConfirmationReceived, which caches the written values on
 * success.
 */
using System;
using System.Linq;
using System.Text;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using Xamarin.Forms;

using static SydeLio.Utils.Definitions.EggProtocolDefinitions;

namespace SydeLio.ViewModels
{
    class EggProtocolSettingsViewModel : SimpleBaseViewModel
    {
        private ContentPage _page;

        public Command DisplayReadSettings { get; set; }
        public Command DisplayWriteSettings { get; set; }
        public Command DisplayInitialize { get; set; }
        public EggProtocolSettingsModeViewModel Road { get => _road; set { SetProperty(ref _road, value); } }
        public EggProtocolSettingsModeViewModel OffRoad { get => _offRoad; set { SetProperty(ref _offRoad, value); } }

        private EggProtocolSettingsModeViewModel _road = RoadDefault;
        private EggProtocolSettingsModeViewModel _offRoad = OffRoadDefault;

        private static String TAG = "EggProtocolSettingsViewModel";
        
        public EggProtocolSettingsViewModel(ContentPage page)
        {
            _page = page;

            byte[] settingsRoad = DBCache.Get(DBKey.SYDELIO_SETTINGS_ROAD);
            byte[] settingsOffRoad = DBCache.Get(DBKey.SYDELIO_SETTINGS_OFFROAD);

            // Both caches must be present; if either is missing, both modes keep their defaults
            // instead of mixing a cached mode with a default one.
            if(settingsRoad == null || settingsOffRoad == null)
            {
                Util.ToastAlert("Default settings loaded");
            } else {
                // Parsed at the default offset 2, the same offset ExtractFromRead uses for the
                // replies it caches.
                Road = new EggProtocolSettingsModeViewModel(settingsRoad);
                OffRoad = new EggProtocolSettingsModeViewModel(settingsOffRoad);
            }

            DisplayReadSettings = new Command(() => ExecuteDisplayReadSettings());
            DisplayWriteSettings = new Command(() => ExecuteDisplayWriteSettings());
            DisplayInitialize = new Command(() => ExecuteDisplayInitialize());
        }

        private async void ExecuteDisplayInitialize()
        {
            bool clicked = await _page.DisplayAlert(
                LocalizationResourceManager.Instance["PopupWarningTitle"], 
                LocalizationResourceManager.Instance["EggProtocolInitializeMessage"],
                LocalizationResourceManager.Instance["PopupOkAction"],
                LocalizationResourceManager.Instance["PopupCancelAction"]);
            if (clicked)
            {
                Util.InitializeEggProtocol(true);
            }
        }

        private void ExecuteDisplayWriteSettings()
        {
            Util.sendInfoLogMessage(TAG+"WriteOnce");
            // Each mode's bytes are regenerated from its current text at send time, road first and
            // then off-road.
            MessageService.SendOnce(Request.EggProtocolSettingsRoadWrite, Road.GetBytes());
            MessageService.SendOnce(Request.EggProtocolSettingsOffRoadWrite, OffRoad.GetBytes());
        }
        
        private void ExecuteDisplayReadSettings()
        {
            Util.sendInfoLogMessage(TAG+"ReadOnce");
            Util.SendMessageOnce(Request.EggProtocolSettingsRoadRead, Request.EggProtocolSettingsOffRoadRead);
        }

        public bool ValitdateMode(EggProtocolSettingsModeViewModel data)
        {
            return true;
        }

        public bool ValidInputs 
        { 
            get 
            {
                if (
                    (ValitdateMode(Road)) &&
                    (ValitdateMode(OffRoad)))
                {
                    return true;
                }
                return false;
            }
        }

        public EggProtocolSettingsModeViewModel ExtractFromRead(ByteArrayEventMessage message, String dbKey)
        {
            // On an invalid CRC a failure toast is shown, null is returned and nothing is cached,
            // so callers must handle null and the stored settings stay unchanged.
            bool result = FrameHelper.CheckCRC16(message.ReadBytes, 2);
            Util.ToastResult(message.Event, result);
            if (!result) return null;

            EggProtocolSettingsModeViewModel viewModel = new EggProtocolSettingsModeViewModel(message.ReadBytes, 2);

            // The raw reply is cached rather than the parsed model, so the constructor later
            // reparses it at offset 2.
            DBCache.SaveSettings(dbKey, message.ReadBytes);

            return viewModel;
        }

        public void WriteConfirmationReceived(ByteArrayEventMessage message, EggProtocolSettingsModeViewModel model, String dbKey)
        {
            // A first reply byte of 0 means success; an empty reply would throw here.
            bool success = message.ReadBytes[0] == 0;

            Util.ToastResult(message.Event, success);
            Util.sendInfoLogMessage(message.Event+ " response: " + message.ReadBytes.BytesToHexString());

            if (success)
            {
                // On success the write request is rebuilt from the model's current bytes and its
                // CommandCRC is cached. The off-road request is chosen when dbKey contains
                // Text.OFFROAD. Edits made after sending but before this reply are therefore the
                // ones stored.
                RequestModel request = RequestHelper.CloneRequest(
                    (dbKey.Contains(Text.OFFROAD) ? Request.EggProtocolSettingsOffRoadWrite : Request.EggProtocolSettingsRoadWrite),
                    model.GetBytes());
                DBCache.SaveSettings(dbKey, request.CommandCRC);
            }
        }
    }
}
