/*
 * Routes BLE traffic through the CommunityToolkit WeakReferenceMessenger. The Send methods queue
 * work to the Xamarin.Forms main thread and wrap requests in a RequestsBufferEventMessage for
 * whichever receiver performs the send. SendResponseOnce forwards raw reply bytes, keyed by
 * message type, once their length matches. SendLog builds a hex LogMessage and feeds timing data
 * and decoded live data to the shared BLELogger. It also broadcasts typed messages for vehicle
 * status, Bafang torque and BMS frames.
 */
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.ViewModels;
using System;

namespace SydeLio.Services
{
	public static class MessageService
	{
        // Do some logging stuff
        public static BLEMessageLoggingViewModel BLELogger
        {
            // The field initializer already creates the logger, so this null check is a fallback;
            // every caller shares the one static instance.
            get
            {
                if (_blelogger == null)
                {
                    _blelogger = new BLEMessageLoggingViewModel();
                }
                return _blelogger;
            }
        }

        private static BLEMessageLoggingViewModel _blelogger = new BLEMessageLoggingViewModel();
        public static void SendBulkOnce(RequestsBuffer requestsBuffer)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // The check runs on the main thread; when not connected, a toast is shown and the
                // buffer is dropped.
                if (!Util.IsConnected)
                {
                    Util.Toast(LocalizationResourceManager.Instance["ToastConnectFirstError"], 2500);
                    return;
                }
                CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<RequestsBufferEventMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default,
                    new RequestsBufferEventMessage("SendBulkMessagesOnce", requestsBuffer));
            });
        }

        public static void SendOnce(params RequestModel[] requests)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Unlike SendBulkOnce, a missing connection only shows the toast; the request is
                // still posted.
                if (!Util.IsConnected)
                {
                    Util.Toast(LocalizationResourceManager.Instance["ToastConnectFirstError"], 2500);
                }
                CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<RequestsBufferEventMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default,
                    new RequestsBufferEventMessage("SendMessageOnce", new RequestsBuffer(requests)));
            });
        }
        public static void SendOnce(RequestModel requestModel, byte[] frameData)
        {
            // Sends a copy of the request that carries frameData, logging its type and CommandCRC
            // bytes as hex before posting.
            var cloned = Utils.RequestHelpers.RequestHelper.CloneRequest(requestModel, frameData);
            Util.sendInfoLogMessage(cloned.MessageType + ": " + Util.BytesToHexString(cloned.CommandCRC));
            SendOnce(cloned);
        }

        public static void SendAsssitLevel(int? assist, string eventType = "ChangeAssist")
        {
            // A null level sends nothing. The value is cast to byte without a check, so 257 would
            // become 1.
            if (assist == null) return;
            var status = new AppStatusModel()
            {
                AssistLevel = (byte)assist,
                MessageType = "ChangeAssist"
            };
            MessageService.SendOnce(status.RequestModel);
        }

        /// <summary>
        /// To be used on time critical operations, like LiveData returning, so avoid costly operations.
        /// </summary>
        public static void SendResponseOnce(RequestModel command, RequestResult result)
        {
            // The expected length comes from DynamicLength when the command defines one, otherwise
            // from ReceiveLength. A reply of any other length, such as 19 bytes when 20 are
            // expected, is dropped with no notice.
            int needed_bytes = command.DynamicLength != null ? command.DynamicLength(result.ReceiveBytes) : command.ReceiveLength;
            if (result.ReceiveBytes.Length == needed_bytes)
            {
                // The length check runs on the calling thread; only the posting is queued to the
                // main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<ByteArrayEventMessage>(
                        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default,
                        new ByteArrayEventMessage(command.MessageType, result.ReceiveBytes));
                });
            }
        }

        public static void SendLog(RequestModel request, RequestResult result, bool live = false, bool doLog = true)
        {
            var writeBytes = request.CommandCRC;
            var msg = new LogMessage()
            {
                MessageType = request.MessageType,
                WriteStr = writeBytes.HexStr(),
                ReadStr = result.ReceiveBytes.HexStr(),
                WriteLength = writeBytes.Length,
                ReadLength = result.ReceiveBytes.Length,
                TimeTotal = result.ElapsedTime.ToString(),
                TimeRead = result.ElapsedReadTime.ToString(),
                ResidualCount = result.ResidualBuffer.Length,
                ResidualBufferStr = result.ResidualBuffer.HexStr(),
                Type = live ? "LiveData" : "OnceData",
            };

            // doLog only controls debug output; whether the LogMessage is broadcast is decided at
            // the end.
            if (doLog)
            {
                Log.Debug(msg.Message ?? "");
            }

            if (live)
            {
                if (request.MessageType == "VehStatusV01" || request.MessageType == "VehStatusV04")
                {
                    // A read time at or past a positive timeout counts as a timeout. With a
                    // timeout of 0 or less, every reply is recorded as a round-trip time.
                    if (result.ElapsedReadTime >= request.ReceiveTimeout && request.ReceiveTimeout > 0)
                    {
                        BLELogger.AddTimeout();
                    }
                    else
                    {
                        BLELogger.AddRTT(result.ElapsedReadTime, result.ElapsedTime);
                    }
                    if (result.ReceiveBytes.Length == request.ReceiveLength)
                    {
                        var msgExtractor = new LiveVehicleStatusExtractor(result.ReceiveBytes, 2);
                        // V04 frames are decoded with ExtractV04 and V01 frames with Extract. A
                        // full-length frame that fails IsValid is reported as the string message
                        // "LiveDataWrongCRC" instead.
                        if (msgExtractor.IsValid)
                        {
                            var msgLive = new LiveVehicleStatusMessage(request.MessageType == "VehStatusV04" ? msgExtractor.ExtractV04 : msgExtractor.Extract);
                            // The decoded values are attached to BLELogger's most recent packet
                            // before the broadcast.
                            BLELogger.AddLiveDataToLastPacket(msgLive.Data);
                            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<LiveVehicleStatusMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, msgLive);
                        }
                        else
                        {
                            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<string>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, "LiveDataWrongCRC");
                        }

                    }
                }
                else if (request.MessageType == "BafangTorqueLiveRead")
                {
                    if (result.ReceiveBytes.Length == request.ReceiveLength)
                    {
                        var bafangTorqueLive = new BafangMotorExtractor(result.ReceiveBytes);
                        if (bafangTorqueLive.IsValid)
                        {
                            var torqueData = bafangTorqueLive.TorqueLive;
                            // Maps torque readings onto the generic live-status model: millivolts
                            // become volts via UnitsModel.mVtoV, and HumanPower is placed in
                            // Current, so generic receivers see torque data in those fields.
                            var msgLiveData = new LiveVehicleStatusModel()
                            {
                                Voltage = (float)torqueData.TorqueVoltagemV * UnitsModel.mVtoV,
                                HumanTorque = (int)torqueData.TorqueKg,
                                Current = torqueData.HumanPower,
                                PedalCadence = torqueData.PedalCadenceRpm
                            };
                            // Two messages go out: the raw extractor, and the mapped model for
                            // LiveVehicleStatusMessage receivers.
                            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<BafangTorqueLiveMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new BafangTorqueLiveMessage(bafangTorqueLive));
                            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<LiveVehicleStatusMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new LiveVehicleStatusMessage(msgLiveData));
                        }
                    }

                }
                else if (live && request.MessageType == "BMSStatusMW")
                {
                    // The expected size is worked out as in SendResponseOnce, because BMS replies
                    // may define a DynamicLength.
                    int needed_bytes = request.DynamicLength != null ? request.DynamicLength(result.ReceiveBytes) : request.ReceiveLength;
                    if (result.ReceiveBytes.Length == needed_bytes)
                    {
                        var bmsMwExtractor = new LiveBmsStatusMwExtractor(result.ReceiveBytes, 4);
                        // Only frames with CommandCode 0x00 that also pass IsValid are broadcast.
                        if (bmsMwExtractor.CommandCode == 0x00 && bmsMwExtractor.IsValid)
                        {
                            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<LiveBmsStatusMwMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, new LiveBmsStatusMwMessage(bmsMwExtractor));
                        }
                    }
                }
            }

            // Both operands are bool, so & gives the same result as &&. Live entries are posted
            // only when ShowLiveLog is on; once-data entries are always posted.
            if (!MySettings.Default.ShowLiveLog & live)
            {
                return;
            }
            // This is posted on the caller's thread, unlike the Send methods above, which queue to
            // the main thread.
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Send<LogMessage>(CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default, msg);
        }
    }
}
