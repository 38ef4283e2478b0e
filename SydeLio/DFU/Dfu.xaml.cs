/*
 * Runs a Nordic Secure DFU firmware update over BLE: Start connects to the stored device,
 * RunSecureDFU finds the control and packet characteristics by device name, and the init packet
 * and then the firmware image are streamed in turn. Commands go out through a DataFeeder that
 * wraps the control characteristic, and each response is read back from its buffer and checked by
 * AssertSuccess; raw bytes go to the packet characteristic in MTU-sized writes. The firmware is
 * split into device-sized objects, and each is sent, checked against a running local CRC32 and
 * executed before the next is created, resuming from the offset the device reports. Failures
 * surface through DFUEvents.OnError, and the device is disconnected at the end.
 */
using SydeLio.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading.Tasks;
using SydeLio.Services;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using System.IO;
using Acr.UserDialogs;
using System.Threading;

namespace SydeLio.DFU
{
    public class DfuNrf
    {
        public static Guid DfuService = new Guid("0000FE59-0000-1000-8000-00805F9B34FB");
        public static Guid DfuButtonlessCharacteristicWithoutBonds = new Guid("8EC90003-F315-4F60-9FB8-838830DAEA50");
        public static Guid SecureDFUControlPointCharacteristic = new Guid("8EC90001-F315-4F60-9FB8-838830DAEA50");
        public static Guid SecureDFUPacketCharacteristic = new Guid("8EC90002-F315-4F60-9FB8-838830DAEA50");

        enum ButtonlessDFUOpCode : byte
        {
            DFU_OP_RESERVED = 0,
            DFU_OP_ENTER_BOOTLOADER = 1,
            DFU_OP_SET_ADV_NAME = 2,
            DFU_OP_RESPONSE_CODE = 0x20
        }

        enum ButtonlessDFUResponseCode : byte
        {
            DFU_RSP_INVALID = 0,
            DFU_RSP_SUCCESS = 1,
            DFU_RSP_OP_CODE_NOT_SUPPORTED = 2,
            DFU_RSP_OPERATION_FAILED = 4,
            DFU_RSP_ADV_NAME_INVALID = 5,
            DFU_RSP_BUSY = 6,
            DFU_RSP_NOT_BONDED = 7
        }

        enum SecureDFUObjectType : byte
        {
            NRF_DFU_OBJ_TYPE_INVALID = 0,
            NRF_DFU_OBJ_TYPE_COMMAND = 0x01, /**< Command object. */
            NRF_DFU_OBJ_TYPE_DATA = 0x02        /**< Data object. */
        }

        /// <summary>
        /// Opcodes written as the first byte of each control-point command; responses are parsed
        /// with the result code at index 2.
        /// </summary>
        enum SecureDFUOpCode : byte
        {
            NRF_DFU_OP_PROTOCOL_VERSION = 0x00, /**< Retrieve protocol version. */
            NRF_DFU_OP_OBJECT_CREATE = 0x01, /**< Create selected object. */
            NRF_DFU_OP_RECEIPT_NOTIF_SET = 0x02, /**< Set receipt notification. */
            NRF_DFU_OP_CRC_GET = 0x03, /**< Request CRC of selected object. */
            NRF_DFU_OP_OBJECT_EXECUTE = 0x04, /**< Execute selected object. */
            NRF_DFU_OP_OBJECT_SELECT = 0x06, /**< Select object. */
            NRF_DFU_OP_MTU_GET = 0x07, /**< Retrieve MTU size. */
            NRF_DFU_OP_OBJECT_WRITE = 0x08, /**< Write selected object. */
            NRF_DFU_OP_PING = 0x09, /**< Ping. */
            NRF_DFU_OP_HARDWARE_VERSION = 0x0A, /**< Retrieve hardware information. */
            NRF_DFU_OP_FIRMWARE_VERSION = 0x0B, /**< Retrieve firmware information. */
            NRF_DFU_OP_ABORT = 0x0C, /**< Abort the DFU procedure. */
            NRF_DFU_OP_RESPONSE = 0x60, /**< Response. */
            NRF_DFU_OP_INVALID = 0xFF
        }


        /// <summary>
        /// SendInitPacket writes chunks sized from the smaller of the negotiated MTU and this
        /// value.
        /// </summary>
        private const int DFUMaximumMTU = 247;
        /// <summary>
        /// Shared limit for init packet attempts, transfers per object, checksum reads and
        /// consecutive failures on one data object.
        /// </summary>
        private const int MaxRetries = 3;

