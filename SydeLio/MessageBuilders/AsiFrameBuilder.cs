/*
 * Builds register read and write request frames. Each header holds device ID 1, a function code, a
 * big-endian start address and a big-endian register count. Writes add a byte count and big-endian
 * register values. FrameHelper.GetAsiCRC16 computes a checksum over everything before it, and that
 * checksum is appended. The chunked builders reuse the single-frame path to split a 256-register
 * range, or a list of parameters, into frames of at most maxParameters registers. Write chunking
 * first needs IsAsiParamsListValid to pass, because each frame's address comes from its first
 * parameter.
 */
using System;
using System.Collections.Generic;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;
using SydeLio.Models;
using SydeLio.Utils;
using System.Collections;

namespace SydeLio.MessageBuilders
{
    public static class AsiFrameBuilder
    {
        /// <summary>
        /// Sets how many registers BuildMessageReadChunk256 covers and the largest parameter count
        /// that IsAsiParamsListValid accepts.
        /// </summary>
        static int ASI_PARAMS_MAX_CHUNK = 256;

        /// <summary>
        /// Fields are written high byte first: startAddress 0x0102 and registersNumber 3 give 01 02
        /// 00 03 after the ID and type bytes. With isWrite, a seventh byte holds the data byte
        /// count of two per register, truncated to a byte, so 3 registers append 6.
        /// </summary>
        static public byte[] GetMessageHeader(byte deviceID, byte type, ushort startAddress, ushort registersNumber, bool isWrite = false)
        {
            byte[] message = new byte[6];
            message[0] = deviceID;
            message[1] = type;
            message[2] = (byte)(startAddress >> 8);
            message[3] = (byte)startAddress;
            message[4] = (byte)(registersNumber >> 8);
            message[5] = (byte)registersNumber;
            if (isWrite)
                message = new byte[][] { message, new byte[] { (byte)(2 * registersNumber) } }.ConcatArrays();

            return message;
        }

        public static byte[] GetBytes(Int16[] values)
        {
            // Each Int16 becomes two bytes, high byte first, so -2 (0xFFFE) gives FF FE.
            byte[] data = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                data[2 * i] = (byte)(values[i] >> 8);
                data[2 * i + 1] = (byte)values[i];
            }
            return data;
        }

        /// <summary>
        /// Copies Value from paramNum parameters starting at list index indexParam. If the list
        /// runs out first, the remaining slots stay 0, so the result length is always paramNum.
        /// </summary>
        static public Int16[] GetBytesFromList(IList<AsiParameterModel> parameters, int paramNum, int indexParam = 0)
        {
            short[] values = new short[paramNum];
            for (int i = 0; i < paramNum && i + indexParam < parameters.Count; i++)
            {
                values[i] = parameters[i + indexParam].Value;
            }

            return values;
        }

        //READ SINGLE
        public static byte[] BuildMessageRead(UInt16 parameterAddress) { return BuildMessageRead(parameterAddress, 1); }
        /// <summary>
        /// Uses device ID 1 and function 0x03, and the checksum is computed over the six header
        /// bytes only.
        /// </summary>
        public static byte[] BuildMessageRead(UInt16 startAddress, UInt16 registersNumber)
        {
            byte[] beginNoCrc = GetMessageHeader(1, 0x03, startAddress, registersNumber);
            return new byte[][] { beginNoCrc, FrameHelper.GetAsiCRC16(beginNoCrc) }.ConcatArrays();
        }

        /// <summary>
        /// Covers addresses startAddress through startAddress + 255 in steps of maxParameters, and
        /// the last frame takes the remainder. For example, maxParameters 100 gives frames of 100,
        /// 100 and 56 registers. maxParameters must be positive for the loop to advance.
        /// </summary>
        public static List<byte[]> BuildMessageReadChunk256(int startAddress, int maxParameters = 1)
        {
            List<byte[]> ret = new List<byte[]>();
            for (int i = 0; i < ASI_PARAMS_MAX_CHUNK; i += maxParameters)
            {
                // The unchecked cast to ushort wraps any address above 65535.
                UInt16 _startAddress = (ushort)(startAddress + i);
                int _paramNum = Math.Min(ASI_PARAMS_MAX_CHUNK - i, maxParameters);
                byte[] beginNoCrc = GetMessageHeader(1, 0x03, _startAddress, (ushort)_paramNum);

                byte[] msg = new byte[][] { beginNoCrc, FrameHelper.GetAsiCRC16(beginNoCrc) }.ConcatArrays();
                ret.Add(msg);
            }

            return ret;
        }

        //WRITE SINGLE
        public static byte[] BuildMessageWrite(UInt16 registerAdress, Int16 registerValue)
        {
            return BuildMessageWrite(registerAdress, new Int16[] { registerValue });
        }

        //WRITE MULTIPLE
        public static byte[] BuildMessageWrite(UInt16 startAddress, Int16[] registersValues)
        {
            // Uses function 0x10 with the byte-count header, and the checksum covers the header
            // and the value bytes together.
            byte[] beginNoCrc = GetMessageHeader(1, 0x10, startAddress, (ushort)registersValues.Length, true);
            byte[] BeginWDataNoCrc = new byte[][] { beginNoCrc, GetBytes(registersValues) }.ConcatArrays();
            return new byte[][] { BeginWDataNoCrc, FrameHelper.GetAsiCRC16(BeginWDataNoCrc) }.ConcatArrays();
        }

        /// <summary>
        /// startAddress serves both as the frame address and as the list index, so
        /// parameters[startAddress] supplies the first value.
        /// </summary>
        public static byte[] BuildMessageWrite(ushort startAddress, ushort registerNumbers, IList<AsiParameterModel> parameters)
        {
            short[] values = GetBytesFromList(parameters, registerNumbers, startAddress);
            return BuildMessageWrite(startAddress, values);
        }

        /// <summary>
        /// Accepts 1 to 256 parameters whose Address values rise by exactly one each, such as 5, 6,
        /// 7. A gap or a repeat, such as 5, 7 or 5, 5, fails.
        /// </summary>
        public static bool IsAsiParamsListValid(IList<AsiParameterModel> parameters)
        {
            if (parameters == null || parameters.Count == 0)
            {
                return false;
            }
            // max index is 256 (operation 1-FF)
            if (parameters.Count > ASI_PARAMS_MAX_CHUNK)
            {
                return false;
            }

            for (int i = 1; i < parameters.Count; i ++)
            {
                // check if address order is valid
                if (parameters[i].Address != parameters[i - 1].Address + 1)
                {
                    return false;
                }
            }

            return true;
        }

        public static List<byte[]> BuildMessageWriteChunk256(IList<AsiParameterModel> parameters, int maxParameters = 1)
        {
            // Callers get null, not an empty list, when validation fails.
            if (!IsAsiParamsListValid(parameters))
            {
                Log.Debug("Asi parameters list is not valid");
                return null;
            }

            List<byte[]> ret = new List<byte[]>();
            // max index is 256 (operation 1-FF)
            for (int i = 0; i < parameters.Count; i += maxParameters)
            {
                // The first parameter's Address is correct for the whole frame only because
                // validation guaranteed consecutive addresses.
                ushort _startAddress = parameters[i].Address;
                // For example, 10 parameters with maxParameters 4 give frames of 4, 4 and 2 values
                // starting at list indexes 0, 4 and 8.
                int _paramNum = Math.Min(parameters.Count - i, maxParameters);
                short[] values = GetBytesFromList(parameters, _paramNum, i);
                byte[] msg = BuildMessageWrite(_startAddress, values);
                ret.Add(msg);
            }
            return ret;
        }

    }
}
