/*
 * Collects bytes that arrive as BLE characteristic notifications into a blocking queue and lets
 * callers read them back with a timeout. Reads are either fixed-size or sized by the request
 * itself. CharacteristicOnValueUpdated is the producer and the GetBytes methods are the consumers,
 * optionally run on a worker through the async wrappers. StartUpdates or Subscribe must attach the
 * handler before a response is expected. ClearBuffer drains and returns any leftover bytes, and
 * ReadTime holds the duration of the most recent read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Extensions;
using Plugin.BLE.Abstractions.Contracts;

namespace SydeLio.Services
{
    public class DataFeeder
    {
        private const string TAG = nameof(DataFeeder);
        private readonly Guid TAG_ID = Guid.NewGuid();

        public long ReadTime { get; private set; }

        /// <summary>
        /// This is null when the parameterless constructor is used, and Write then does nothing.
        /// </summary>
        private ICharacteristic Characteristic;
        /// <summary>
        /// This single queue is shared by the notification handler and every reader, and it keeps
        /// bytes in arrival order.
        /// </summary>
        private BlockingCollection<byte> bc = new BlockingCollection<byte>();

        // Constructors

        public DataFeeder()
        {
        }

        public DataFeeder(ICharacteristic characteristic)
        {
            Log.Debug($"{TAG} Creating with {characteristic.Id} characteristic, {TAG_ID}");
            Characteristic = characteristic;
        }

        // Methods

        public void Write(byte[] data)
        {
            // WriteAsync is not awaited, so this returns before the write completes and its
            // failures are not observed here.
            Characteristic?.WriteAsync(data);
        }

        public void AddReceived(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                bc.Add(bytes[i]);
            }
        }

        public byte[] ClearBuffer()
        {
            if (bc == null)
            {
                return new byte[0];
            }

            // Count is taken once, so bytes that arrive during the drain stay queued for the next
            // read.
            int count = bc.Count;

            byte[] retBytes = new byte[count];
            if (count > 0)
            {
                Log.Error($"DataFeed Residual Residual[{count}]={bc.ToArray().HexStr()}");
            }

            for (int i = 0; i < count; i++)
            {
                bc.TryTake(out byte value, 20);
                retBytes[i] = value;
            }

            return retBytes;
        }

        public async Task<byte[]> GetBytesAsync(RequestModel command)
        {
            return await Task.Run(() => GetBytes(command));
        }

        /// <summary>
        /// The target length starts at 1000 as an upper bound until command.DynamicLength, given
        /// all bytes so far, returns a non-negative length. For example, if it returns 10 after the
        /// third byte, the loop stops at 10 bytes.
        /// </summary>
        private byte[] GetBytes(RequestModel command)
        {
            List<byte> list = new List<byte>();
            int timeoutMs = command.ReceiveTimeout;
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            int elapsedMs = timeoutMs;

            int total = 1000;
            while (list.Count < total)
            {
                // Each wait is the remaining budget but never under 200 ms. With a 1000 ms
                // timeout, a wait starting at 900 ms still gets 200 ms, so a steady trickle of
                // bytes can run past ReceiveTimeout.
                elapsedMs = Math.Max(200, timeoutMs - (int)stopwatch.ElapsedMilliseconds);
                byte[] tmp = new byte[1];
                if (!bc.TryTake(out tmp[0], elapsedMs))
                {
                    break;
                }

                list.Add(tmp[0]);
                int dynLength = command.DynamicLength(list.ToArray());
                if (dynLength >= 0)
                {
                    total = dynLength;
                }
            }

            // A short read is returned as it is rather than raised, so callers must check the
            // length.
            if (list.Count < total)
            {
                Log.Debug($"GetBytes timeout, {list.Count}/{total} timeoutMs={timeoutMs}");
            }

            stopwatch.Stop();
            ReadTime = stopwatch.ElapsedMilliseconds;
            return list.ToArray();
        }

        public async Task<byte[]> GetBytesAsync(int rxLength, int timeout_ms)
        {
            return await Task.Run(() => GetBytes(rxLength, timeout_ms));
        }

        /// <summary>
        /// This reads a fixed byte count and trims the array to what actually arrived, so a timeout
        /// yields fewer bytes, possibly none.
        /// </summary>
        private byte[] GetBytes(int numElements, int timeout_ms)
        {
            var retArray = new byte[numElements];

            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            int i = 0;
            int elapsedMs = timeout_ms;
            while (i < numElements)
            {
                elapsedMs = Math.Max(200, timeout_ms - (int)stopwatch.ElapsedMilliseconds);
                byte[] tmp = new byte[1];
                if (!bc.TryTake(out tmp[0], elapsedMs))
                {
                    break;
                }

                retArray[i++] = tmp[0];
            }
            if (i < numElements)
            {
                Log.Debug($"GetBytes timeout, {i}/{numElements} timeoutMs={timeout_ms}");
            }

            stopwatch.Stop();
            ReadTime = stopwatch.ElapsedMilliseconds;
            Array.Resize(ref retArray, i);
            return retArray;
        }

        public async Task StartUpdates()
        {
            // Up to five attempts are made, and exceptions are only logged. After five failures
            // the method returns normally with no updates running.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    Log.Debug($"{TAG} Try start characteristic updates, attempt {i + 1} {TAG_ID}");
                    // Removing the handler before adding it keeps repeated calls from attaching it
                    // twice.
                    Characteristic.ValueUpdated -= CharacteristicOnValueUpdated;
                    Characteristic.ValueUpdated += CharacteristicOnValueUpdated;
                    await Characteristic.StartUpdatesAsync();
                    break;
                }
                catch (Exception ex)
                {
                    Log.Debug($"{TAG} Exception starting updates={ex.Message}\n{ex} {TAG_ID}");
                }
            }
        }

        public void Subscribe()
        {
            Characteristic.ValueUpdated -= CharacteristicOnValueUpdated;
            Characteristic.ValueUpdated += CharacteristicOnValueUpdated;
        }

        public void Unsubscribe()
        {
            Characteristic.ValueUpdated -= CharacteristicOnValueUpdated;
        }

        public async Task StopUpdates()
        {
            try
            {
                // The handler is detached first, so nothing more is queued even if stopping
                // throws.
                Characteristic.ValueUpdated -= CharacteristicOnValueUpdated;
                await Characteristic.StopUpdatesAsync();
                Log.Debug("Update stopped");
            }
            catch (Exception ex)
            {
                Log.Debug($"Exception stopping updates: {ex}");
            }
        }

        private async void CharacteristicOnValueUpdatedAsync(object sender, CharacteristicUpdatedEventArgs args)
        {
            await Task.Run(() => CharacteristicOnValueUpdated(sender, args));
        }

        private void CharacteristicOnValueUpdated(object sender, CharacteristicUpdatedEventArgs args)
        {
            // This reads the characteristic's current Value rather than the event args. A null
            // value adds nothing.
            var bytes = Characteristic?.Value ?? new byte[0];
            AddReceived(bytes);
        }
    }
}
