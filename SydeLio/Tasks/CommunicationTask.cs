/*
 * Runs a polling loop that sends device requests over the Bluetooth messaging layer and decodes
 * some of the replies. Messenger handlers registered in SubscribeToMessages feed the loop: string
 * messages switch live polling and the connection gate on or off; RequestsBuffer messages queue
 * one-off or bulk batches or replace the live request; byte-array messages decode replies, cache
 * valid payloads in DBCache and, for controller reads, queue the live request again.
 * RunCommunication drains at most one item per interval in a fixed priority. The handlers write
 * the volatile flags and the live request, and the loop thread reads them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Messages;
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.DBCaches;
using static SydeLio.Utils.Enums;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using Xamarin.Essentials;

namespace SydeLio.Tasks;

public class CommunicationTask
    {
        private const string TAG = nameof(CommunicationTask);
        /// <summary>
        /// Static, so every instance writes the same flag: the constructor clears it and
        /// RunCommunication sets it once the loop starts.
        /// </summary>
        public static bool IsRunning;

        /// <summary>
        /// Each item is a batch whose Models are sent one by one, with each reply forwarded through
        /// SendResponseOnce.
        /// </summary>
        public BlockingCollection<RequestsBuffer> sendOnceBuffer;
        /// <summary>
        /// Each item is handed whole to RequestBulk, and its PostAction runs only after that call
        /// completes.
        /// </summary>
        private BlockingCollection<RequestsBuffer> SendBulkBuffer;

        internal MessagingBluetooth MessagingBt => MessagingBluetooth.Instance;

        private string DeviceName => MySettings.Default?.SelectedDevice?.DeviceName;

        /// <summary>
        /// Written from messenger callbacks and read by the loop on a thread-pool thread, hence
        /// volatile.
        /// </summary>
        private volatile bool processLive;
        /// <summary>
        /// Gate for the whole loop body: it is set only by BleConnectionReady and cleared by
        /// BleConnectionLost or DisconnectMessage.
        /// </summary>
        private volatile bool canCommunicate;

        /// <summary>
        /// A per-instance id added to log lines so output from separate instances can be told
        /// apart.
        /// </summary>
        private Guid TAG_ID = Guid.NewGuid();

        /// <summary>
        /// Request sent on each idle tick while processLive is set; it is replaced on
        /// StartProcessLive, the torque messages, BleConnectionReady and SendMessageLive.
        /// </summary>
        internal RequestModel liveReqest = RequestHelper.LiveRequest.Clone();

        /// <summary>
        /// Resets the shared IsRunning flag, creates both queues, and passes SubscribeToMessages to
        /// MessagingCenterHelper under TAG.
        /// </summary>
        public CommunicationTask()
        {
            IsRunning = false;
            sendOnceBuffer = new BlockingCollection<RequestsBuffer>();
            SendBulkBuffer = new BlockingCollection<RequestsBuffer>();

            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        /// <summary>
        /// Returns a fresh clone of the generic live request unless the selected device name is a
        /// BMS. In that case it sets the motor protocol to None as a side effect and returns
        /// BmsStatusMw without cloning it.
        /// </summary>
        private RequestModel GetLiveRequest()
        {
            var res = RequestHelper.LiveRequest.Clone();
            if (BtDeviceNames.IsBms(DeviceName))
            {
                MySettings.Default.MotorProtocol = MotorProtocol.None;
                res = Request.BmsStatusMw;
            }

            return res;
        }

        /// <summary>
        ///     Adds the requests that need to be made on connection
        /// </summary>
        public void AddInitialRequests()
        {
            Log.Debug(nameof(AddInitialRequests));

            // Uses Util.IsBMS, which is a different check from the device-name test in
            // GetLiveRequest; a BMS connection queues nothing here.
            if (Util.IsBMS)
            {
                return;
            }

            // Chooses which display-settings read to queue by asking whether the firmware supports
            // the named feature.
            var backlightRequest = FirmwareVersionUtils.IsFeatureCompatible("DisplaySettingsFirmware")
                ? Request.DisplaySettingsId29Read
                : Request.DisplaySettingsId05V01Read;
            // Each request is its own batch, so the loop sends one per tick in this order: app
            // identity, display identity, time, display settings, stats, then live. Six ticks pass
            // before live polling can start.
            sendOnceBuffer.Add(new RequestsBuffer(Util.GetAppIdentityWrite()));
            sendOnceBuffer.Add(new RequestsBuffer(Request.DisplayIdentityId12));
            sendOnceBuffer.Add(new RequestsBuffer(Util.GetDisplayTimeWrite()));
            sendOnceBuffer.Add(new RequestsBuffer(backlightRequest));
            sendOnceBuffer.Add(new RequestsBuffer(Request.DisplayStatsId0BAuto));
            sendOnceBuffer.Add(new RequestsBuffer(GetLiveRequest()));
        }

        /// <summary>
        ///     The loop will go through the sendOnceBuffer list in order.
        /// </summary>
        public async Task RunCommunication(CancellationToken token)
        {
            // The loop has no exit other than the cancellation throw, which ends the Task.Run body
            // and is rethrown to whoever awaits RunCommunication.
            await Task.Run(async () =>
            {
                Util.sendInfoLogMessage($"{TAG} Started RunCommunication {TAG_ID}");
                IsRunning = true;

                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        Log.Debug($"{TAG} Loop token cancellation {TAG_ID}");
                    }

                    token.ThrowIfCancellationRequested();

                    // While any condition fails, nothing is sent and queued work waits, but the
                    // delay still runs, so the loop keeps polling the conditions.
                    if (App.IsConnected && MessagingBt?.DataFeed != null && canCommunicate)
                    {
                        try
                        {
                            // Priority is one-off batches, then bulk batches, then the live
                            // request only when both queues are empty. Take is reached only after
                            // Count was above zero.
                            if (sendOnceBuffer.Count > 0)
                            {
                                // Every model in the taken batch is sent in turn, and each reply
                                // is awaited before the next request goes out.
                                foreach (var request in sendOnceBuffer.Take().Models)
                                {
                                    Log.Debug($"Send request once {request}");
                                    var result = await MessagingBt.Request(request);
                                    MessageService.SendLog(request, result, false, true);
                                    MessageService.SendResponseOnce(request, result);
                                }
                            }
                            else if (SendBulkBuffer.Count > 0)
                            {
                                var bulk = SendBulkBuffer.Take();
                                Log.Debug($"Send request bulk {bulk}");
                                await MessagingBt.RequestBulk(bulk);
                                // If RequestBulk throws, PostAction is skipped and the general
                                // catch below logs the error.
                                bulk?.PostAction?.Invoke(this, bulk);
                            }
                            else if (processLive)
                            {
                                // The live reply is only logged, not routed through
                                // SendResponseOnce.
                                var result = await MessagingBt.Request(liveReqest);
                                MessageService.SendLog(liveReqest, result, true, false);
                            }
                        }
                        catch (DataFeedNullException)
                        {
                            Log.Debug("DataFeed is null exception caught");
                        }
                        catch (Exception ex)
                        {
                            var loopError = $"{TAG}: LoopException {ex.Message}\n\n {ex.Data}\n {ex} {TAG_ID}";
                            Log.Debug(loopError);
                            Util.sendInfoLogMessage(loopError);
                        }
                    }

                    // The delay ignores the token, so cancellation is noticed at the next
                    // iteration, up to one interval later.
                    await Task.Delay(MySettings.COMMUNICATION_INTERVAL);
                }
            }, token);
            Log.Debug($"{TAG} main loop finish {TAG_ID}");
        }

        /// <summary>
        /// Drains both queues with non-blocking TryTake, discarding every pending batch.
        /// </summary>
        private void ClearBuffers()
        {
            while (sendOnceBuffer.TryTake(out _))
            {
            }

            while (SendBulkBuffer.TryTake(out _))
            {
            }
        }

        /// <summary>
        /// Parses from offset 0 and caches the raw bytes under dbKey only when the parse is valid.
        /// The result is returned even when invalid, or as null if parsing threw. In every case the
        /// live request is queued again afterwards.
        /// </summary>
        private AsiOneParameterExtractor ReadForwardAsi(ByteArrayEventMessage message, string dbKey,
            string infoLocalizedString)
        {
            AsiOneParameterExtractor res = null;
            try
            {
                res = new AsiOneParameterExtractor(message.ReadBytes, 0);
                if (res.IsValid)
                {
                    DBCache.SaveSettings(dbKey, message.ReadBytes);
                }
            }
            catch (Exception ex)
            {
                Util.sendInfoLogMessage($"{infoLocalizedString} - {ex.Message}");
            }

            MessageService.SendOnce(GetLiveRequest());
            return res;
        }

        /// <summary>
        ///     Update device details if they differ from stored value
        /// </summary>
        private void ReadDisplayIdentity(ByteArrayEventMessage message)
        {
            // Parses from offset 2. When the reported version number differs from the stored one,
            // it updates the selected device, saves auto-connect, writes the database, refreshes
            // the device names and broadcasts AutoConnectChanged. Any exception, including a
            // missing selected device, is only logged.
            try
            {
                DisplayIdentityExtractor displayIdentityExtractor =
                    new DisplayIdentityExtractor(message.ReadBytes, 2);
                if (displayIdentityExtractor.IsValid)
                {
                    DBCache.SaveSettings(DBKey.LAST_DISPLAY_IDENTITY, message.ReadBytes);
                    DisplayIdentityModel identity = displayIdentityExtractor.Extract;
                    Util.sendInfoLogMessage(
                        $@"DisplayIdentity firmware - old {MySettings.Default.SelectedDevice.FwVersion} - new {identity.VersionStr}, device={MySettings.Default.SelectedDevice.DeviceId}");
                    if (MySettings.Default.SelectedDevice.FwVersion != identity.VersionNumber)
                    {
                        MySettings.Default.SelectedDevice.FwVersion = identity.VersionNumber;
                        StoredSettings.SaveAutoConnect(MySettings.Default.SelectedDevice);
                        App.DB_Settings.UpdateDeviceFromIdentity(MySettings.Default.SelectedDevice);
                        MySettings.Default.DevicesName = App.DB_Settings?.GetDevicesNames();
                        WeakReferenceMessenger.Default.Send("AutoConnectChanged");
                    }
                }
            }
            catch (Exception e)
            {
                Util.sendInfoLogMessage($@"DisplayIdentityError - {e.Message}");
            }
        }

        /// <summary>
        /// A decode exception shows a toast and logs. A valid reply caches the raw bytes. Either
        /// way the live request is queued again.
        /// </summary>
        private void ReadBafangVersion(ByteArrayEventMessage message)
        {
            try
            {
                BafangMotorExtractor res = new BafangMotorExtractor(message.ReadBytes);
                if (res.IsValid)
                {
                    DBCache.SaveSettings(DBKey.BAFANG_VERSION, message.ReadBytes);
                }
            }
            catch (Exception e)
            {
                Util.ToastAlert(LocalizationResourceManager.Instance["ControllerVersionDecodeError"]);
                Util.sendInfoLogMessage($@"{LocalizationResourceManager.Instance["ControllerVersionDecodeError"]} - {e.Message}");
            }

            MessageService.SendOnce(GetLiveRequest());
        }

        private void SubscribeToMessages()
        {
            Util.sendInfoLogMessage($"{TAG} SubscribeToMessages started {TAG_ID}");
            // Each handler first runs a switch that only logs the known events, then a second
            // switch that acts on them.
            WeakReferenceMessenger.Default.Register<string>(this, (r, m) =>
            {
                switch (m)
                {
                    case "StartProcessLive" or "StopProcessLive" or "StartProcessTorqueLive" or "StopProcessTorqueLive"
                        or "BleConnectionReady" or "BleConnectionLost" or "DisconnectMessage":
                        Log.Debug($"{TAG} Received {m} message {TAG_ID}");
                        break;
                }

                switch (m)
                {
                    case "BleConnectionLost":
                        canCommunicate = false;
                        break;
                    // Rebuilding through GetLiveRequest replaces any torque request left from an
                    // earlier StartProcessTorqueLive.
                    case "StartProcessLive":
                        Util.sendInfoLogMessage($"Process live data changed from {processLive} to {true}");

                        liveReqest = GetLiveRequest();
                        processLive = true;
                        break;
                    case "StopProcessLive":
                        Util.sendInfoLogMessage($"Process live data changed from {processLive} to {false}");
                        processLive = false;
                        break;
                    case "StartProcessTorqueLive":
                        Util.sendInfoLogMessage($"Process torque live data changed from {processLive} to {true}");

                        liveReqest = Request.BafangTorqueLiveRead;
                        processLive = true;
                        break;
                    // Polling stops, but the torque request stays as the live request until a
                    // later start or ready message replaces it.
                    case "StopProcessTorqueLive":
                        Util.sendInfoLogMessage($"Process torque live data changed from {processLive} to {false}");
                        liveReqest = Request.BafangTorqueLiveRead;
                        processLive = false;
                        break;
                    // Order matters: stale work from a previous connection is dropped first, then
                    // the initial requests are queued, and the gate opens last so the loop resumes
                    // with the refilled queue.
                    case "BleConnectionReady":
                        ClearBuffers();
                        AddInitialRequests();
                        liveReqest = GetLiveRequest();
                        canCommunicate = true;
                        break;
                    // Like BleConnectionLost, this closes the gate without clearing the queues;
                    // the next BleConnectionReady clears them.
                    case "DisconnectMessage":
                        canCommunicate = false;
                        break;
                }
            });

            // None of the cases awaits anything, so every case finishes synchronously despite the
            // async lambda.
            WeakReferenceMessenger.Default.Register<ByteArrayEventMessage>(this, async (r, message) =>
            {
                switch (message.Event)
                {
                    case "BafangVersionRead" or "ForwardAsiVersionRead" or "ForwardAsiMaxCurrentRead"
                        or "ForwardAsiMaxVoltageRead" or "ForwardAsiRatedVoltageRead" or "ForwardAsiRatedRpmRead"
                        or "DisplayIdentity" or "BafangDisplaySettingsRead" or "BafangDisplayEPACRead":
                        Log.Debug(
                            $"{TAG} Received {message.Event} message with payload {Util.BytesToHexString(message.ReadBytes)} {TAG_ID}");
                        break;
                }

                switch (message.Event)
                {
                    case "BafangDisplayEPACRead":
                        BafangService.ReadBafangEpac(message);
                        break;
                    case "BafangDisplaySettingsRead":
                        BafangService.ReadBafangDisplaySettings(message);
                        break;
                    case "ForwardAsiVersionRead":
                        ReadForwardAsi(message, DBKey.ASI_FIRMWARE_VERSION,
                            Languages.AppResources.ControllerVersionDecodeError);
                        break;
                    case "ForwardAsiMaxCurrentRead":
                        ReadForwardAsi(message, DBKey.ASI_MAX_CURRENT,
                            Languages.AppResources.ControllerMaxCurrentDecodeError);
                        break;
                    case "ForwardAsiMaxVoltageRead":
                        ReadForwardAsi(message, DBKey.ASI_MAX_VOLTAGE,
                            Languages.AppResources.ControllerMaxVoltageDecodeError);
                        break;
                    case "ForwardAsiRatedVoltageRead":
                        ReadForwardAsi(message, DBKey.ASI_RATED_SYSTEM_VOLTAGE,
                            Languages.AppResources.ControllerRatedVoltageDecodeError);
                        break;
                    case "ForwardAsiRatedRpmRead":
                        // ReadForwardAsi returns null if parsing threw, in which case no lock
                        // warning is shown. The lock warning is shown only when the protocol is
                        // not SciBaf.
                        if (ReadForwardAsi(message, DBKey.ASI_RATED_RPM,
                            Languages.AppResources.ControllerRatedVoltageDecodeError)?.IsAsiLocked == AsiLockedStatus.Locked
                            && MySettings.Default.MotorProtocol != MotorProtocol.SciBaf
                           )
                            Util.ToastAlert(Languages.AppResources.ControllerASILockedError);
                        break;
                    case "DisplayIdentity":
                        ReadDisplayIdentity(message);
                        break;
                    case "BafangVersionRead":
                        ReadBafangVersion(message);
                        break;
                }
            });

            // Routes incoming batches to the loop's queues or to the live slot.
            WeakReferenceMessenger.Default.Register<RequestsBufferEventMessage>(this,
                (r, message) =>
                {
                    switch (message.Event)
                    {
                        case "SendMessageOnce" or "CommRestartDisplayBootloader" or "SendBulkMessagesOnce"
                            or "SendMessageLive":
                            Log.Debug(
                                $"{TAG} Received {message.Event} message with {message.Requests.Models.Count} requests {TAG_ID}");
                            break;
                    }

                    switch (message.Event)
                    {
                        case "SendMessageOnce":
                            sendOnceBuffer.Add(message.Requests);
                            break;
                        // Stops live polling and empties both queues, so this batch is the only
                        // pending work and goes out on the next tick.
                        case "CommRestartDisplayBootloader":
                            processLive = false;
                            ClearBuffers();
                            sendOnceBuffer.Add(message.Requests);
                            break;
                        case "SendBulkMessagesOnce":
                            SendBulkBuffer.Add(message.Requests);
                            break;
                        case "SendMessageLive":
                            // Only the first model is used. A null Models list falls back to the
                            // default live request.
                            liveReqest = message.Requests.Models?[0] ?? GetLiveRequest();
                            break;
                    }
                });
            Util.sendInfoLogMessage($"{TAG} SubscribeToMessages finish {TAG_ID}");
        }

        /// <summary>
        /// Undoes the registration made in the constructor, keyed by TAG and this instance.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenterHelper.Unsubscribe(TAG, this);
        }
    }