        private bool LogLevelDebug;

        /// <summary>
        /// Timeout for each control-point response; ReadChecksum adds 15000 ms to it.
        /// </summary>
        private int OperationTimeoutMs = 5000;
        private TimeSpan DeviceRestartTimeout = TimeSpan.FromSeconds(10);
        private TimeSpan DeviceConnectionTimeout = TimeSpan.FromSeconds(10);

        /**
         * if logLevelDebug is true, more extensive log will be written.
         */
        public DfuNrf(bool logLevelDebug = false)
        {
            LogLevelDebug = logLevelDebug;
        }
        /// <summary>
        /// Set by Start and used for the elapsed time in progress and success events.
        /// </summary>
        DateTime DFUStartTime;
        /// <summary>
        /// Checks the streams, connects and runs the update; exceptions from these steps are
        /// reported by message through DFUEvents.OnError instead of reaching the caller. The
        /// finally block disconnects whenever a device object was obtained, after success as well.
        /// </summary>
        public async Task Start(DeviceDB DeviceToUpdate, Stream FirmwarePacket, Stream InitPacket)
        {
            DFUStartTime = DateTime.Now;
            IDevice device = null;

            try
            {
                if (FirmwarePacket == null || InitPacket == null)
                {
                    Util.ToastAlert("Error extracing firmware!");
                    throw new ArgumentException();
                }

                device = await ConnectToBleDevice(DeviceToUpdate);
                if (device == null || device.State != DeviceState.Connected)
                {

                    Util.ToastAlert("Device connection fail");
                    throw new ArgumentException();
                }

                await RunSecureDFU(DeviceToUpdate, device, FirmwarePacket, InitPacket);
            }
            catch (Exception e)
            {
                DFUEvents.OnError?.Invoke(e.Message);
            }
            finally
            {
                Utils.Log.Debug("Dfu finally " + device?.ToString());
                if (device != null)
                    await CrossBluetoothLE.Current.Adapter?.DisconnectDeviceAsync(device);
            }
        }

        /// <summary>
        /// Makes up to three connection attempts to the stored device id, each cancelled after 5
        /// seconds; exceptions such as a timeout or a DeviceId that is not a Guid are logged and
        /// the next attempt runs. Returns null when every attempt fails, which Start reports as a
        /// connection failure.
        /// </summary>
        private async Task<IDevice> ConnectToBleDevice(DeviceDB device)
        {
            IDevice connectedDevice = null;
            int maxRetries = 3;
            for (int i = 0; i < maxRetries; i++)
            {
                Utils.Log.Debug($"ConnectToBleDevice try {i}");
                try
                {

                    var cancellationTokenSource = new System.Threading.CancellationTokenSource(new TimeSpan(0, 0, 5));
                    var connectParameters = new ConnectParameters(false, true);
                    connectedDevice = await CrossBluetoothLE.Current.Adapter.ConnectToKnownDeviceAsync(new Guid(device.DeviceId), connectParameters, cancellationTokenSource.Token);

                    // If connection is successful, break out of the loop
                    if (connectedDevice != null)
                        break; ;
                }
                catch (Exception e)
                {
                    Utils.Log.Debug($"Error while connecting to {device.DeviceName} - {device.DeviceId}, {e.Message} ");
                }
            }
            return connectedDevice;
        }

        /// <summary>
        /// End offset of the object that contains offset, capped at the firmware size. Example with
        /// objectSize 4096 and firmware 10000: offset 5000 is in object 1 ending at 8192; offset
        /// 9000 gives 12288, capped to 10000.
        /// </summary>
        private int GetCurrentObjectEnd(int offset, int objectSize, long firmwareSize)
        {
            int start = (offset / objectSize);
            int endOffset = (objectSize) * start + objectSize;
            if (endOffset < firmwareSize)
                return endOffset;
            return (int)firmwareSize;
        }

