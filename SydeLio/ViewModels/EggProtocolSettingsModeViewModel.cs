/*
 * Holds one mode's eight controller settings as display strings and converts them to and from a
 * byte list. The byte-array constructor decodes counted three-byte entries into scaled strings.
 * GetBytes walks EggParamList and, through GetEggProtocolValue and GetValue, turns each string
 * back into a raw signed 16-bit value. Ratio scales in both directions: it multiplies when
 * decoding and divides when encoding.
 */
using System;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using Frame = SydeLio.Utils.Frames.Frame;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Texts;
using Xamarin.Forms;

using static SydeLio.Utils.Definitions.EggProtocolDefinitions;

namespace SydeLio.ViewModels
{
    public class EggProtocolSettingsModeViewModel : SimpleBaseViewModel
    {
        /// <summary>
        /// Settings are kept as text for direct binding. Each stays null until a decoded entry sets
        /// it, and GetValue treats null or unparsable text as 0.
        /// </summary>
        public string MotorCurrentLimit { get; set; }
        public string BatteryCurrentLimit { get; set; }
        public string ThrottleMaxPower { get; set; }
        public string PasMaxPower { get; set; }
        public string ThrottleMaxSpeed { get; set; }
        public string PasMaxSpeed { get; set; }
        public string RegenRatio { get; set; }
        public string FieldWeakening { get; set; }

        public EggProtocolSettingsModeViewModel() {
        }
        /// <summary>
        /// In the slice from GetSlice(offset), byte 0 is the entry count and byte 1 is an address
        /// byte shared by all entries. Entry i takes three bytes at 2 + 3*i, so entry 1 starts at
        /// position 5.
        /// </summary>
        public EggProtocolSettingsModeViewModel(byte[] _data, int offset = 2)
        {
            byte[] data = _data.GetSlice(offset);
            try
            {
                byte address = data[1];
                for (int i = 0; i < data[0]; i++)
                {
                    int pos = 2 + 3 * i;
                    byte lowAddress = data[pos];
                    // The two bytes form a signed big-endian 16-bit value: 0xFF, 0x38 gives 65336,
                    // and the short cast turns that into -200 before Ratio scaling.
                    short val = (short)(256 * data[pos + 1] + data[pos + 2]);

                    // The key puts the shared address byte above the entry's low byte, and keys
                    // that match no case are skipped silently.
                    switch(256 * address + lowAddress)
                    {
                        case (byte)EggProtocolAddresses.MotorCurrentLimit :
                            // Only this setting keeps its fractional part; the others format with
                            // F0, so 12.4 shows as 12 there.
                            MotorCurrentLimit = $"{val * Frame.EggProtocolSettings.MotorCurrentLimit.Ratio}";
                            break;
                        case (byte)EggProtocolAddresses.BatteryCurrentLimit :
                            BatteryCurrentLimit = $"{val * Frame.EggProtocolSettings.BatteryCurrentLimit.Ratio:F0}";
                            break;
                        case (byte)EggProtocolAddresses.ThrottleMaxPower :
                            ThrottleMaxPower = $"{val * Frame.EggProtocolSettings.ThrottleMaxPower.Ratio:F0}";
                            break;
                        case (byte)EggProtocolAddresses.PasMaxPower :
                            PasMaxPower = $"{val * Frame.EggProtocolSettings.PasMaxPower.Ratio:F0}";
                            break;
                        case (byte)EggProtocolAddresses.ThrottleMaxSpeed :
                            ThrottleMaxSpeed = $"{val * Frame.EggProtocolSettings.ThrottleMaxSpeed.Ratio:F0}";
                            break;
                        case (byte)EggProtocolAddresses.PasMaxSpeed :
                            PasMaxSpeed = $"{val * Frame.EggProtocolSettings.PasMaxSpeed.Ratio:F0}";
                            break;
                        case (byte)EggProtocolAddresses.RegenRatio :
                            RegenRatio = $"{val * Frame.EggProtocolSettings.RegenRatio.Ratio:F0}";
                            break;
                        case (byte)EggProtocolAddresses.FieldWeakening :
                            FieldWeakening = $"{val * Frame.EggProtocolSettings.FieldWeakening.Ratio:F0}";
                            break;
                    }
                }
            } catch (Exception ex) 
            {
                // A short array throws out of the loop, so entries decoded before the failure stay
                // set and the rest stay null.
                Log.Error($"EggProtocolSettingsExtraction error {ex.Message}\n {ex}");
            }
        }


        /// <summary>
        /// Maps the item's address to its string property. An unknown address is logged and gives
        /// 0, so GetBytes still writes a zero value for that entry.
        /// </summary>
        private short GetEggProtocolValue(FrameItemEggProtocol frameItem)
        {
            switch ((EggProtocolAddresses) frameItem.Address) {
                case EggProtocolAddresses.MotorCurrentLimit :
                    return GetValue(MotorCurrentLimit, frameItem);
                case EggProtocolAddresses.BatteryCurrentLimit :
                    return GetValue(BatteryCurrentLimit, frameItem);
                case EggProtocolAddresses.ThrottleMaxPower :
                    return GetValue(ThrottleMaxPower, frameItem);
                case EggProtocolAddresses.PasMaxPower :
                    return GetValue(PasMaxPower, frameItem);
                case EggProtocolAddresses.ThrottleMaxSpeed :
                    return GetValue(ThrottleMaxSpeed, frameItem);
                case EggProtocolAddresses.PasMaxSpeed :
                    return GetValue(PasMaxSpeed, frameItem);
                case EggProtocolAddresses.RegenRatio :
                    return GetValue(RegenRatio, frameItem);
                case EggProtocolAddresses.FieldWeakening :
                    return GetValue(FieldWeakening, frameItem);
                default:
                    Log.Error($"GetEggProtocolValue error for address {frameItem.Address}");
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same signed big-endian decoding as the constructor, applied to data's first two
        /// bytes, and leaves the scaled result unrounded.
        /// </summary>
        public static double ExtractValue(byte[] data, FrameItemEggProtocol frameItem)
        {
            return ((short)(256 * data[0] + data[1])) * frameItem.Ratio;
        }

        /// <summary>
        /// Divides by Ratio and truncates toward zero, so text 30 with Ratio 0.5 gives 60. Null or
        /// non-numeric text gives 0 because TryParse leaves val at 0.
        /// </summary>
        public static short GetValue(string field, FrameItemEggProtocol frameItem)
        {
            double val = 0;
            if (!double.TryParse(field, out val)) return (short) val;
            return (short)((double)val / (double)frameItem.Ratio);
        }
        public byte[] GetBytes()
        {
            byte[] data = new byte[2 + EggParamList.Count * 3];
            data[0] = (byte)EggParamList.Count;
            // Writing 0 here means that a reparse identifies each entry by its low address byte
            // alone.
            data[1] = (byte)0;
            int i = 0;
            foreach(FrameItemEggProtocol item in EggParamList)
            {
                int pos = 2 + 3 * i;
                data[pos] = (byte)(item.Address % 256);
                short val = GetEggProtocolValue(item);
                // High and low bytes of the two's-complement value, so negative values
                // round-trip through these two bytes as well.
                data[pos + 1] = (byte)((val >> 8) & 0xFF);
                data[pos + 2] = (byte)(val & 0xFF);
                i++;
            }
            return data;
        }
    }
}
