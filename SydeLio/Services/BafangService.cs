/*
 * Moves Bafang settings between the display, the motor and local storage. Display replies are
 * parsed by BafangDisplaySettingsExtractor and saved per mode and profile, both into
 * MySettings.Default.BafangSettings and into the settings database. Writes to the display go the
 * other way, joining those stored profile bytes into one frame. Motor reads go out as one bulk
 * request whose post action saves each valid reply for both road and off-road, then pushes the
 * result to the display. A mode switch builds a bulk of pass-through writes for the target mode,
 * and PostBafangSwitch then sends the switch event and updates App.OffRoadMode.
 */
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.MessageExtractors;
using SydeLio.Messages;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Definitions;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Texts;
using SydeLio.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SydeLio.Services
{
    public static class BafangService
    {
        public const string TAG = "BafangService";

        /// <summary>
        /// Parses a display reply and, when it is valid, stores its road mode and then its off-road
        /// mode and broadcasts a success message. A save failure turns the result false and is
        /// logged. If road was saved before off-road threw, the road data stays stored. The toast
        /// runs on every path, including invalid input, and reports the final result.
        /// </summary>
        public static void ReadBafangDisplaySettings(ByteArrayEventMessage message)
        {
            var bafangDisplaySettings = new BafangDisplaySettingsExtractor(message.ReadBytes);
            var result = bafangDisplaySettings.IsValid;
            if (result)
            {
                try
                {
                    SaveMode(Text.ROAD, bafangDisplaySettings.Road);
                    SaveMode(Text.OFFROAD, bafangDisplaySettings.OffRoad);
                    WeakReferenceMessenger.Default.Send("BafangDisplaySettingsReadSuccess");
                }
                catch (Exception e)
                {
                    result = false;
                    Util.sendInfoLogMessage("Error Saving " + message.Event + ": " + e.Message);
                }
            }
            Util.ToastResult($"BafangDisplaySettingsRead", result);
        }

        /// <summary>
        /// Same flow as ReadBafangDisplaySettings, but stores only the EPAC mode from the parsed
        /// reply and uses its own success message and toast key.
        /// </summary>
        public static void ReadBafangEpac(ByteArrayEventMessage message)
        {
            var bafangDisplaySettings = new BafangDisplaySettingsExtractor(message.ReadBytes);
            var result = bafangDisplaySettings.IsValid;
            if (result)
            {
                try
                {
                    SaveMode(Text.EPAC, bafangDisplaySettings.EPAC);
                    WeakReferenceMessenger.Default.Send("BafangDisplayEPACReadSuccess");

                }
                catch (Exception e)
                {
                    result = false;
                    Util.sendInfoLogMessage($"Error Saving {message.Event}: {e.Message}");
                }
            }
            Util.ToastResult($"BafangDisplayEPACRead", result);
        }

        /// <summary>
        /// For each profile name in MySettings.BafangProfilesTexts, puts the mode's bytes for that
        /// profile into the in-memory settings and persists them under the id "Bafang" + modeText +
        /// profile, so each mode/profile pair gets its own database row. An exception from either
        /// step stops the loop and reaches the caller's catch block.
        /// </summary>
        private static void SaveMode(string modeText, BafangModeModel mode)
        {
            foreach (var profile in MySettings.BafangProfilesTexts)
            {
                MySettings.Default.BafangSettings[modeText][profile] = mode.GetProfile(profile);
                SettingsBytesDB settingsBytes = new SettingsBytesDB
                {
                    Id = "Bafang" + modeText + profile,
                    Value = mode.GetProfile(profile)
                };
                App.DB_Settings.SaveSettingBytes(settingsBytes);
            }
        }

        /// <summary>
        /// Builds a frame body by appending the stored bytes mode by mode and, within each mode,
        /// profile by profile in BafangProfilesTexts order. For modes ROAD and OFFROAD with
        /// profiles A and B, the result is ROAD-A, ROAD-B, OFFROAD-A, OFFROAD-B. Null or no modes
        /// give an empty array.
        /// </summary>
        public static byte[] GetBafangDisplaySettingsFrameData(params string[] modes)
        {
            var settings = new byte[] { };
            if (modes != null)
            {
                foreach (var mode in modes)
                {
                    foreach (var profile in MySettings.BafangProfilesTexts)
                    {
                        settings = new[] { settings, MySettings.Default.BafangSettings[mode][profile] }.ConcatArrays();
                    }
                }
            }
            return settings;
        }

        public static void WriteBafangDisplaySettings(byte[] frameData)
        {
            // The clone is built only to obtain the full command bytes, which are checked with the
            // same extractor used for display replies. The send below uses the template and
            // frameData, and happens only when that check passes.
            var request = Utils.RequestHelpers.RequestHelper.CloneRequest(Utils.Requests.Request.BafangDisplaySettingsId11Write, frameData, false);
            var valid = new BafangDisplaySettingsExtractor(request.CommandCRC).IsValid;
            if (valid)
            {
                Util.sendInfoLogMessage("Writing Bafang " + Text.ROAD + "/" + Text.OFFROAD + " settings to display");
                MessageService.SendOnce(Utils.Requests.Request.BafangDisplaySettingsId11Write, frameData);
            }
            else
            {
                Util.sendInfoLogMessage($"WriteBafangDisplaySettings not valid, {request.CommandCRC.HexStr()}");
            }
        }

        public static void WriteBafangSettingsModesToDisplay()
        {
            // Road and off-road are loaded together; only a zero result lets the combined frame be
            // built and sent, and any other count is logged instead.
            var settingsNotAvailable = Util.LoadBafangSettingsModes(Text.ROAD, Text.OFFROAD);
            if (settingsNotAvailable == 0)
            {
                WriteBafangDisplaySettings(GetBafangDisplaySettingsFrameData(Text.ROAD, Text.OFFROAD));
            }
            else
            {
                Util.sendInfoLogMessage(
                    "Impossible to write Bafang settings to display, " +
                    $"settingsNotAvailable={settingsNotAvailable}");
            }
        }

        /// <summary>
        /// One display payload holds basic, pedal and throttle blocks for both road and off-road,
        /// and each block is saved through its view model under the matching mode. An invalid
        /// payload is logged and nothing is saved.
        /// </summary>
        public static void UpdateCacheFromBafangDisplaySettings(byte[] bafangDisplaySettings)
        {
            var extractor = new BafangDisplaySettingsExtractor(bafangDisplaySettings);
            if (!extractor.IsValid)
            {
                Log.Debug($"UpdateCache for bafang display settings is not possible, extractor is not valid {extractor.Received.HexStr()}");
                return;
            }

            var viewModelRoadBasic = new BafangMotorBasicViewModel(extractor.Basic(Modes.Road));
            viewModelRoadBasic.SaveSettings(Text.ROAD);
            var viewModelOffRoadBasic = new BafangMotorBasicViewModel(extractor.Basic(Modes.OffRoad));
            viewModelOffRoadBasic.SaveSettings(Text.OFFROAD);

            var viewModelRoadPedal = new BafangMotorPedalViewModel(extractor.Pedal(Modes.Road));
            viewModelRoadPedal.SaveSettings(Text.ROAD);
            var viewModelOffRoadPedal = new BafangMotorPedalViewModel(extractor.Pedal(Modes.OffRoad));
            viewModelOffRoadPedal.SaveSettings(Text.OFFROAD);

            var viewModelRoadThrottle = new BafangMotorThrottleViewModel(extractor.Throttle(Modes.Road));
            viewModelRoadThrottle.SaveSettings(Text.ROAD);
            var viewModelOffRoadThrottle = new BafangMotorThrottleViewModel(extractor.Throttle(Modes.OffRoad));
            viewModelOffRoadThrottle.SaveSettings(Text.OFFROAD);
        }

        /// <summary>
        /// Post action for the bulk motor read. Each reply is routed by its MessageType. Basic,
        /// pedal and throttle data are saved identically to road and off-road, since the motor
        /// reply has one set of each. Torque bytes are cached raw under DBKey.BAFANG_TORQUE.
        /// Invalid replies are logged and skipped, and unknown types are ignored.
        /// </summary>
        public static void InitializeBafangMotorPostAction(Tasks.CommunicationTask task, RequestsBuffer buffer)
        {
            Log.Debug("Starting InitializeBafangMotorPostAction");
            foreach (var requestModel in buffer.Models)
            {
                var received = requestModel.Result.ReceiveBytes;
                if (requestModel.MessageType == "BafangBasicRead")
                {
                    BafangMotorExtractor basic = new BafangMotorExtractor(received);
                    Log.Debug(
                        $"{requestModel.MessageType} {Util.OperationString(basic.IsValid)} " +
                        $"{received.HexStr()}");
                    if (basic.IsValid)
                    {
                        var viewModel = new BafangMotorBasicViewModel(basic);
                        viewModel.SaveSettings(Text.ROAD);
                        viewModel.SaveSettings(Text.OFFROAD);
                    }
                }
                else if (requestModel.MessageType == "BafangPedalRead")
                {
                    BafangMotorExtractor pedal = new BafangMotorExtractor(received);
                    Log.Debug($"{requestModel.MessageType} {Util.OperationString(pedal.IsValid)} " +
                        $"{received.HexStr()}");
                    if (pedal.IsValid)
                    {
                        var viewModel = new BafangMotorPedalViewModel(pedal);
                        viewModel.SaveSettings(Text.ROAD);
                        viewModel.SaveSettings(Text.OFFROAD);
                    }
                }
                else if (requestModel.MessageType == "BafangThrottleRead")
                {
                    BafangMotorExtractor throttle = new BafangMotorExtractor(received);
                    Log.Debug($"{requestModel.MessageType} {Util.OperationString(throttle.IsValid)} " +
                        $"{received.HexStr()}");
                    if (throttle.IsValid)
                    {
                        var viewModel = new BafangMotorThrottleViewModel(throttle);
                        viewModel.SaveSettings(Text.ROAD);
                        viewModel.SaveSettings(Text.OFFROAD);
                    }
                }
                else if (requestModel.MessageType == "BafangTorqueRead")
                {
                    BafangMotorExtractor torque = new BafangMotorExtractor(received);
                    Log.Debug($"{requestModel.MessageType} {Util.OperationString(torque.IsValid)} " +
                        $"{received.HexStr()}");
                    if (torque.IsValid)
                    {
                        DBCache.SaveSettings(DBKey.BAFANG_TORQUE, received);
                    }
                }
            }
            // Runs once after the loop, whether or not any reply was valid; it sends to the
            // display only if the stored road and off-road modes load.
            BafangService.WriteBafangSettingsModesToDisplay();
        }

        /// <summary>
        /// Uses InitializeBafangMotorPostAction as the completion step, so the read finishes with
        /// an attempt to write road and off-road settings to the display.
        /// </summary>
        public static void InitializeBafangFromMotor(bool includeTorque = false)
        {
            ReadBafangMotorSettings(InitializeBafangMotorPostAction, includeTorque);
        }

        /// <summary>
        /// Sends the basic, pedal and throttle reads as one bulk request, adding the torque
        /// settings read when includeTorque is true. postAction is attached as the buffer's
        /// PostAction.
        /// </summary>
        public static void ReadBafangMotorSettings(Action<Tasks.CommunicationTask, RequestsBuffer> postAction, bool includeTorque=false)
        {
            List<RequestModel> requestModels = new List<RequestModel>
            {
                Utils.Requests.Request.BafangRequestsRead["Basic"].Clone(),
                Utils.Requests.Request.BafangRequestsRead["Pedal"].Clone(),
                Utils.Requests.Request.BafangRequestsRead["Throttle"].Clone()
            };
            // The torque read is appended last, so it follows the other three in the buffer's
            // model order.
            if (includeTorque)
            {
                requestModels.Add(Utils.Requests.Request.BafangRequestsRead["TorqueSettings"].Clone());
            }
            MessageService.SendBulkOnce(new RequestsBuffer
            {
                Models = requestModels,
                LoadingMessage = "Read Bafang motor settings...",
                PostAction = postAction
            });
        }

        public static void WriteBafangEPACSettingsToDisplay()
        {
            // Sends the EPAC profiles as one frame only when LoadBafangSettingsModes returns zero
            // for EPAC; otherwise it logs the count.
            var settingsNotAvailable = Util.LoadBafangSettingsModes(Text.EPAC);
            if (settingsNotAvailable == 0)
            {
                Util.sendInfoLogMessage("Writing Bafang " + Text.EPAC + " settings to display");
                MessageService.SendOnce(Utils.Requests.Request.BafangDisplayEpacId27Write, GetBafangDisplaySettingsFrameData(Text.EPAC));
            }
            else
            {
                Util.sendInfoLogMessage(
                    "Impossible to write Bafang settings to display, " +
                    $"settingsNotAvailable={settingsNotAvailable}");
            }
        }

        /// <summary>
        /// Builds, but does not send, a bulk write for road or off-road. There is one pass-through
        /// frame per stored profile, each expecting the ack listed for that profile key in
        /// BafangDefinitions.SettingsValidAcks. Returns null when the mode's settings cannot be
        /// loaded, so callers must check before sending.
        /// </summary>
        public static RequestsBuffer GetBafangSwitch(bool isOffRoad)
        {
            var modeText = isOffRoad ? Text.OFFROAD : Text.ROAD;
            var settingsNotAvailable = Util.LoadBafangSettingsModes(modeText);
            if (settingsNotAvailable != 0)
            {
                Util.sendInfoLogMessage($"Impossible to write Bafang {modeText} settings to display, " +
                        $"settingsNotAvailable={settingsNotAvailable}");
                return null;
            }

            var requestsBuffer = new RequestsBuffer();
            requestsBuffer.MessageType = "BafangSwitchModeBulkWrite";
            requestsBuffer.LoadingMessage = "Switching to " + modeText + " ...";
            requestsBuffer.PostAction = PostBafangSwitch;
            foreach (var profile in MySettings.Default.BafangSettings[modeText])
            {
                var passThroughFrame = Utils.FrameHelpers.FrameHelper.GetPassThroughFrame(profile.Value);
                RequestModel requestModel = new RequestModel
                {
                    Command = passThroughFrame,
                    ResponseOk = BafangDefinitions.SettingsValidAcks[profile.Key],
                    MessageType = profile.Key,
                    ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT
                };
                requestsBuffer.Models.Add(requestModel);
            }
            return requestsBuffer;
        }
        
        /// <summary>
        /// Completion step of the switch bulk. The target is taken as the opposite of the current
        /// App.OffRoadMode, not read from the buffer. After all writes complete, it sends the live
        /// request, queues a mode-switch event, and only then flips App.OffRoadMode on the main
        /// thread. If the bulk did not complete, the mode is left unchanged and an error message
        /// and toast are raised.
        /// </summary>
        private static async void PostBafangSwitch(Tasks.CommunicationTask task, RequestsBuffer requests)
        {
            bool isWriteOffRoad = !App.OffRoadMode;
            string newModeText = isWriteOffRoad ? Text.OFFROAD : Text.ROAD;
            if (requests.IsCompleted)
            {
                await task.MessagingBt.Request(task.liveReqest);
                var eventByte = isWriteOffRoad ? (byte)1: (byte)0;

                RequestModel switchMode;
                // Firmware with the AppEventsFirmware feature gets the event payload {target, 1},
                // where target is 1 for off-road and 0 for road. Other firmware gets the mode
                // through an AppStatusModel request instead.
                if (FirmwareVersionUtils.IsFeatureCompatible("AppEventsFirmware"))
                {
                    switchMode = Utils.RequestHelpers.RequestHelper.CloneRequest(Utils.Requests.Request.AppEventSwitchMode, new byte[] { eventByte, 1 }, false);
                }
                else
                {
                    var model = new AppStatusModel
                    {
                        RoadMode = (byte)(isWriteOffRoad ? 1 : 0),
                        MessageType = "AppEventSwitchMode"
                    };
                    switchMode = model.RequestModel;
                }
                // The switch event is queued with the live request in the task's send-once buffer
                // rather than sent here.
                task.sendOnceBuffer.Add(new RequestsBuffer(task.liveReqest, switchMode));
                // The mode flag, success message and toast are posted to the main thread together,
                // so the UI sees the new mode and the notification at once.
                Device.BeginInvokeOnMainThread(() => {
                    Util.sendInfoLogMessage($"SendingSuccessfull switch message {newModeText}={isWriteOffRoad}");
                    App.OffRoadMode = isWriteOffRoad;
                    WeakReferenceMessenger.Default.Send("SwitchModeSucessfully");
                    Util.Toast($"Switch to {newModeText} successfully");
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => {
                    WeakReferenceMessenger.Default.Send("SwitchModeError");
                    Util.Toast("SwitchModeError", 2500, true);
                });
            }
        }
    }
}