        /// <summary>
        /// CRC32 of the first offset bytes of the stream, read in a single Read call into a buffer
        /// of that size; offset 0 returns the value of a fresh CRC32.
        /// </summary>
        private uint GetCrcToOffset(Stream file, long offset)
        {
            var crc = new CRC32();
            file.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[offset];
            if (offset > 0)
            {
                file.Read(buffer, 0, buffer.Length);
                crc.Update(buffer);
            }
            return crc.Value;


        }
        /// <summary>
        /// Negotiates the MTU, resolves the service and characteristics, starts notifications, then
        /// sends the init packet and the firmware in that order. A failure in either send stops
        /// notifications and disconnects before the exception is rethrown to Start.
        /// </summary>
        private async Task RunSecureDFU(DeviceDB deviceDB, IDevice device, Stream FirmwarePacket, Stream InitPacket)
        {
            int mtu = MySettings.BLE_MTU;
            try
            {
                // If the request throws, mtu keeps the MySettings.BLE_MTU value.
                mtu = await device.RequestMtuAsync(256); // 256 works for windows and android
                Utils.Log.Debug($"Mtu size {mtu}");
            }
            catch (Exception e)
            {
                Utils.Log.Debug($"Mtu size exception {e}");
            }

            string deviceName = device.Name ?? "SydeLioBL";
            // The stored name wins whenever it differs, so the descriptor lookup below always uses
            // DeviceDB's name.
            if (deviceName != deviceDB.DeviceName) // sometimes device.Name is null for android when connecting
                deviceName = deviceDB.DeviceName;

            // The descriptor is chosen by device name and supplies the DFU service UUID and both
            // characteristic UUIDs.
            BtDescriptors btDescriptor = BtDeviceNames.GetUUIDs(deviceName);
            Utils.Log.Debug($"Running DFU on {device} usind descriptors {btDescriptor}");

            foreach (var service in await device.GetServicesAsync())
            {
                Utils.Log.Debug($"DFUConnectedDevice={device.Name} Service, {service.Name} - {service.Id} {service.ToString()}");
            }


            var service2 = await device.GetServiceAsync(new Guid(btDescriptor.ServiceUUID));
            if (service2 == null)
            {
                Util.ToastAlert("Update service not available for " + deviceName);
                throw new Exception("Update service not available for " + deviceName);
            }


            // The read characteristic carries commands and their responses; the write
            // characteristic receives the raw init and firmware bytes.
            var controlPoint = await service2.GetCharacteristicAsync(new Guid(btDescriptor.CharacteristicReadUUID));
            var packetPoint = await service2.GetCharacteristicAsync(new Guid(btDescriptor.CharacteristicWriteUUID));


            var dataFeeder = new DataFeeder(controlPoint);
            // Updates must be running before the first command so that its response lands in the
            // feeder buffer.
            await dataFeeder.StartUpdates();

            try
            {
                await SendInitPacket(device, InitPacket, dataFeeder, packetPoint, mtu);
                await SendFirmware(device, FirmwarePacket, dataFeeder, packetPoint, mtu);

            }
            catch (Exception e)
            {
                Utils.Log.Debug("Exception: " + e);
                await Cleanup(dataFeeder, device);
                throw;
            }

            // Reached only when both sends completed without throwing; elapsed time is measured
            // from Start.
            DFUEvents.OnSuccess?.Invoke(DateTime.Now - DFUStartTime);
            DFUEvents.OnLogMessage?.Invoke("DFU process completed successfully.");
           
        }

        /// <summary>
        /// Each step is wrapped separately so that a failure to stop updates does not skip the
        /// disconnect; errors are only logged.
        /// </summary>
        private async Task Cleanup(DataFeeder controlPoint, IDevice  device)
        {
            try
            {
                await controlPoint?.StopUpdates();
            }
            catch (Exception e)
            {
                Utils.Log.Error($"Cleanup fail stop updates {e}");
            }
            try
            {
                await CrossBluetoothLE.Current.Adapter?.DisconnectDeviceAsync(device);
            }
            catch (Exception e)
            {
                Utils.Log.Error($"Cleanup fail disconnect {e}");
            }
        }

