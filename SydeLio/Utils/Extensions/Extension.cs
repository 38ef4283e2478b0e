/*
 * Byte-array and collection helpers for building device frames. The picker lookups return the
 * matching option, or else the first one. GetSlice and PutBytes cut and overwrite buffers with
 * bounds clamping. The Put/Add parameter helpers turn a numeric string into a scaled, big-endian
 * 16-bit field, either written in place at an offset or appended as an address-plus-value triple.
 * Hex, array-joining and display-formatting helpers round out the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;
using Mapsui.Tiling;
using SydeLio.Models;

namespace SydeLio.Utils.Extensions
{
    public static class Extension
    {

        /// <summary>
        /// Falls back to the first option when no value matches. First() throws
        /// InvalidOperationException if the list is empty.
        /// </summary>
        public static PickerInt GetFirstOrDefault(this IList<PickerInt> list, int key)
        {
            return list.FirstOrDefault(a => a.Value == key) ?? list.First();
        }

        public static PickerByte GetFirstOrDefault(this IList<PickerByte> list, byte key)
        {
            return list.FirstOrDefault(a => a.Value == key) ?? list.First();
        }
        public static PickerTwoBytes GetFirstOrDefault(this IList<PickerTwoBytes> list, byte MSB, byte LSB)
        {
            return list.FirstOrDefault(a => a.MSB == MSB && a.LSB == LSB) ?? list.First();
        }

        /// <summary>
        /// Bad input (null data, negative or past-end skip, length below -1) gives an empty array
        /// instead of an exception. A skip equal to the length also gives an empty result.
        /// </summary>
        public static byte[] GetSlice(this byte[] data, int skip = 0, int length = -1)
        {
            if (data == null || skip < 0 || skip > data.Length || length < -1)
            {
                return new byte[] { };
            }

            // A length of -1, or one that runs past the end, is clamped to the rest of the array.
            // For 10 bytes with skip 4 and length 10, the result is 6 bytes.
            if (length == -1 || length > (data.Length - skip))
            {
                length = data.Length - skip;
            }

            var slicedArray = new byte[length];
            Array.Copy(data, skip, slicedArray, 0, length);
            return slicedArray;
        }

        public static byte[] GetSlice(this byte[] data, FrameItem frameItem)
        {
            return data.GetSlice(frameItem.Offset, frameItem.LengthBytes);
        }

        /// <summary>
        /// Overwrites the given array in place and returns that same array. Bytes that would land
        /// at or past the end are dropped, so no resize or exception occurs.
        /// </summary>
        public static byte[] PutBytes(this byte[] data, byte[] dataToAdd, int pos = 0)
        {
            foreach (var bs in dataToAdd)
            {
                if (data.Length <= pos)
                {
                    break;
                }
                data[pos] = bs;
                pos++;
            }

            return data;
        }


        public static byte[] PutShortBytes(this byte[] data, string value, FrameItem frameItem)
        {
            try
            {
                // double.Parse uses the current culture. The parsed value is multiplied by Ratio
                // and truncated to a 16-bit integer. For "12.5" with Ratio 10, this gives 125, or
                // 0x007D.
                var bytes = BitConverter.GetBytes((Int16)(double.Parse(value) * frameItem.Ratio));
                // Reversal on little-endian hosts puts the high byte first, so 125 is written as
                // 00 7D.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                data = data.PutBytes(bytes, frameItem.Offset);
            }
            catch (Exception exc)
            {
                // A parse failure is only logged, and data is returned unchanged.
                Log.Debug("Failed to put bytes, " + exc.Message);
            }
            return data;
        }

        public static byte[] AddAsiParameterBytes(this byte[] data, string value, FrameItemAsi frameItem)
        {
            // The appended record is always three bytes: address, high byte, low byte. If parsing
            // fails, the triple is still appended, with zero value bytes.
            var bytesToAdd = new byte[3];
            try
            {
                bytesToAdd[0] = frameItem.Address;

                var bytes = BitConverter.GetBytes((Int16)(double.Parse(value) * frameItem.Ratio));
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                bytesToAdd[1] = bytes[0];
                bytesToAdd[2] = bytes[1];
            }
            catch (Exception exc)
            {
                Log.Debug("Failed to put bytes, " + exc.Message);
            }

            return ConcatArrays(data, bytesToAdd);
        }

        /// <summary>
        /// Builds the same address, high byte, low byte triple as AddAsiParameterBytes, from a
        /// FrameItemEggProtocol.
        /// </summary>
        public static byte[] AddEggProtocolParameterBytes(this byte[] data, string value, FrameItemEggProtocol frameItem)
        {
            var bytesToAdd = new byte[3];
            try
            {
                bytesToAdd[0] = frameItem.Address;

                var bytes = BitConverter.GetBytes((Int16)(double.Parse(value) * frameItem.Ratio));
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);

                bytesToAdd[1] = bytes[0];
                bytesToAdd[2] = bytes[1];
            }
            catch (Exception exc)
            {
                Log.Debug("Failed to put bytes, " + exc.Message);
            }

            return ConcatArrays(data, bytesToAdd);
        }

        /// <summary>
        /// BitConverter gives "01-AB", and swapping the dashes for spaces gives "01 AB". A null
        /// array gives an empty string.
        /// </summary>
        public static string HexStr(this byte[] bytes)
        {
            return (bytes == null ? string.Empty : BitConverter.ToString(bytes))
              .Replace("-", " ");
        }
        /// <summary>
        /// The inverse of HexStr: "01 AB" gives {0x01, 0xAB}. Any token that is not exactly two
        /// characters makes the whole result empty, and that includes an empty input string or a
        /// doubled space.
        /// </summary>
        public static byte[] HexBytes(this string text)
        {
            var byteArray = text?.Split(' ');
            var result = new byte[byteArray.Length];
            int i = 0;
            foreach (var by in byteArray)
            {
                if (by.Length != 2)
                {
                    return new byte[] { };
                }
                else
                {
                    // Two characters that are not hex digits make Convert throw a FormatException,
                    // which is not caught here.
                    byte hex = System.Convert.ToByte(System.Convert.ToInt32(by, 16));
                    result[i++] = hex;
                }
            }

            return result;
        }

        /// <summary>
        /// The output is sized to the total length, and each input is copied in order after the
        /// previous one. A null element makes the Sum throw.
        /// </summary>
        public static T[] ConcatArrays<T>(params T[][] list)
        {
            var result = new T[list.Sum(a => a.Length)];
            int offset = 0;
            for (int x = 0; x < list.Length; x++)
            {
                list[x].CopyTo(result, offset);
                offset += list[x].Length;
            }
            return result;
        }

        public static string GetDashedStr(this double value)
        {
            string str = "-.-";

            // double.MaxValue and both infinities are shown as "-.-". Any other value is shown
            // with one decimal, so 3.14159 gives "3.1".
            if (value != double.MaxValue && !double.IsInfinity(value))
            {
                str = string.Format("{0:F1}", value);
            }

            return str;
        }

        public static string Format(this string textToFormat, params object[] args)
        {
            return string.Format(textToFormat, args);
        }

        public static bool EqualsTo(this byte[] array1, byte[] array2)
        {
            // A null on either side returns false, even when both arrays are null.
            if(array1 == null || array2 == null || array1.Length != array2.Length)
            {
                return false;
            }

            for(int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                {
                    return false;
                }
            }

            return true;
        }

    }

    public static class ListExtensions
    {
        /// <summary>
        /// Yields chunks of at most size items, with the last one shorter. Seven items with size 3
        /// give chunks of 3, 3 and 1.
        /// </summary>
        public static IEnumerable<List<T>> Slice<T>(this IList<T> source, int size)
        {
            for (int i = 0; i < source.Count; i += size)
            {
                yield return source.Skip(i).Take(size).ToList();
            }
        }

        public static T[] ConcatArrays<T>(this T[][] arrays) => Extension.ConcatArrays(arrays);

        /// <summary>
        /// Delegates to GetSlice, so it clamps and returns empty arrays by the same rules instead
        /// of throwing.
        /// </summary>
        public static byte[] SubArray(this byte[] data, int index, int length) => data.GetSlice(index, length);

        public static void ToastResult(this string operation, bool success, int duration = 2500) => Util.ToastResult(operation, success, duration);
    }
}
