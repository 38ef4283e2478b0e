/*
 * Manages one Bluetooth LE link to a stored device and the request/reply traffic over it, through
 * a single lazily created shared instance. ConnectWithTimeOut races Connect against an overall
 * deadline. Connect retries the adapter connection, picks the service and the write and read
 * characteristics by device name, and starts a DataFeeder on the read characteristic. Request
 * clears the feeder's buffer, writes the command in MTU-sized chunks through Send, then collects
 * the reply from the feeder; RequestBulk repeats Request per command with retries. Disconnect
 * clears the characteristics and the feeder, so Request throws until Connect succeeds again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.Models;
using SydeLio.Utils;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;

namespace SydeLio.Services
{
    public class MessagingBluetooth
    {
        const string TAG = nameof(MessagingBluetooth);
        static MessagingBluetooth _instance;
        /// <summary>
        /// Creates the instance on first access and returns that same object afterwards; the
        /// constructor is private, so this is the only way to obtain one.
        /// </summary>
        public static MessagingBluetooth Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MessagingBluetooth();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Random per instance and appended to log lines so that entries from this object can be
        /// told apart.
        /// </summary>
        Guid TAG_ID = Guid.NewGuid();

        DeviceDB DeviceToConnect;
        /// <summary>
        /// Set by Connect and cleared by Disconnect; Request checks it before touching the link.
        /// </summary>
        public DataFeeder DataFeed;
        private ICharacteristic ReadCharacteristic;
        private ICharacteristic WriteCharacteristic;
        private MessagingBluetooth()
        {
        }

        /// <summary>
        /// Returns true only when Connect reports success before the overall deadline. An alert is
        /// shown on every false result.
        /// </summary>
        public async Task<bool> ConnectWithTimeOut(DeviceDB deviceToConnect, int timeout_ms = 1000 * 5, int maxRetries = 3)
        {
            DeviceToConnect = deviceToConnect;

            // Skipped when the trip database is not available.
            App.DB_Trips?.InsertDevice(DeviceToConnect);

            try
            {
                {
                    var longTask = Connect(maxRetries, timeout_ms);
                    // The deadline covers all attempts: with the defaults it is 5000 * 3 + 1 =
                    // 15001 ms. If the delay wins, false is returned without waiting for Connect
                    // to finish.
                    if (await Task.WhenAny(longTask, Task.Delay((timeout_ms * maxRetries) + 1)) == longTask)
                    {
                        // Safe to read Result here because WhenAny has shown the task is complete.
                        if (!longTask.Result)
                        {
                            Log.Debug($"Connection failed after {maxRetries} attempts");
                            AlertConnectionImpossible();
                            return false;
                        }
                    }
                    else
                    {
                        Log.Debug($"Connection failed after timout {timeout_ms}");
                        AlertConnectionImpossible();
                        return false;
                    }
                    Util.sendInfoLogMessage($"Connecting completed successfully");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Connection failed with exception " + ex.Message);
                AlertConnectionImpossible();
                return false;
            }
        }

        /// <summary>
        /// Logs the localized message and shows it in a modal alert with localized title and
        /// button.
        /// </summary>
        internal void AlertConnectionImpossible()
        {
            var message = LocalizationResourceManager.Instance["ConnectionImpossible"];

            Util.sendInfoLogMessage(message);

            UserDialogs.Instance.Alert(
                message,
                LocalizationResourceManager.Instance["PopupErrorTitle"],
                LocalizationResourceManager.Instance["PopupOkAction"]);
        }


        /// <summary>
        /// Drops any previous link first, then tries up to maxRetries times, stopping at the first
        /// attempt that completes without an exception. Each attempt gets its own cancellation
        /// timeout of timeout_ms.
        /// </summary>
        public async Task<bool> Connect(int maxRetries, int timeout_ms)
        {
            await Disconnect("before connection");

            Log.Debug($"{TAG} Connecting {TAG_ID}");

            IUserDialogs Dialogs = UserDialogs.Instance;
            var isConnected = false;
            for (int tries = 1; !isConnected && tries <= maxRetries; ++tries)
            {
                Log.Debug($"{TAG} ShowLoading to {DeviceToConnect.DeviceName}, {tries}, {TAG_ID}");
                // Dialog calls are marshalled to the UI thread because this method may run on a
                // background thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dialogs.ShowLoading(Languages.AppResources.ConnectingTo + " " + DeviceToConnect.DeviceName);
                });


                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                try
                {
                    CancellationTokenSource tokenSource2 = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout_ms));
                    Util.sendInfoLogMessage($"{TAG} Connecting attempt={tries} to {DeviceToConnect},  {TAG_ID}");

                    // In Plugin.BLE these arguments are autoConnect = false and forceBleTransport
                    // = true.
                    var connectParameters = new ConnectParameters(false, true);

                    Log.Debug($"{TAG} Connecting now with adapter {CrossBluetoothLE.Current.Adapter}, {sw.Elapsed.Seconds}s {TAG_ID}");

                    // DeviceId is parsed as a Guid; a malformed id throws and is handled by the
                    // general catch below like any other failed attempt.
                    var deviceConnected = (await CrossBluetoothLE.Current.Adapter.ConnectToKnownDeviceAsync(new Guid(DeviceToConnect.DeviceId), connectParameters, tokenSource2.Token));
                    if (deviceConnected != null)
                    {

                        Log.Debug($"{TAG} Connected to {deviceConnected} {TAG_ID}");

                        var deviceName = deviceConnected.Name;
                        // The stored name is preferred when the advertised name differs, because
                        // the UUID lookup below is keyed by name.
                        if (deviceConnected.Name != DeviceToConnect.DeviceName)
                        {
                            deviceName = DeviceToConnect.DeviceName;
                        }
                        var btDescriptor = BtDeviceNames.GetUUIDs(deviceName ?? "");

                        Log.Debug($"Getting services on {deviceConnected} usind descriptors {btDescriptor}");
                        // Enumerated only for logging; the service actually used is fetched by
                        // UUID on the next step.
                        var servis = await deviceConnected.GetServicesAsync();
                        foreach (var serv in servis)
                        {
                            Log.Debug($"ConnectedDeviceName={deviceConnected.Name} Service, {serv.Name} - {serv.Id} {serv}");
                        }

                        var service = await deviceConnected.GetServiceAsync(Guid.Parse(btDescriptor.ServiceUUID));
                        if (service == null)
                        {
                            Util.ToastAlert("Service not available for " + deviceName);
                        }

                        Log.Debug($"{TAG} Fetching characteristics from service {service} {TAG_ID}");

                        WriteCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(btDescriptor.CharacteristicWriteUUID));
                        // Commands are written without waiting for a per-write acknowledgement;
                        // Send applies its own 1 s wait per chunk.
                        WriteCharacteristic.WriteType = CharacteristicWriteType.WithoutResponse;


                        ReadCharacteristic = await service.GetCharacteristicAsync(Guid.Parse(btDescriptor.CharacteristicReadUUID));

                        // The feeder reads incoming data from the read characteristic; updates
                        // must be started before any Request can receive a reply.
                        DataFeed = new DataFeeder(ReadCharacteristic);
                        await DataFeed.StartUpdates();

                        // Remembers this device for automatic reconnection and notifies listeners
                        // through the messenger.
                        StoredSettings.SaveAutoConnect(DeviceToConnect);

                        WeakReferenceMessenger.Default.Send("AutoConnectChanged");
                    }

                    //i want to exit the loop so...
                    isConnected = true;
                }
                catch (Plugin.BLE.Abstractions.Exceptions.DeviceConnectionException es)
                {
                    Util.sendInfoLogMessage($"{TAG} Connecting DeviceConnectionException: {es.Message}, {es.DeviceId}, {sw.Elapsed.Seconds}s, {es}, {TAG_ID}");

                    // Each failed attempt tears down partial state before the loop tries again.
                    await Disconnect(es.Message);
                }
                catch (Exception ex)
                {
                    Util.sendInfoLogMessage($"{TAG} Connecting exception: {ex.Message}, {sw.Elapsed.Seconds}s, {ex}, {TAG_ID}");

                    await Disconnect(ex.Message);
                }
                Log.Debug($"{TAG} Hide loading atempt={tries}, {sw.Elapsed.Seconds}s, {TAG_ID}");

                // The loading dialog shown at the top of the attempt is hidden whether the attempt
                // succeeded or not.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dialogs.HideLoading();
                });
            }

            return isConnected;
        }

        /// <summary>
        /// Always resets the characteristics and the feeder, even when no device is connected.
        /// </summary>
        public async Task Disconnect(string logString)
        {
            Log.Debug($"{TAG} Disconnecting {logString} {TAG_ID}");
            if (Util.IsConnected)
            {
                // Stopping updates and disconnecting have separate try blocks, so a failure in the
                // first does not skip the second.
                try
                {
                    Log.Debug($"{TAG} Stoping DataFeed updates {TAG_ID}");
                    await DataFeed.StopUpdates();
                }
                catch (Exception ex)
                {
                    Log.Debug("MessagingBluetooth Stop updates exception " + ex.StackTrace);
                }
                try
                {
                    Log.Debug($"{TAG} Disconnecting device {Util.ConnectedSydeLio}");
                    await CrossBluetoothLE.Current.Adapter?.DisconnectDeviceAsync(Util.ConnectedSydeLio);
                }
                catch (Exception ex)
                {
                    Log.Debug("MessagingBluetooth Disconnect exception " + ex.StackTrace);
                }
            }
            ReadCharacteristic = null;
            WriteCharacteristic = null;
            DataFeed = null;

            Util.sendInfoLogMessage($"{TAG} Disconnected {TAG_ID}");
        }

        /// <summary>
        /// For each command, calls Request up to RetriesNumber times and stops at the first reply
        /// the helper accepts for the buffer's message type. Example: three commands, RetriesNumber
        /// 2, StopAfterFirstError set; if the second command fails both tries, the third is never
        /// sent and one completion is counted. With RetriesNumber 0 no command is sent.
        /// </summary>
        public async Task RequestBulk(RequestsBuffer reqBuffer)
        {
            List<RequestModel> commands = reqBuffer.Models;
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            if (reqBuffer.ShowLoading)
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(reqBuffer.LoadingMessage);
            }

            try
            {
                foreach (var request in commands)
                {
                    bool isWriteOneOk = false;
                    for (int i = 0; i < reqBuffer.RetriesNumber; ++i)
                    {
                        Log.Debug($"Request bulk try {i}");
                        request.Result = await Request(request);

                        // Every attempt is logged, including rejected ones.
                        MessageService.SendLog(request, request.Result);

                        if (Utils.RequestHelpers.RequestHelper.IsValidOneRequestBulk(request, request.Result, reqBuffer.MessageType))
                        {
                            reqBuffer.IncreaseCompletedRequests();
                            isWriteOneOk = true;
                            break;
                        }
                    }

                    if (!isWriteOneOk && reqBuffer.StopAfterFirstError) { break; };
                }
            }
            finally
            {
                if (reqBuffer.ShowLoading)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
            }

            stopwatch.Stop();
            Log.Debug($"Requesting bulk finished, {reqBuffer.HowManyCompleted}, isCompleted={reqBuffer.IsCompleted}, elapsed time is {stopwatch.Elapsed}");
        }

        /// <summary>
        /// Requires a connected feeder. Leftover bytes are taken out of the feeder before sending,
        /// so they are not mixed into this reply, and are returned in ResidualBuffer.
        /// </summary>
        public async Task<RequestResult> Request(RequestModel command)
        {
            if (DataFeed == null)
            {
                Log.Debug($"DataFeed is null");
                throw new DataFeedNullException();
            }

            RequestResult result = new RequestResult();
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            var residualBuffer = DataFeed?.ClearBuffer();
            result.ResidualBuffer = residualBuffer;

            if (await Send(command))
            {
                // Commands with a dynamic length let the feeder decide how many bytes to wait for;
                // otherwise a fixed ReceiveLength is read within ReceiveTimeout.
                if (command.DynamicLength != null)
                {
                    result.ReceiveBytes = await DataFeed?.GetBytesAsync(command);
                }
                else
                {
                    result.ReceiveBytes = await DataFeed?.GetBytesAsync(rxLength: command.ReceiveLength, command.ReceiveTimeout);
                }
            }
            else
            {
                // An unsent command yields an empty reply rather than null, so callers can read
                // its Length.
                result.ReceiveBytes = new byte[] { };
            }

            // Despite its name this value is treated as milliseconds, both for the TimeSpan and in
            // the timeout comparisons.
            long ReceiveTimeSec = DataFeed?.ReadTime ?? 0;

            stopWatch.Stop();

            result.ElapsedTime = stopWatch.ElapsedMilliseconds;
            result.ElapsedReadTime = ReceiveTimeSec;

            var ts = TimeSpan.FromMilliseconds(ReceiveTimeSec);
            // Seconds and tenths, for example 2350 ms becomes "02.3".
            var elapsedTime = ts.ToString(@"ss\.f");
            // The timeout is logged only for commands that actually set a timeout, and
            // additionally shown as a toast when the command uses the settings receive timeout.
            if ((ReceiveTimeSec >= command.ReceiveTimeout) && (command.ReceiveTimeout > MySettings.COMMUNICATION_NO_TIMEOUT))
            {
                Util.sendInfoLogMessage($"{command.MessageType} timeout {elapsedTime}s [{result.ReceiveBytes.Length}]");
            }
            if ((ReceiveTimeSec >= command.ReceiveTimeout) && (command.ReceiveTimeout == MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT))
            {
                Util.Toast($"{command.MessageType} timeout {elapsedTime}s [{result.ReceiveBytes.Length}]");
            }
            return result;
        }

        /// <summary>
        /// Basic function to send commands
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<bool> Send(RequestModel request)
        {
            // Splits the command with its CRC into chunks of at most BLE_MTU bytes. Example with a
            // 20-byte MTU: a 50-byte command goes out as chunks of 20, 20 and 10 bytes.
            var command = request.CommandCRC;

            bool isAllSent = true;
            for (int i = 0; i < command.Length; i += MySettings.BLE_MTU)
            {
                int mtu = Math.Min(command.Length - i, MySettings.BLE_MTU);
                var data = new byte[mtu];
                Buffer.BlockCopy(command, i, data, 0, Math.Min(MySettings.BLE_MTU, mtu));
                try
                {
                    // A chunk is only written when the characteristic reports it can be written
                    // to.
                    if (WriteCharacteristic.CanWrite)
                    {
                        var longTask = WriteCharacteristic.WriteAsync(data);
                        // Each chunk is given 1000 ms; if it is not done by then, the remaining
                        // chunks are not sent.
                        if (await Task.WhenAny(longTask, Task.Delay(1000)) == longTask)
                        {
                            // task completed within timeout
                        }
                        else
                        {
                            Log.Debug("WriteAsync Timout");

                            // timeout logic
                            break;
                        }
                    }
                }
                catch (Exception nullException)
                {
                    Util.sendInfoLogMessage("WriteAsync exception , " + nullException.Message + ", " + nullException.StackTrace);
                    isAllSent = false;
                    break;
                }
            }

            return isAllSent;
        }
    }
}
