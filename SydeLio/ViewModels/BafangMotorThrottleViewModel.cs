/*
 * Edits the throttle parameter block of a Bafang motor controller, following the same pattern as
 * the pedal block. The constructor loads voltages and start current as strings and three enum-like
 * bytes as picker selections. ValidInputs checks that the three strings parse as bytes.
 * getDataFrame packs a 6-byte payload, and getWriteFrame adds the throttle write command and a CRC
 * byte.
 */
using System;
using System.Collections.Generic;
using SydeLio.Models;
using SydeLio.Utils.Requests;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Extensions;
using SydeLio.MessageExtractors;

using static SydeLio.Utils.Definitions.BafangDefinitions;

namespace SydeLio.ViewModels
{
    public class BafangMotorThrottleViewModel : BafangMotorBaseViewModel
    {
        public override string TAG => "Throttle";

        /// <summary>
        /// Backing fields for the bound text properties; writing them directly bypasses change
        /// notification.
        /// </summary>
        public string startCurrent;
        public string throttleStartVoltage;
        public string throttleEndVoltage;

        /// <summary>
        /// Picker selections; getDataFrame dereferences their Value, so each needs a selection.
        /// </summary>
        private PickerByte selectedDesignatedAssist;
        private PickerByte selectedSpeedLimit;
        private PickerByte selectedThrottleMode;

        /// <summary>
        /// Convenience constructor that takes the decoded throttle block from an extractor.
        /// </summary>
        public BafangMotorThrottleViewModel(BafangMotorExtractor extractor) : this(extractor.Throttle) { }

        public override bool IsEditable { get; set; } = true;

        /// <summary>
        /// Numbers become editable strings, and picker fields are looked up by their stored byte
        /// value.
        /// </summary>
        public BafangMotorThrottleViewModel(BafangMotorThrottleModel data) : base()
        {
            ThrottleStartVoltage = data.ThrottleStartVoltage.ToString();
            ThrottleEndVoltage = data.ThrottleEndVoltage.ToString();
            SelectedThrottleMode = BafangThrottleModeEntries.GetFirstOrDefault(data.ThrottleMode);
            SelectedDesignatedAssist = BafangDesignatedAssistEntries.GetFirstOrDefault(data.DesignatedAssist);
            SelectedSpeedLimit = BafangSpeedLimitEntries.GetFirstOrDefault(data.SpeedLimit);
            StartCurrent = data.StartCurrent.ToString();
        }

        public IList<PickerByte> DesignatedAssistList
        {
            get
            {
                return BafangDesignatedAssistEntries;
            }
        }

        public IList<PickerByte> SpeedLimitList
        {
            get
            {
                return BafangSpeedLimitEntries;
            }
        }

        public IList<PickerByte> ThrottleModeList
        {
            get
            {
                return BafangThrottleModeEntries;
            }
        }

        public string StartCurrent
        {
            get { return startCurrent; }
            set { SetProperty(ref startCurrent, value); }
        }

        public string ThrottleStartVoltage
        {
            get { return throttleStartVoltage; }
            set { SetProperty(ref throttleStartVoltage, value); }
        }

        public string ThrottleEndVoltage
        {
            get { return throttleEndVoltage; }
            set { SetProperty(ref throttleEndVoltage, value); }
        }

        public PickerByte SelectedDesignatedAssist
        {
            get
            {
                return this.selectedDesignatedAssist;
            }
            set
            {
                SetProperty(ref selectedDesignatedAssist, value);
            }
        }

        public PickerByte SelectedSpeedLimit
        {
            get
            {
                return this.selectedSpeedLimit;
            }
            set
            {
                SetProperty(ref selectedSpeedLimit, value);
            }
        }

        public PickerByte SelectedThrottleMode
        {
            get
            {
                return this.selectedThrottleMode;
            }
            set
            {
                SetProperty(ref selectedThrottleMode, value);
            }
        }
        /// <summary>
        /// Returns false if any of the three strings is null, non-numeric or outside 0..255, e.g.
        /// "300"; pickers are not checked and no alert is shown.
        /// </summary>
        public override bool ValidInputs()
        {
            bool isValid = true;
            try
            {
                Byte.Parse(ThrottleStartVoltage);
                Byte.Parse(ThrottleEndVoltage);
                Byte.Parse(StartCurrent);
            }
            catch
            {
                isValid = false;
            }
            return isValid;
        }
        /// <summary>
        /// Byte order: throttle start voltage, throttle end voltage, throttle mode, designated
        /// assist, speed limit, start current.
        /// </summary>
        public override byte[] getDataFrame()
        {
            return new byte[] { Byte.Parse(this.ThrottleStartVoltage),
							  Byte.Parse(this.ThrottleEndVoltage),
							  this.SelectedThrottleMode.Value,
							  this.SelectedDesignatedAssist.Value,
							  this.SelectedSpeedLimit.Value,
							  Byte.Parse(this.StartCurrent) };
        }

        /// <summary>
        /// The zero placeholder at the end is included when GetCalculatedCRC runs, then replaced by
        /// the CRC.
        /// </summary>
        public override byte[] getWriteFrame()
        {
            var writeFrame = Extension.ConcatArrays<byte>(Request.bafangThrottleWriteCommand, getDataFrame(), new byte[1]);
            writeFrame[writeFrame.Length - 1] = BafangMotorExtractor.GetCalculatedCRC(writeFrame);
            return writeFrame;
        }
    }
}
