/*
 * Drives the Bluetooth link to the selected device from a polling loop: an optional one-time
 * startup connection, manual connection requests and timed background reconnection attempts.
 * String messages received through WeakReferenceMessenger mostly just set flags, and the loop acts
 * on those flags every 300 ms on a background thread. Results go back out as string messages.
 * After a successful MakeConnection, the first-connection signals wait until TripManagerTask and
 * CommunicationTask both report they are running. The loop has no exit except cancellation of its
 * token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using SydeLio.IPermissions;
using SydeLio.Models;
using SydeLio.Services;
using SydeLio.Utils;
using Plugin.BLE;
using Xamarin.Essentials;

namespace SydeLio.Tasks
{
    public class ConnectionTask
    {
        private static readonly string TAG = nameof(ConnectionTask);
        /// <summary>
        /// Static, so it is created once per process and shared by every instance; it tags the log
        /// lines.
        /// </summary>
        private static readonly Guid TAG_ID = Guid.NewGuid();
        /// <summary>
        /// Set by the "Connect" message and cleared by the loop as soon as it acts on it.
        /// </summary>
        private bool connect = false;
        /// <summary>
        /// Set by SetupReconnect; cleared after a successful background attempt, when already
        /// connected, or on "DisconnectMessage".
        /// </summary>
        private bool reconnect = false;
        private bool StartupAutoConnection;
        /// <summary>
        /// Armed by a successful MakeConnection and consumed once by the loop.
        /// </summary>
        private bool IsNotifyFirstConnection = false;
        private DateTime lastConnectionTry;
        
        private MessagingBluetooth MessagingBt => MessagingBluetooth.Instance;
        /// <summary>
        /// The setting is in seconds; a value of 0 turns background reconnection off entirely (see
        /// connectInBackground).
        /// </summary>
        private TimeSpan backgroundConnectionInterval => TimeSpan.FromSeconds(MySettings.Default.BackgroundConnection);
        private bool connectInBackground => MySettings.Default.BackgroundConnection != 0;

        public ConnectionTask()
        {
            lastConnectionTry = DateTime.Now;
            // Needs StoredSettings.StartupConnection == 1 and AutoConnect on the selected device;
            // with no selected device, the null-conditional gives false.
            StartupAutoConnection = StoredSettings.StartupConnection == 1 && MySettings.Default.SelectedDevice?.AutoConnect == true;
            MessagingCenterHelper.Subscribe(TAG, SubscribeToMessages);
        }

        public async Task RunConnection(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                Util.sendInfoLogMessage("Connection task started");
                
                var debugger = DateTime.Now;
                var notifyFirstConnection = false;
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        Util.sendInfoLogMessage("Loop token cancellation");
                        await MessagingBt?.Disconnect(TAG + " IsCancellationRequested");
                    }

                    // Throwing is the only way out of the loop; the OperationCanceledException
                    // propagates out of RunConnection.
                    token.ThrowIfCancellationRequested();

                    // Because of short-circuit evaluation, the Bluetooth permission is only
                    // checked or requested once all the cheaper conditions hold.
                    if (StartupAutoConnection 
                        && !Util.IsConnected 
                        && CrossBluetoothLE.Current.IsOn 
                        && StoredSettings.TutorialCompleted
                        && (await Permission.CheckOrRequestBluetooth() == PermissionStatus.Granted))
                    {
                        Util.sendInfoLogMessage("Startup auto connection");
                        // Cleared before the attempt, so the startup connection is tried once
                        // whatever its outcome; on failure, MakeConnection arms background
                        // reconnection.
                        StartupAutoConnection = false;
                        await MakeConnection(1, 3000);
                    }

                    // While the other tasks are not yet running, the pending flag stays set and
                    // this is retried every pass.
                    if (IsNotifyFirstConnection && TripManagerTask.IsRunning && CommunicationTask.IsRunning)
                    {
                        IsNotifyFirstConnection = false;
                        SignalFirstConnection();
                    } 
                    else if (!notifyFirstConnection && StoredSettings.TutorialCompleted)
                    {
                        Log.Debug($"{TAG} SignalFirstConnection {TAG_ID}");
                        notifyFirstConnection = true;
                        WeakReferenceMessenger.Default.Send("AutoConnectFinished");
                    }

                    if (connect)
                    {
                        Util.sendInfoLogMessage("First manual connection");
                        connect = false;
                        if (Util.IsConnected)
                        {
                            Util.sendInfoLogMessage("App is connected");
                            // continue skips the 300 ms delay, but connect is already false, so
                            // the next pass does not repeat this branch.
                            continue;
                        }

                        await MakeConnection(3, 3000);
                    }
                    else if (reconnect && connectInBackground && lastConnectionTry.Ticks + backgroundConnectionInterval.Ticks < DateTime.Now.Ticks)
                    {
                        Util.sendInfoLogMessage($"Reconnecting in background, ConnectionStatus={Util.IsConnected}");
                        if (Util.IsConnected)
                        {
                            reconnect = false; // connected
                            continue;
                        }
                        // Stamped before the attempt, so the interval counts from the start of
                        // each try, including its 5000 ms timeout.
                        lastConnectionTry = DateTime.Now;
                        // Calls Connect directly rather than MakeConnection: a failure sends no
                        // "ConnectionFailed", and a success sends only "BleConnectionReady", not
                        // the first-connection signals.
                        var connectStatus = await MessagingBt.Connect(1, 5000);
                        reconnect = !connectStatus;
                        if(connectStatus)
                            SignalUpdateConnection();
                    }

                    if (DateTime.Now - debugger > TimeSpan.FromSeconds(5))
                    {
                        debugger = DateTime.Now;
                    }

                    await Task.Delay(300);
                }
            }, token);
            
            Log.Debug($"{TAG} main loop finish {TAG_ID}");
        }
        
        private void SignalFirstConnection()
        {
            Log.Debug($"{TAG} SignalFirstConnection {TAG_ID}");
            
            WeakReferenceMessenger.Default.Send("BleConnectionReady");
            
            WeakReferenceMessenger.Default.Send("CreateNewTrip");
            
            WeakReferenceMessenger.Default.Send("PushDashboardView");
        }

        private void SignalUpdateConnection()
        {
            Log.Debug($"{TAG} SignalUpdateConnection {TAG_ID}");
            
            WeakReferenceMessenger.Default.Send("BleConnectionReady");
        }

        /// <summary>
        /// Returns the connection result. Success arms the deferred first-connection signals;
        /// failure sends "ConnectionFailed" and switches on timed background reconnection.
        /// </summary>
        private async Task<bool> MakeConnection(int maxRetries, int timeout_ms)
        {
            var device = MySettings.Default.SelectedDevice;
            var connect = await MessagingBt.ConnectWithTimeOut(device, timeout_ms, maxRetries);
            Util.sendInfoLogMessage($"{TAG} ConnectWithTimeOut {connect}");
            if (connect)
            {
                IsNotifyFirstConnection = true;
            }
            else
            {
                WeakReferenceMessenger.Default.Send("ConnectionFailed");
                // setup auto reconnect
                SetupReconnect();
            }

            return connect;
        }

        /// <summary>
        /// Resetting lastConnectionTry makes the first background retry wait one full interval.
        /// </summary>
        internal void SetupReconnect()
        {
            Util.sendInfoLogMessage("SetupAutoReconnect");
            reconnect = true;
            lastConnectionTry = DateTime.Now;
        }

        private void SubscribeToMessages()
        {
            Util.sendInfoLogMessage($"{TAG} SubscribeToMessages started {TAG_ID}");
            // Other strings are ignored. "DisconnectMessage" also clears reconnect, so a
            // deliberate disconnect is not undone by the background loop.
            WeakReferenceMessenger.Default.Register<string>(this, async (r, m) =>
            {
                if(m is "BleConnectionLost" or "DisconnectMessage" or "Connect")
                    Log.Debug($"{TAG} Received {m} message {TAG_ID}");

                switch (m)
                {
                    case "BleConnectionLost":
                        // setup auto reconnect
                        SetupReconnect();
                        break;
                    case "DisconnectMessage":
                        Util.sendInfoLogMessage($"{TAG} Received Disconnect {MySettings.Default.SelectedDevice}");
                        await MessagingBt.Disconnect(TAG + " receveid DisconnectMessage");
                        reconnect = false;
                        break;
                    
                    case "Connect":
                        Util.sendInfoLogMessage($"{TAG} Connected to device: {MySettings.Default.SelectedDevice}");
                        connect = true;
                        break;
                }
            });
            Util.sendInfoLogMessage($"{TAG} SubscribeToMessages finish {TAG_ID}");
        }

        public void Unsubscribe()
        {
            MessagingCenterHelper.Unsubscribe(TAG,this);
        }
    }
}
