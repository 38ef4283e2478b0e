/*
 * Holds editable road and off-road ASI settings, checks them, and turns them into controller write
 * requests or cached commands. Raw bytes or models pass through a constructor chain that ends with
 * mode view models assigned to Road and OffRoad, replacing the AsiDefinitions defaults.
 * ValidInputs checks both modes by parsing their strings. getDataFrame packs a mode into an
 * 11-byte frame at the offsets from Frame.AsiSettings, and the write and store methods all build
 * on that frame, so they throw on text that does not parse unless ValidInputs was checked first.
 */
using SydeLio.MessageExtractors;
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using SydeLio.Utils.Requests;
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using SydeLio.Utils.DBCaches;
using SydeLio.Services;
using SydeLio.Utils.RequestHelpers;
using SydeLio.Messages;
using SydeLio.Utils.Texts;
using Microcharts;
using SQLite;
using SkiaSharp;
using SydeLio.Views;
using SydeLio.State;
using Frame = SydeLio.Utils.Frames.Frame;

namespace SydeLio.ViewModels
{
    class AsiSettingsViewModel : SimpleBaseViewModel
    {
        public bool IsAdvancedBtnVisible
        {
            get
            {
                // Recomputed on every read: needs IsEditable, plus either debug mode or the
                // current user's permission.
                return IsEditable & (App.isDebugMode || AppState.Instance.CurrentUser.CanSeeAsiAdvncedBtn);
            }
        }

        public ICommand OpenAsiAdvancedSettingsCommand { get; set; }
        
        /// <summary>
        /// Extracts a model from each byte array with AsiSettingsExtractor, then continues through
        /// the model constructor.
        /// </summary>
        public AsiSettingsViewModel(INavigation nav, byte[] dataRoad, byte[] dataOffRoad) : this(nav, new MessageExtractors.AsiSettingsExtractor(dataRoad, 2).Extract, new AsiSettingsExtractor(dataOffRoad, 2).Extract)
        {
        }
        public AsiSettingsViewModel(INavigation nav, AsiSettingsModel dataRoad, AsiSettingsModel dataOffRoad) : this(nav, new AsiSettingsModeViewModel(dataRoad), new AsiSettingsModeViewModel(dataOffRoad))
        {
            Road = new AsiSettingsModeViewModel(dataRoad);
            OffRoad = new AsiSettingsModeViewModel(dataOffRoad);
        }

        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Defaults used until a constructor assigns Road and OffRoad.
        /// </summary>
        AsiSettingsModeViewModel _road = AsiDefinitions.RoadDefault;
        AsiSettingsModeViewModel _offRoad = AsiDefinitions.OffRoadDefault;

        INavigation _nav;
        public AsiSettingsViewModel(INavigation nav, AsiSettingsModeViewModel dataRoad, AsiSettingsModeViewModel dataOffRoad)
        {
            Road = dataRoad;
            OffRoad = dataOffRoad;
            _nav = nav;
            OpenAsiAdvancedSettingsCommand = new Command(ExecuteOpenAsiAdvancedSettings);

        }

        void ExecuteOpenAsiAdvancedSettings(object obj)
        {
            _nav.PushAsync(new AsiAdvancedSettingsPage());
        }

        public AsiSettingsModeViewModel Road
        {
            get
            {
                return _road;
            }
            set => SetProperty(ref _road, value);
        }
        public AsiSettingsModeViewModel OffRoad
        {
            get
            {
                return _offRoad;
            }
            set => SetProperty(ref _offRoad, value);
        }







        /// <summary>
        /// ThrottleMaxPower, PasMaxPower and MotorCurrent must parse as ushort, and the other
        /// fields as byte (0–255). RegenRatio is also capped at 100, BatteryCurrentLimit at 250 and
        /// FieldWeakening at 50. Null, empty, negative or decimal text makes a parse throw, and the
        /// catch returns false. For example, FieldWeakening "60" parses but fails its cap.
        /// </summary>
        public bool ValitdateMode(AsiSettingsModeViewModel data)
        {
            bool status = true;
            try
            {
                ushort.Parse(data.ThrottleMaxPower);
                ushort.Parse(data.PasMaxPower);
                ushort.Parse(data.MotorCurrent);
                byte.Parse(data.RegenRatio);
                byte.Parse(data.ThrottleMaxSpeed);
                byte.Parse(data.PasMaxSpeed);
                byte.Parse(data.BatteryCurrentLimit);
                byte.Parse(data.FieldWeakening);

                if ((byte.Parse(data.RegenRatio) > 100) ||
                    (byte.Parse(data.BatteryCurrentLimit) > 250) ||
                    (byte.Parse(data.FieldWeakening) > 50))
                {
                    status = false;
                }

            }
            catch
            {
                status = false;
            }
            return status;
        }