        /// <summary>
        /// Sends the init packet as one command object. It selects the object to learn the device's
        /// offset and CRC, resumes or restarts, transfers the bytes, compares CRCs and executes,
        /// making up to MaxRetries attempts. crc accumulates every byte sent, so on success it
        /// covers the whole packet.
        /// </summary>
        private async Task SendInitPacket(IDevice device, Stream InitPacket, DataFeeder controlPoint, ICharacteristic packetPoint, int mtu)
        {
            Utils.Log.Debug("Start of init packet send");
            var file = InitPacket;
            int imageSize = (int)file.Length;
            int MTU = Math.Min(mtu, DFUMaximumMTU);

            var crc = new CRC32();
            ObjectInfo info = await SelectCommand(controlPoint, SecureDFUObjectType.NRF_DFU_OBJ_TYPE_COMMAND);
            bool resumeSendingInitPacket = false;
            //check and see if some of the init packet has been sent already and if it is valid.
            if (info.offset > 0 && info.offset <= imageSize)
            {
                // The local CRC of the prefix the device claims to hold is compared with the
                // device's CRC. Example: the device reports 100 bytes of a 150-byte packet with a
                // matching CRC, so only bytes 100 to 149 are sent.
                byte[] data2 = new byte[info.offset];
                file.Seek(0, SeekOrigin.Begin);
                file.Read(data2, 0, info.offset);
                crc.Update(data2);
                if (crc.Value == info.CRC32)
                {
                    if (info.offset == imageSize)
                    {
                        Utils.Log.Debug("Init packet already sent and valid");
                        await ExecuteCommand(controlPoint);
                        Utils.Log.Debug("End of init packet send");
                        return;
                    }
                    Utils.Log.Debug($"-> {info.offset} bytes of Init packet were sent before");
                    resumeSendingInitPacket = true; //we've got to where we need to be :)
                    Utils.Log.Debug("Resuming sending Init packet...");
                }
                else
                {
                    crc.Reset();
                    // Offset 0 with a reset CRC makes the loop create a fresh command object and
                    // send the whole packet.
                    info.offset = 0;
                }
            }
            //sets the packet receipt notification
            await SetPRN(controlPoint, 0);
            //initiates the data transfer
            int attempt = 1;
            // attempt starts at 1; the first and second mismatches each bump it and retry, and the
            // third reaches the final branch.
            while (attempt <= MaxRetries)
            {
                if (!resumeSendingInitPacket)
                {
                    // Creating the object again discards what the device held, which is why a
                    // retry rewinds the offset and CRC to zero.
                    await CreateCommand(controlPoint, SecureDFUObjectType.NRF_DFU_OBJ_TYPE_COMMAND, imageSize);
                }
                // Sends from info.offset to the end of the packet and folds each written chunk
                // into crc.
                await TransferData(packetPoint, crc, "init", file, info.offset, imageSize, MTU);
                //Extended mode returns the CRC of the object that had been received/requested. We can do it also for all (un)complete objects received if the transmission fails.
                ObjectChecksum checksum = await ReadChecksum(controlPoint);
                info.offset = checksum.offset;
                info.CRC32 = checksum.CRC32;
                Utils.Log.Debug($"Checksum received (Offset = {checksum.offset}, CRC = {checksum.CRC32})");
                if (crc.Value != checksum.CRC32)
                {
                    if (attempt < MaxRetries)
                    {
                        Utils.Log.Debug($"CRC does not match! Retrying...({++attempt} / {MaxRetries})");
                        //after a reset we need to send the init packet from the very beginning
                        resumeSendingInitPacket = false;
                        info.offset = 0;
                        info.CRC32 = 0;
                        file.Seek(0, SeekOrigin.Begin);
                        crc.Reset();
                    }
                    else
                    {
                        Utils.Log.Debug("CRC does not match!");
                        // On the last failed attempt the device is disconnected and an exception
                        // ends the update, so SendFirmware does not run after it.
                        await CrossBluetoothLE.Current.Adapter?.DisconnectDeviceAsync(device);
                        throw new Exception("Init packet CRC does not match");
                    }
                }
                else
                {
                    break; //success
                }
            }

            // AssertSuccess throws if the device rejects the execute, which stops the update
            // before SendFirmware runs.
            await ExecuteCommand(controlPoint);
            Utils.Log.Debug("End of init packet send");

        }

