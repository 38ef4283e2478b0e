/*
 * Edits the basic parameter block of a Bafang motor controller. The constructor turns a decoded
 * model into editable strings, picker selections and ten assist rows, and bindings update these
 * through SetProperty. ValidInputs checks the text against limits from the cached motor version
 * record and shows an alert on the first failure. getDataFrame then packs the fields into a
 * 24-byte payload, and getWriteFrame wraps it with the basic write command and a trailing CRC
 * byte. getDataFrame parses with Byte.Parse, so it relies on ValidInputs having passed first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using SydeLio.Models;
using SydeLio.Utils.DBCaches;
using SydeLio.Utils.Definitions;
using SydeLio.MessageExtractors;
using SydeLio.Languages;
using Acr.UserDialogs;

using static SydeLio.Utils.Definitions.BafangDefinitions;
using static SydeLio.Utils.Extensions.Extension;
using static SydeLio.Utils.Requests.Request;
using static SydeLio.Utils.Texts.DBKey;

namespace SydeLio.ViewModels
{
    public class BafangMotorBasicViewModel : BafangMotorBaseViewModel
    {
        public override string TAG => "Basic";

        public string lowBatteryProtect;
        public string limitedCurrent;
        public string speedMeterSignal;

        private PickerByte selectedWheelDiameter;
        private PickerByte selectedSpeedMeterModel;

        /// <summary>
        /// Exactly ten rows, one per assist level, each holding current-limit and speed-limit text;
        /// ValidInputs and getDataFrame index rows 0 to 9 directly.
        /// </summary>
        public ObservableCollection<BafangAssistLimitViewModel> Assists { get; set; }

        public IList<PickerByte> WheelDiameterList
        {
            get
            {
                return BafangWheelDiameterEntries;
            }
        }

        public IList<PickerByte> SpeedMeterModelList
        {
            get
            {
                return BafangSpeedMeterModelEntries;
            }
        }

        /// <summary>
        /// Convenience constructor that takes the decoded basic block from an extractor.
        /// </summary>
        public BafangMotorBasicViewModel(BafangMotorExtractor extractor) : this(extractor.Basic)
        {

        }

        public override bool IsEditable { get; set; } = true;

        /// <summary>
        /// Numbers become strings for entry fields, and enum-like bytes are matched to picker
        /// entries by value.
        /// </summary>
        public BafangMotorBasicViewModel(BafangMotorBasicModel data) : base()
        {

            Assists = GetAssitsObservable(data.AssistLimitedCurrent, data.AssistLimitedSpeed);

            LowBatteryProtect = data.LowBatteryProtect.ToString();
            LimitedCurrent = data.LimitedCurrent.ToString();
            SelectedWheelDiameter = BafangWheelDiameterEntries.GetFirstOrDefault(data.WheelDiameter);
            SelectedSpeedMeterModel = BafangSpeedMeterModelEntries.GetFirstOrDefault(data.SpeedMeterModel);
            SpeedMeterSignal = data.SpeedMeterSignal.ToString();

        }

        /// <summary>
        /// Builds the ten assist rows. When both lists hold exactly 10 values, they are paired by
        /// index. Otherwise both limits default to j*10, e.g. row 3 gets (30, 30) and row 9 gets
        /// (90, 90). Both lists are dereferenced for Count before the check.
        /// </summary>
        private ObservableCollection<BafangAssistLimitViewModel> GetAssitsObservable(IList<byte> currentList = null, IList<byte> speedList = null)
        {

            var result = new ObservableCollection<BafangAssistLimitViewModel>();

            if (currentList.Count == speedList.Count && currentList.Count == 10)
            {

                for (int i = 0; i < 10; i++)
                {

                    result.Add(new BafangAssistLimitViewModel(currentList[i], speedList[i]));

                }

            }
            else
            {

                for (int j = 0; j < 10; j++)
                {

                    result.Add(new BafangAssistLimitViewModel((byte)(j * 10), (byte)(j * 10)));

                }

            }

            return result;
        }

        public string LowBatteryProtect
        {
            get { return lowBatteryProtect; }
            set { SetProperty(ref lowBatteryProtect, value); }
        }

        public string LimitedCurrent
        {
            get { return limitedCurrent; }
            set { SetProperty(ref limitedCurrent, value); }
        }

        public string SpeedMeterSignal
        {
            get { return speedMeterSignal; }
            set { SetProperty(ref speedMeterSignal, value); }
        }

        public PickerByte SelectedWheelDiameter
        {
            get
            {
                return this.selectedWheelDiameter;
            }
            set
            {
                SetProperty(ref selectedWheelDiameter, value);
            }
        }

        public PickerByte SelectedSpeedMeterModel
        {
            get
            {
                return this.selectedSpeedMeterModel;
            }
            set
            {
                SetProperty(ref selectedSpeedMeterModel, value);
            }
        }

        public override bool ValidInputs()
        {
            // Loads the motor version from DBCache under BAFANG_VERSION; its voltage class indexes
            // the protection-interval table, and its MaxCurrent bounds the current limit.
            BafangMotorVersionModel version = new BafangMotorExtractor(DBCache.Get(BAFANG_VERSION)).Version;
			BafangVoltageProtectionInterval def = BafangVoltageProtectionDefinitions[(int)version.Voltage];

			byte lowBat;
			// The text must parse as a byte and lie within the inclusive interval. For example,
			// with 30..42, "42" passes while "43" and "abc" fail.
			if (!Byte.TryParse(LowBatteryProtect, out lowBat) || lowBat > def.ProtectionIntervalHighV || lowBat < def.ProtectionIntervalLowV)
			{
				// The alert is posted to the UI thread and not awaited; the method returns false
				// at once while the dialog shows.
				Device.BeginInvokeOnMainThread(async () =>
				{
					await UserDialogs.Instance.AlertAsync(String.Format(AppResources.BafangInputErrorAlertVoltage, def.ProtectionIntervalLowV, def.ProtectionIntervalHighV), AppResources.Error, AppResources.PopupOkAction);
				});
				return false;
			}

			byte limCurr;
			// Only an upper bound applies here; any byte up to version.MaxCurrent, including 0, is
			// accepted.
			if (!Byte.TryParse(LimitedCurrent, out limCurr) || limCurr > version.MaxCurrent)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await UserDialogs.Instance.AlertAsync(String.Format(AppResources.BafangInputErrorAlertCurrent, version.MaxCurrent), AppResources.Error, AppResources.PopupOkAction);
				});
				return false;
			}

			byte spSig;
			// Only checked as a byte; getDataFrame later keeps just its low six bits.
			if (!Byte.TryParse(SpeedMeterSignal, out spSig))
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await UserDialogs.Instance.AlertAsync(String.Format(AppResources.BafangInputErrorAlertGeneric, SpeedMeterSignal), AppResources.Error, AppResources.PopupOkAction);
				});
				return false;
			}

			// spSig is reused as a scratch target; only parseability is checked, with no range for
			// assist limits.
			for (int i = 0; i < 10; i++)
			{
				if (!Byte.TryParse(Assists[i].CurrentLimit, out spSig))
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await UserDialogs.Instance.AlertAsync(String.Format(AppResources.BafangInputErrorAlertGeneric, Assists[i].CurrentLimit), AppResources.Error, AppResources.PopupOkAction);
					});
					return false;
				}
				if (!Byte.TryParse(Assists[i].SpeedLimit, out spSig))
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await UserDialogs.Instance.AlertAsync(String.Format(AppResources.BafangInputErrorAlertGeneric, Assists[i].SpeedLimit), AppResources.Error, AppResources.PopupOkAction);
					});
					return false;
				}
			}

			return true;
        }

        public override byte[] getDataFrame()
        {

            // Layout: [0] low-battery protect, [1] limited current, [2..11] assist current limits,
            // [12..21] assist speed limits, [22] wheel diameter, [23] speed-meter model combined
            // with signal count.
            byte[] dataFrame = new byte[24];

            dataFrame[0] = Byte.Parse(LowBatteryProtect);
			dataFrame[1] = Byte.Parse(LimitedCurrent);

			int i = 2;
            for (int j = 0; j < 10; j++)
            {
                dataFrame[i + j] = Byte.Parse(this.Assists[j].CurrentLimit);
                dataFrame[i + 10 + j] = Byte.Parse(this.Assists[j].SpeedLimit);
            }

            // Both picker selections must be set, since their Value is read directly.
            dataFrame[22] = this.selectedWheelDiameter.Value;

            // The model value is ORed with the signal masked to six bits. For example, a signal of
            // 70 (0x46) keeps only 6, and with a model value of 0x40 the byte is 0x46.
            dataFrame[23] = (byte)(selectedSpeedMeterModel.Value | (Byte.Parse(SpeedMeterSignal) & 0x3F));

            return dataFrame;
        }

        public override byte[] getWriteFrame()
        {
            // Appends one zero placeholder to command plus payload, then overwrites it with the
            // CRC computed by GetCalculatedCRC over the whole frame.
            var writeFrame = ConcatArrays<byte>(bafangBasicWriteCommand, getDataFrame(), new byte[1]);
            writeFrame[writeFrame.Length - 1] = BafangMotorExtractor.GetCalculatedCRC(writeFrame);
            return writeFrame;
        }
    }

}