        public bool ValidInputs
        {
            get
            {

                if (ValitdateMode(Road) && ValitdateMode(OffRoad))
                {
                    return true;
                }
                return false;

            }
        }


        public RequestModel GetRoadWriteRequest()
        {

            // Clones the road write template with this mode's frame as its payload.
            return Request.AsiSettingsRoadWrite.Clone(getDataFrame(Road));
        }
        public RequestModel GetOffRoadWriteRequest()
        {
            return Request.AsiSettingsOffRoadWrite.Clone(getDataFrame(OffRoad));
        }




        public byte[] getDataFrame(AsiSettingsModeViewModel data)
        {
            // Starts from 11 zero bytes, so any byte that no field covers stays 0.
            byte[] bytes = new byte[11];

            var val = BitConverter.GetBytes(ushort.Parse(data.ThrottleMaxPower));
            // PutBytes is chained on its return value. Each ushort is written in BitConverter's
            // byte order, which is little-endian on usual devices, so "500" (0x01F4) lands as
            // 0xF4, 0x01 at its offset.
            var dataW = bytes.PutBytes(BitConverter.GetBytes(ushort.Parse(data.ThrottleMaxPower)), Frame.AsiSettings.ThrottleMaxPower.Offset).PutBytes(BitConverter.GetBytes(ushort.Parse(data.PasMaxPower)), Frame.AsiSettings.PasMaxPower.Offset).PutBytes(BitConverter.GetBytes(ushort.Parse(data.MotorCurrent)), Frame.AsiSettings.MotorCurrent.Offset);

            // The single-byte fields are written straight to their offsets after the ushort
            // fields.
            dataW[Frame.AsiSettings.RegenRatio.Offset] = byte.Parse(data.RegenRatio);
            dataW[Frame.AsiSettings.ThrottleMaxSpeed.Offset] = byte.Parse(data.ThrottleMaxSpeed);
            dataW[Frame.AsiSettings.PasMaxSpeed.Offset] = byte.Parse(data.PasMaxSpeed);
            dataW[Frame.AsiSettings.BatteryCurrentLimit.Offset] = byte.Parse(data.BatteryCurrentLimit);
            dataW[Frame.AsiSettings.FieldWeakening.Offset] = byte.Parse(data.FieldWeakening);
            return dataW;


        }
        /// <summary>
        /// Keeps the bits selected by the item's Mask, then shifts them left by Shift. With Mask
        /// 0x0F and Shift 4, the value 0x3A becomes 0xA0.
        /// </summary>
        byte MaskByte(byte value, FrameItem frameItem)
        {
            return (byte)((value & frameItem.Mask) << frameItem.Shift);
        }

        /// <summary>
        /// Returns true when either mode's FieldWeakening exceeds 25, or when either one does not
        /// parse. For example, road "20" with off-road "30" gives true.
        /// </summary>
        internal bool ShowFieldWeakeningWarning()
        {
            bool status = false;

            try
            {

                if ((byte.Parse(Road.FieldWeakening) > 25) ||
                    (byte.Parse(OffRoad.FieldWeakening) > 25))
                {
                    status = true;
                }

            }
            catch
            {
                status = true;
            }
            return status;
        }

        /// <summary>
        /// Caches the full road write command, including its CRC, under its database key, not just
        /// the data frame.
        /// </summary>
        public void StoreSettingsRoad()
        {
            DBCache.SaveSettings(DBKey.ASI_SETTINGS_ROAD, GetRoadWriteRequest().CommandCRC);
        }
        public void StoreSettingsOffRoad()
        {
            DBCache.SaveSettings(DBKey.ASI_SETTINGS_OFFROAD, GetOffRoadWriteRequest().CommandCRC);
        }

        /// <summary>
        /// Road is stored before off-road, and both rebuild their frames from the current strings.
        /// </summary>
        public void StoreSettings()
        {
            StoreSettingsRoad();
            StoreSettingsOffRoad();
        }

    }
}