        /// <summary>
        /// Streams the firmware as data objects of the device's maxSize. Each pass sends the rest
        /// of the current object and reads the device CRC. On a match it executes the object and
        /// creates the next; on a mismatch it rolls back to the start of the failed object and
        /// recreates it. The loop ends when the device's offset equals the firmware size.
        /// </summary>
        private async Task SendFirmware(IDevice device, Stream FirmwarePacket, DataFeeder controlPoint, ICharacteristic packetPoint, int mtu)
        {
            DFUEvents.OnLogMessage?.Invoke("Transfer of a firmware image");
            var file = FirmwarePacket;
            long firmwareSize = file.Length;
            int MTU = Math.Min(mtu, DFUMaximumMTU);
            await SetPRN(controlPoint, 0);
            ObjectInfo info = await SelectCommand(controlPoint, SecureDFUObjectType.NRF_DFU_OBJ_TYPE_DATA);
            int objectSize = info.maxSize;
            Utils.Log.Debug($"Before starting data object info received (Max size = {objectSize}, Offset = {info.offset}, CRC = {info.CRC32})");
            // The running crc has to equal the CRC of everything before info.offset, because the
            // device reports one CRC over all data received so far.
            uint offsetCrc = GetCrcToOffset(file, info.offset);
            var crc = new CRC32();
            // If the device CRC does not match the local prefix, the offset goes back to the start
            // of the object that holds it and is clamped at zero. The local CRC is then recomputed
            // to that point.
            if (offsetCrc != info.CRC32)
            {
                // Example with maxSize 4096: a reported offset of 5000 rolls back to 4096, and an
                // offset of 4096 rolls back to 0, so the object ending there is resent too.
                Utils.Log.Debug($"CRC before starting not equal offset={info.offset} localCrc={offsetCrc} remoteCrc={info.CRC32}");
                info.offset = ((info.offset - 1) / info.maxSize) * info.maxSize;
                if (info.offset < 0)
                    info.offset = 0;
                offsetCrc = GetCrcToOffset(file, info.offset);
            }
            crc.Value = offsetCrc;
            //The file(firmware) must be separated into the objects
            int currentObjectSize = (int)firmwareSize - info.offset;
            // The first object is capped at the data left. Example: firmware of 10000 bytes
            // resuming at 8192 creates an object of 1808 bytes.
            currentObjectSize = Math.Min(currentObjectSize, objectSize);
            // A mid-object offset means the device already holds a partly filled object, so
            // writing continues into it without a create. Example: offset 5000 with objectSize
            // 4096 continues the object ending at 8192.
            if (currentObjectSize > 0 && info.offset % objectSize == 0)
            {
                //creation of a new data object
                await CreateCommand(controlPoint, SecureDFUObjectType.NRF_DFU_OBJ_TYPE_DATA, currentObjectSize);
                //writing the data
                //when Object Create request ends with success we need to send the data we
                //hame just created. Object size is stored in variable
                //"objectSize": the remote target created a socket with a proper size
            }

            // Counts consecutive CRC failures at the same object start, so repeated failures on
            // one object end the update while failures spread over different objects do not.
            int LastOffsetFailed = 0;
            int LastOffsetFailCount = 0;
            while (true)
            {

                //a single object can hold many data packets, as a data packet size is command
                //dependant. after loading a full buffer of a data packets the firmware must be
                //activated.

                int endOffset = GetCurrentObjectEnd(info.offset, objectSize, firmwareSize);
                // objectOffset advances locally with the bytes written, while info.offset keeps
                // the last position the device confirmed.
                int objectOffset = info.offset;
                int transfers_tried = 0;
                int startoffset = objectOffset;
                // TransferData returns a partial count when a write throws, so the object is
                // retried from where it stopped, up to MaxRetries transfers.
                while (transfers_tried < MaxRetries)
                {
                    if (startoffset < objectOffset)// we made progress -> everything is good to go.
                    {
                        if (objectOffset % objectSize == 0 || objectOffset == firmwareSize)
                        {
                            // this is the last packet of the current object "endOffset" - > lets move to crc control and execute
                            break;
                        }
                    }
                    // Each call sends from objectOffset up to the object end and extends crc with
                    // the bytes written.
                    int txBytes = await TransferData(packetPoint, crc, "data", file, objectOffset, endOffset, mtu);
                    transfers_tried++;
                    objectOffset += txBytes;
                    DFUEvents.OnFimwareProgressChanged?.Invoke("data", (float)objectOffset / firmwareSize, DateTime.Now - DFUStartTime);
                    Utils.Log.DebugIf(LogLevelDebug, $"Written bytes {txBytes}, progress: {(float)objectOffset / firmwareSize}, elapsed: {DateTime.Now - DFUStartTime}");
                }


                // The device CRC is read only when something was written; otherwise the CRC stored
                // earlier is compared.
                if (info.offset != objectOffset)
                {
                    Utils.Log.Debug("Force chekcsum calc");
                    ObjectChecksum checksum = await ReadChecksum(controlPoint);
                    info.CRC32 = checksum.CRC32;
                    info.offset = checksum.offset;
                }


                uint localcrc = crc.Value;
                uint remotecrc = info.CRC32;
                // Validar CRC do objeto atual.
                if (localcrc == remotecrc)
                {
                    // Executing commits the verified object on the device before the next one is
                    // created.
                    await ExecuteCommand(controlPoint, true);

                    // When the confirmed offset equals the firmware size, the whole image has been
                    // accepted.
                    if (firmwareSize == info.offset)
                    {
                        break;
                    }

                    //inicia nova request com tamanho certo
                    int currentObjSize = objectSize;
                    // The last object is shortened to what remains, so the created size matches
                    // the bytes that will follow.
                    if (info.offset + objectSize > firmwareSize)
                    {
                        currentObjSize = (int)(firmwareSize - info.offset);
                    }
                    await CreateCommand(controlPoint, SecureDFUObjectType.NRF_DFU_OBJ_TYPE_DATA, currentObjSize);
                }
                else
                {
                    Utils.Log.Debug($"localcrc != remotecrc {localcrc} {remotecrc}");
                    // Waits one second before rolling back and recreating the object.
                    await Task.Delay(1000);

                    //Tenta reenviar objeto
                    int retryObjSize = objectSize;
                    // Rolls back to the start of the object that holds the last byte the device
                    // has. Example with objectSize 4096: device offset 6000 gives 4096, and offset
                    // 8192 also gives 4096, resending the object that just failed its check.
                    int retryOffset = (((info.offset - 1) / objectSize) * objectSize);
                    if (retryOffset + objectSize > firmwareSize)
                    {
                        retryObjSize = (int)(firmwareSize - retryOffset);
                    }
                    info.offset = retryOffset;
                    // crc is recomputed from the file so that it again covers exactly the bytes
                    // before retryOffset.
                    crc.Value = GetCrcToOffset(file, retryOffset);

                    if (LastOffsetFailed != retryOffset)
                    {
                        LastOffsetFailed = retryOffset;
                        LastOffsetFailCount = 0;
                    }
                    // The third consecutive failure at the same retryOffset throws; RunSecureDFU
                    // then cleans up and Start reports the error.
                    if (++LastOffsetFailCount >= MaxRetries)
                    {
                        throw new Exception("Too many retries for one object");
                    }
                    Utils.Log.Debug("Object failed to send, try from beggining");
                    await CreateCommand(controlPoint, SecureDFUObjectType.NRF_DFU_OBJ_TYPE_DATA, retryObjSize);
                }
            }
        }

