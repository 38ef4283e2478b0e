/*
 * Holds the torque settings block of a Bafang motor controller for editing: voltages as strings, a
 * zero-speed boost time and a list of speed rows. GetFrameData serialises them in that order, and
 * GetWriteFrame prefixes the torque write command and appends a CRC byte. There is no validation;
 * HasValidInputs is fixed at true, and text that fails to parse is written as 0.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using SydeLio.Models;
using SydeLio.State;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.DBCaches;
using SydeLio.MessageExtractors;

using static SydeLio.Utils.Extensions.Extension;
using static SydeLio.Utils.Texts.DBKey;

namespace SydeLio.ViewModels
{
    public class BafangMotorTorqueViewModel : SimpleBaseViewModel
    {
        public string _zeroSpeedBoostTime;
        public ObservableCollection<string> Voltages { get; set; }
        public ObservableCollection<BafangMotorTorqueSpeedValuesModel> Speeds { get; set; }

        public string ZeroSpeedBoostTime
        {
            get { return _zeroSpeedBoostTime; }
            set { SetProperty(ref _zeroSpeedBoostTime, value); }
        }

        public BafangMotorTorqueViewModel(BafangMotorExtractor extractor) : this(extractor.TorqueSettings) { }

        /// <summary>
        /// Decodes a raw byte block through the settings model, then reuses the model constructor.
        /// </summary>
        public BafangMotorTorqueViewModel(byte[] data) : this(new BafangMotorTorqueSettingsModel(data)) { }

        public bool IsEditable { get; set; } = true;

        public BafangMotorTorqueViewModel(BafangMotorTorqueSettingsModel data) : base()
        {

            Voltages = new ObservableCollection<string>();
            // Voltages keep the enumeration order of data.Voltages.Values, which is also the order
            // GetFrameData writes them.
            foreach (UInt16 value in data.Voltages.Values)
			{
				Voltages.Add(value.ToString());
			}

            ZeroSpeedBoostTime = data.ZeroSpeedBoostTime.ToString();

            Speeds = new ObservableCollection<BafangMotorTorqueSpeedValuesModel>();
            // Speed rows are the model's own objects, added as they stand; GetFrameData serialises
            // each with GetBytes.
            foreach (var value in data.Speeds.Values)
            {
                Speeds.Add(value);
            }

        }

        public bool HasValidInputs
        {
            get { return true; }
        }

        /// <summary>
        /// Layout: two big-endian bytes per voltage, one byte of boost time, then each speed row's
        /// bytes. For example, four voltages plus the boost time take 9 bytes before the speed
        /// rows.
        /// </summary>
        public byte[] GetFrameData()
        {
            byte[] data = new byte[0];

            foreach (string v in Voltages)
            {
                data = ConcatArrays<byte>(data, BytesU16T(v));
            }

            data = ConcatArrays<byte>(data, GetBytesU8T(ZeroSpeedBoostTime));

            foreach (var s in Speeds)
            {
                data = ConcatArrays<byte>(data, s.GetBytes());
            }

            return data;
        }

        /// <summary>
        /// A failed parse, e.g. "70000" or "abc", leaves 0. "1000" gives 0x03 0xE8, reversed on
        /// little-endian hosts so the high byte comes first.
        /// </summary>
        private byte[] BytesU16T(string value)
        {
            UInt16 val;
            UInt16.TryParse(value, out val);

            byte[] bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        /// <summary>
        /// Single byte; text outside 0..255 or non-numeric yields 0.
        /// </summary>
        private byte[] GetBytesU8T(string value)
        {
            byte val;
            byte.TryParse(value, out val);
            return new byte[] { val };
        }


        public byte[] GetWriteFrame()
        {
            // The zero placeholder is part of the frame passed to GetCalculatedCRC and is then
            // overwritten with the CRC.
            var writeFrame = Extension.ConcatArrays<byte>(Request.bafangTorqueWriteCommand, GetFrameData(), new byte[1]);
            writeFrame[writeFrame.Length - 1] = BafangMotorExtractor.GetCalculatedCRC(writeFrame);
            return writeFrame;
        }

    }

}
