using System;

namespace SydeLio.DFU
{
    /// <summary>
    /// Result codes of the secure DFU control point (nrf_dfu_result_t of the Nordic SDK).
    /// </summary>
    public enum DFUOperationResultCode : byte
    {
        NRF_DFU_RES_CODE_INVALID = 0x00,
        NRF_DFU_RES_CODE_SUCCESS = 0x01,
        NRF_DFU_RES_CODE_OP_CODE_NOT_SUPPORTED = 0x02,
        NRF_DFU_RES_CODE_INVALID_PARAMETER = 0x03,
        NRF_DFU_RES_CODE_INSUFFICIENT_RESOURCES = 0x04,
        NRF_DFU_RES_CODE_INVALID_OBJECT = 0x05,
        NRF_DFU_RES_CODE_UNSUPPORTED_TYPE = 0x07,
        NRF_DFU_RES_CODE_OPERATION_NOT_PERMITTED = 0x08,
        NRF_DFU_RES_CODE_OPERATION_FAILED = 0x0A,
        NRF_DFU_RES_CODE_EXT_ERROR = 0x0B,
    }

    /// <summary>
    /// Extended error codes that follow NRF_DFU_RES_CODE_EXT_ERROR (nrf_dfu_ext_error_code_t).
    /// </summary>
    public enum DFUOperationExtendedErrorCode : byte
    {
        NRF_DFU_EXT_ERROR_NO_ERROR = 0x00,
        NRF_DFU_EXT_ERROR_INVALID_ERROR_CODE = 0x01,
        NRF_DFU_EXT_ERROR_WRONG_COMMAND_FORMAT = 0x02,
        NRF_DFU_EXT_ERROR_UNKNOWN_COMMAND = 0x03,
        NRF_DFU_EXT_ERROR_INIT_COMMAND_INVALID = 0x04,
        NRF_DFU_EXT_ERROR_FW_VERSION_FAILURE = 0x05,
        NRF_DFU_EXT_ERROR_HW_VERSION_FAILURE = 0x06,
        NRF_DFU_EXT_ERROR_SD_VERSION_FAILURE = 0x07,
        NRF_DFU_EXT_ERROR_SIGNATURE_MISSING = 0x08,
        NRF_DFU_EXT_ERROR_WRONG_HASH_TYPE = 0x09,
        NRF_DFU_EXT_ERROR_HASH_FAILED = 0x0A,
        NRF_DFU_EXT_ERROR_WRONG_SIGNATURE_TYPE = 0x0B,
        NRF_DFU_EXT_ERROR_VERIFICATION_FAILED = 0x0C,
        NRF_DFU_EXT_ERROR_INSUFFICIENT_SPACE = 0x0D,
    }

    /// <summary>
    /// Progress and outcome of a firmware update, raised by DfuNrf. Plain delegate fields, so
    /// listeners add and remove themselves with += and -=.
    /// </summary>
    public static class DFUEvents
    {
        public static Action<string, float, TimeSpan> OnFimwareProgressChanged;
        public static Action<TimeSpan> OnSuccess;
        public static Action<string> OnError;
        public static Action<DFUOperationResultCode> OnResponseError;
        public static Action<DFUOperationExtendedErrorCode> OnExtendedError;
        public static Action<string> OnLogMessage;
    }

    /// <summary>
    /// CRC-32 (polynomial 0xEDB88320, as zlib) of the bytes given so far; Value can be set to go
    /// on from a known prefix.
    /// </summary>
    public class CRC32
    {
        private static readonly uint[] Table = MakeTable();

        public uint Value { get; set; }

        public void Update(byte[] data)
        {
            uint crc = ~Value;
            foreach (var b in data)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            Value = ~crc;
        }

        public void Reset()
        {
            Value = 0;
        }

        private static uint[] MakeTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }
    }
}