        /// <summary>
        /// Writes the receipt-notification opcode with prn as a little-endian uint16 and expects a
        /// 3-byte response. Both senders pass 0 and check progress through explicit checksum reads.
        /// </summary>
        private async Task SetPRN(DataFeeder controlPoint, int prn)
        {
            await Task.Delay(10);
            byte[] data = new byte[] { (int)SecureDFUOpCode.NRF_DFU_OP_RECEIPT_NOTIF_SET, 0x00, 0x00 };
            SetUint16LSB(data, 1, prn);
            // Clearing before writing keeps stale notifications from being read as this command's
            // response; every command here uses the same clear, write, read order.
            controlPoint.ClearBuffer();
            controlPoint.Write(data);
            byte[] result = await controlPoint.GetBytesAsync(3, OperationTimeoutMs);
            Utils.Log.Debug($"PRN set data={data.HexStr()}, result={result.HexStr()}");
            AssertSuccess(result);
        }

        /// <summary>
        /// A response shorter than 3 bytes is treated as a timeout. Otherwise the third byte is the
        /// result code and must be 1; any other code is forwarded to DFUEvents before throwing.
        /// </summary>
        private void AssertSuccess(byte[] result)
        {
            if (result.Length < 3)
            {
                throw new DFUTimeout();
            }
            if (result[2] != 0x1)
            {
                Utils.Log.Debug("Received non-success response: " + result.HexStr());
                InvokeError(result);
                throw new Exception("Received non-success response: " + result.HexStr());
            }
        }

        /// <summary>
        /// Forwards the result byte as a DFUOperationResultCode. For an extended error with a
        /// fourth byte present, it forwards that byte as a DFUOperationExtendedErrorCode instead.
        /// </summary>
        private void InvokeError(byte[] result)
        {
            DFUOperationResultCode resultCode = (DFUOperationResultCode)result[2];
            if (result.Length >= 4 && resultCode == DFUOperationResultCode.NRF_DFU_RES_CODE_EXT_ERROR)
            {
                DFUOperationExtendedErrorCode error = (DFUOperationExtendedErrorCode)result[3];
                DFUEvents.OnExtendedError?.Invoke(error);
            }
            else
            {
                DFUEvents.OnResponseError?.Invoke(resultCode);
            }
        }




