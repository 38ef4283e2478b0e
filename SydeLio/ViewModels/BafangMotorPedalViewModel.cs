/*
 * Edits the pedal-assist parameter block of a Bafang motor controller. The constructor turns a
 * decoded pedal model into picker selections and numeric strings that the UI binds to through
 * SetProperty. ValidInputs only checks that each numeric string parses as a byte. getDataFrame
 * emits an 11-byte payload, and getWriteFrame prefixes the pedal write command and appends a CRC
 * byte. Because getDataFrame uses Byte.Parse, it expects ValidInputs to have returned true.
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
    public class BafangMotorPedalViewModel : BafangMotorBaseViewModel
    {
        public override string TAG => "Pedal";

        /// <summary>
        /// Backing fields for the text properties below; assigning them directly skips SetProperty
        /// and so raises no change notification.
        /// </summary>
        public string startCurrent;
        public string startupDegree;
        public string timeOfStop;
        public string currentDecay;
        public string stopDecay;
        public string keepCurrent;

        /// <summary>
        /// Picker selections; getDataFrame reads their Value, so each must be set before building a
        /// frame.
        /// </summary>
        private PickerByte selectedPedalType;
        private PickerByte selectedDesignatedAssist;
        private PickerByte selectedSpeedLimit;
        private PickerByte selectedSlowStartMode;
        private PickerByte selectedWorkMode;

        /// <summary>
        /// Convenience constructor that takes the decoded pedal block from an extractor.
        /// </summary>
        public BafangMotorPedalViewModel(BafangMotorExtractor extractor) : this(extractor.Pedal) { }

        public override bool IsEditable { get; set; } = true;

        /// <summary>
        /// Picker fields are matched to definition entries by stored byte value; numeric fields
        /// become editable strings.
        /// </summary>
        public BafangMotorPedalViewModel(BafangMotorPedalModel data) : base()
        {
            SelectedPedalType = BafangPedalTypeEntries.GetFirstOrDefault(data.PedalType);
            SelectedDesignatedAssist = BafangDesignatedAssistEntries.GetFirstOrDefault(data.DesignatedAssist);
            SelectedSpeedLimit = BafangSpeedLimitEntries.GetFirstOrDefault(data.SpeedLimit);
            StartCurrent = data.StartCurrent.ToString();
            SelectedSlowStartMode = BafangSlowStartModeEntries.GetFirstOrDefault(data.SlowStartMode);
            StartupDegree = data.StartupDegree.ToString();
            SelectedWorkMode = BafangWorkModeEntries.GetFirstOrDefault(data.WorkMode);
            TimeOfStop = data.TimeOfStop.ToString();
            CurrentDecay = data.CurrentDecay.ToString();
            StopDecay = data.StopDecay.ToString();
            KeepCurrent = data.KeepCurrent.ToString();
        }

        /// <summary>
        /// Item sources for the pickers; each returns the shared definition list that the
        /// constructor also searches.
        /// </summary>
        public IList<PickerByte> PedalTypeList
        {
            get
            {
                return BafangPedalTypeEntries;
            }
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

        public IList<PickerByte> SlowStartModeList
        {
            get
            {
                return BafangSlowStartModeEntries;
            }
        }

        public IList<PickerByte> WorkModeList
        {
            get
            {
                return BafangWorkModeEntries;
            }
        }

        public string StartCurrent
        {
            get { return startCurrent; }
            set { SetProperty(ref startCurrent, value); }
        }

        public string StartupDegree
        {
            get { return startupDegree; }
            set { SetProperty(ref startupDegree, value); }
        }

        public string TimeOfStop
        {
            get { return timeOfStop; }
            set { SetProperty(ref timeOfStop, value); }
        }

        public string CurrentDecay
        {
            get { return currentDecay; }
            set { SetProperty(ref currentDecay, value); }
        }

        public string StopDecay
        {
            get { return stopDecay; }
            set { SetProperty(ref stopDecay, value); }
        }

        public string KeepCurrent
        {
            get { return keepCurrent; }
            set { SetProperty(ref keepCurrent, value); }
        }

        public PickerByte SelectedPedalType
        {
            get
            {
                return this.selectedPedalType;
            }
            set
            {
                SetProperty(ref selectedPedalType, value);
            }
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

        public PickerByte SelectedSlowStartMode
        {
            get
            {
                return this.selectedSlowStartMode;
            }
            set
            {
                SetProperty(ref selectedSlowStartMode, value);
            }
        }

        public PickerByte SelectedWorkMode
        {
            get
            {
                return this.selectedWorkMode;
            }
            set
            {
                SetProperty(ref selectedWorkMode, value);
            }
        }
        /// <summary>
        /// Parses the six text fields as bytes; null, non-numeric or out-of-range text such as
        /// "256" throws, and the catch turns that into false. Unlike the basic block, no alert is
        /// shown and no value range is checked.
        /// </summary>
        public override bool  ValidInputs()
        {
            bool isValid = true;
            try
            {
                Byte.Parse(this.StartCurrent);
                Byte.Parse(this.StartupDegree);
                Byte.Parse(this.TimeOfStop);
                Byte.Parse(this.CurrentDecay);
                Byte.Parse(this.StopDecay);
                Byte.Parse(this.KeepCurrent);
            }
            catch
            {
                isValid = false;
            }
            return isValid;
        }
        /// <summary>
        /// Byte order: pedal type, designated assist, speed limit, start current, slow-start mode,
        /// startup degree, work mode, time of stop, current decay, stop decay, keep current.
        /// </summary>
        public override byte[] getDataFrame()
		{
			return new byte[] { this.selectedPedalType.Value,
							  this.SelectedDesignatedAssist.Value,
							  this.SelectedSpeedLimit.Value,
							  Byte.Parse(this.StartCurrent),
							  this.SelectedSlowStartMode.Value,
							  Byte.Parse(this.StartupDegree),
							  this.SelectedWorkMode.Value,
							  Byte.Parse(this.TimeOfStop),
							  Byte.Parse(this.CurrentDecay),
							  Byte.Parse(this.StopDecay),
							  Byte.Parse(this.KeepCurrent) };
		}

		/// <summary>
		/// Command plus payload plus one zero placeholder; the CRC is computed over that whole
		/// frame and written into the last byte.
		/// </summary>
		public override byte[] getWriteFrame()
		{
			var writeFrame = Extension.ConcatArrays<byte>(Request.bafangPedalWriteCommand, getDataFrame(), new byte[1]);
			writeFrame[writeFrame.Length - 1] = BafangMotorExtractor.GetCalculatedCRC(writeFrame);
			return writeFrame;
		}
	}
}