        /// <summary>
        /// Six bytes: opcode, object type, then the size as a little-endian uint32. Example: a
        /// 4096-byte data object is sent as 01 02 00 10 00 00.
        /// </summary>
        private async Task CreateCommand(DataFeeder controlPoint, SecureDFUObjectType objType, int size)
        {
            await Task.Delay(10);
            var data = new byte[] { (byte)SecureDFUOpCode.NRF_DFU_OP_OBJECT_CREATE, (byte)objType, 0x00, 0x00, 0x00, 0x00 };
            SetUInt32LSB(data, 2, size);
            controlPoint.ClearBuffer();
            controlPoint.Write(data);
            byte[] result = await controlPoint.GetBytesAsync(3, OperationTimeoutMs);
            Utils.Log.Debug($"Command object={objType} created size={size} data={data.HexStr()}, result={result.HexStr()}");
            AssertSuccess(result);
        }

        /// <summary>
        /// Selects the object type and parses a 15-byte response: after the 3 header bytes come
        /// maxSize, offset and CRC32 as 4-byte fields at indices 3, 7 and 11, read with
        /// BitConverter.
        /// </summary>
        private async Task<ObjectInfo> SelectCommand(DataFeeder controlPoint, SecureDFUObjectType objType)
        {
            await Task.Delay(10);
            ObjectInfo info = new ObjectInfo();
            var data = new byte[] { (byte)SecureDFUOpCode.NRF_DFU_OP_OBJECT_SELECT, (byte)objType };
            controlPoint.ClearBuffer();
            controlPoint.Write(data);
            byte[] result = await controlPoint.GetBytesAsync(15, OperationTimeoutMs);
            Utils.Log.Debug($"Command object={objType} select data={data.HexStr()}, result={result.HexStr()}");
            AssertSuccess(result);
            info.maxSize = (int)BitConverter.ToUInt32(result, 3);
            info.offset = (int)BitConverter.ToUInt32(result, 7);
            info.CRC32 = BitConverter.ToUInt32(result, 11);

            return info;
        }

        /// <summary>
        /// Parses the 11-byte checksum response: the offset is at index 3 and the CRC32 at index 7.
        /// </summary>
        private void SetChecksum(ObjectChecksum checksum, byte[] data)
        {
            checksum.offset = (int)BitConverter.ToUInt32(data, 3);
            checksum.CRC32 = BitConverter.ToUInt32(data, 7);
        }

        /// <summary>
        /// Requests the CRC of the data received so far and waits up to 20 s for 11 bytes. An
        /// attempt that throws waits 100 ms and is retried, up to MaxRetries attempts; if all of
        /// them throw, result stays empty and AssertSuccess raises DFUTimeout.
        /// </summary>
        private async Task<ObjectChecksum> ReadChecksum(DataFeeder controlPoint)
        {
            await Task.Delay(10);
            Utils.Log.Debug($"Begin read checksum");
            ObjectChecksum checksum = new ObjectChecksum();
            byte[] result = new byte[0];
            int retry = 0;
            while (retry < MaxRetries)
            {
                try
                {
                    var data = new byte[] { (byte)SecureDFUOpCode.NRF_DFU_OP_CRC_GET };
                    controlPoint.ClearBuffer();
                    controlPoint.Write(data);
                    result = await controlPoint.GetBytesAsync(11, 15000 + OperationTimeoutMs);
                    Utils.Log.Debug($"Command ReadChecksum data={data.HexStr()}, result={result.HexStr()}");
                    break;
                }

                catch (Exception e)
                {
                    e.ToString();
                    await Task.Delay(100);
                }
                finally
                {
                    if (retry >= MaxRetries)
                        throw new System.TimeoutException();
                }
                retry++;

            }
            AssertSuccess(result);
            SetChecksum(checksum, result);
            Utils.Log.Debug($"End read checksum");
            return checksum;
        }

        // maybe we can trust on PRN here to send the correct offset but im not sure, we should test it
        private async Task<int> TransferData(ICharacteristic packetPoint, CRC32 crc, String fileName, Stream file, int offsetStart = 0, int offsetEnd = -1, int MTU = 20)
        {
            // Writes the stream range from offsetStart to offsetEnd, or to the end of the stream
            // when offsetEnd is -1, to the packet characteristic in chunks of MTU minus the 3-byte
            // ATT write header. Returns the bytes written; an exception is logged and the partial
            // count is returned for callers to resume from or verify by CRC.
            int bytesWritten = 0;
            DFUEvents.OnFimwareProgressChanged?.Invoke(fileName, (float)(offsetStart + bytesWritten) / file.Length, DateTime.Now - DFUStartTime);
            try
            {
                // Example: MTU 247 gives 244-byte writes, and the default of 20 gives 17.
                int MAX_READ_BYTES = MTU - 3;
                Utils.Log.DebugIf(LogLevelDebug, $"Start of data transfer flen: {file.Length}");
                file.Seek(offsetStart, SeekOrigin.Begin);
                DateTime lastProgessUpdate = DateTime.Now;
                byte[] data = new byte[MAX_READ_BYTES];

                int packetsSent = 0;
                int offset = offsetStart;
                while (true)
                {
                    int max_read = MAX_READ_BYTES;
                    // Example: offsetStart 8192, offsetEnd 10000 and 244-byte chunks give seven
                    // full writes, then a last one of 1808 - 7*244 = 100 bytes.
                    if (offsetEnd > -1)
                    {
                        int lefttoread = offsetEnd - offset;
                        if (lefttoread <= 0)
                            break;

                        max_read = Math.Min(max_read, lefttoread);
                    }
                    Utils.Log.DebugIf(LogLevelDebug, $"Reading {max_read} bytes from file stream");

                    int readBytesCount = file.Read(data, 0, max_read);

                    if (readBytesCount <= 0)
                        break;

                    offset += readBytesCount;

                    byte[] pending;
                    // A short final chunk is copied to an exact-size array so that only real bytes
                    // are written and added to the CRC; full chunks reuse the buffer.
                    if (readBytesCount < MAX_READ_BYTES)
                    {
                        pending = new byte[readBytesCount];
                        Array.Copy(data, pending, readBytesCount);
                    }
                    else
                    {
                        pending = data;
                    }
                    await Task.Delay(10);
                    var txBytes = await packetPoint.WriteAsync(pending, CancellationToken.None);
                    if (txBytes != 0)
                        Utils.Log.Debug($"AfterWriteAsync {txBytes}");

                    packetsSent++;

                    bytesWritten += pending.Length;
                    // Progress events are throttled to about one per second.
                    if (DateTime.Now - lastProgessUpdate > TimeSpan.FromSeconds(1))
                    {
                        lastProgessUpdate = DateTime.Now;
                        DFUEvents.OnFimwareProgressChanged?.Invoke(fileName, (float)(offsetStart + bytesWritten) / file.Length, DateTime.Now - DFUStartTime);

                    }
                    // crc is updated only after the write returns, so it never includes bytes
                    // whose write threw.
                    crc.Update(pending);
                    Utils.Log.DebugIf(LogLevelDebug, $"### CRC32 Step value, crc: {crc.Value} offset: {offset} size: {pending.Length} packetLocalNo: {packetsSent}");
                }
                Utils.Log.DebugIf(LogLevelDebug, $"End of data transfer");
            }
            catch (Exception e)
            {
                Utils.Log.DebugIf(LogLevelDebug, $"Error while transfering data");
                Utils.Log.Debug(e.Message);
            }

            return bytesWritten;
        }

        /// <summary>
        /// Executes the selected object, with the same 3-byte response check as the other commands.
        /// </summary>
        private async Task ExecuteCommand(DataFeeder controlPoint, bool skipRegistring = false)
        {
            await Task.Delay(10);
            var data = new byte[] { (byte)SecureDFUOpCode.NRF_DFU_OP_OBJECT_EXECUTE };
            controlPoint.ClearBuffer();
            controlPoint.Write(data);
            byte[] result = await controlPoint.GetBytesAsync(3, OperationTimeoutMs);
            Utils.Log.Debug($"Command Execute data={data.HexStr()}, result={result.HexStr()}");
            AssertSuccess(result);
        }

        /// <summary>
        /// Lowest byte first. Example: 0x1234 is written as 34 12.
        /// </summary>
        private void SetUint16LSB(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value & 0xFF);
            data[offset + 1] = (byte)((value >> 8) & 0xFF);
        }

        /// <summary>
        /// Example: 0x12345678 is written as 78 56 34 12.
        /// </summary>
        private void SetUInt32LSB(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value & 0xFF);
            data[offset + 1] = (byte)((value >> 8) & 0xFF);
            data[offset + 2] = (byte)((value >> 16) & 0xFF);
            data[offset + 3] = (byte)((value >> 24) & 0xFF);
        }
    }

    /// <summary>
    /// Raised by AssertSuccess when a response is shorter than 3 bytes.
    /// </summary>
    class DFUTimeout : Exception
    {
        public DFUTimeout() : base() { }
    }

    /// <summary>
    /// The select response adds the device's maximum object size to the offset and CRC.
    /// </summary>
    class ObjectInfo : ObjectChecksum
    {
        public int maxSize;
    }

    class ObjectChecksum
    {
        public int offset;
        public uint CRC32;
    }
}
