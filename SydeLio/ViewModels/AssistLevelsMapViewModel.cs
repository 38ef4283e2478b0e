/*
 * Edits road and off-road assist level maps and sends or stores them as byte frames. Each mode
 * holds current and speed strings for every level. ValidInputs requires every value to parse as a
 * byte no greater than 100, and getDataFrame packs all currents followed by all speeds.
 * ExecuteDisplayWriteSettings validates and then sends the road and off-road writes, while the
 * request properties and store methods reuse the same frame.
 */
using SydeLio.Models;
using SydeLio.Utils.Definitions;
using SydeLio.MessageExtractors;
using SydeLio.Utils;
using SydeLio.Utils.Frames;
using SydeLio.Utils.Requests;
using SydeLio.Utils.DBCaches;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;

namespace SydeLio.ViewModels
{
    class AssistLevelsMapViewModel : SimpleBaseViewModel
    {
        static string TAG = "AssistLevelsMapViewModel";
        public AssistLevelsMapViewModel(AssistLevelsMapModel dataRoad, AssistLevelsMapModel dataOffRoad) : this(new AssistLevelsMapModeViewModel(dataRoad), new AssistLevelsMapModeViewModel(dataOffRoad))
        {
            Road = new AssistLevelsMapModeViewModel(dataRoad);
            OffRoad = new AssistLevelsMapModeViewModel(dataOffRoad);
        }

        /// <summary>
        /// Extracts each map from raw bytes with AssistLevelsMapExtractor before building the
        /// modes.
        /// </summary>
        public AssistLevelsMapViewModel(byte[] road, byte[] offRoad) : this(new AssistLevelsMapExtractor(road).Extract, new AssistLevelsMapExtractor(offRoad).Extract)
        {
        }

        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// Invalid input shows an alert and sends nothing. Otherwise the road write goes out before
        /// the off-road write.
        /// </summary>
        public void ExecuteDisplayWriteSettings()
        {
            Log.Debug("ExecuteDisplayWriteSettings");
            Util.sendInfoLogMessage(TAG + "WriteOnce", "ExecuteDisplayWriteSettings");
            if (!ValidInputs)
            {
                UserDialogs.Instance.Alert(LocalizationResourceManager.Instance["PopupInvalidInputs"], LocalizationResourceManager.Instance["PopupErrorTitle"], LocalizationResourceManager.Instance["PopupOkAction"]);
                return;
            }

            Util.SendRequestOnce(Request.AssistLevelsMapRoadWrite, getDataFrame(Road));
            Util.SendRequestOnce(Request.AssistLevelsMapOffRoadWrite, getDataFrame(OffRoad));


        }


        /// <summary>
        /// Defaults from Defs, replaced by every constructor.
        /// </summary>
        AssistLevelsMapModeViewModel _road = Defs.AssistLevelsMapViewModelRoad;
        AssistLevelsMapModeViewModel _offRoad = Defs.AssistLevelsMapViewModelOffRoad;

        public AssistLevelsMapViewModel(AssistLevelsMapModeViewModel dataRoad, AssistLevelsMapModeViewModel dataOffRoad)
        {
            Road = dataRoad;
            OffRoad = dataOffRoad;
        }

        public AssistLevelsMapModeViewModel Road
        {
            get
            {
                return _road;
            }
            set => SetProperty(ref _road, value);
        }
        public AssistLevelsMapModeViewModel OffRoad
        {
            get
            {
                return _offRoad;
            }
            set => SetProperty(ref _offRoad, value);
        }




        /// <summary>
        /// Every level's current and speed must parse as a byte and be at most 100. Any
        /// out-of-range value or unparsable text, such as "" or "101.5", gives false, and an empty
        /// level list passes.
        /// </summary>
        public bool ValitdateMode(AssistLevelsMapModeViewModel data)
        {
            bool status = true;
            try
            {
                foreach (var item in data.Levels)
                {

                    byte.Parse(item.Current);
                    byte.Parse(item.Speed);

                    if ((byte.Parse(item.Current) > 100) ||
                        (byte.Parse(item.Speed) > 100))
                    {
                        status = false;
                    }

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

        /// <summary>
        /// Puts all currents in level order, then all speeds. Levels (50, 20), (60, 25), (70, 30)
        /// give 50, 60, 70, 20, 25, 30, so the length is twice the level count.
        /// </summary>
        public byte[] getDataFrame(AssistLevelsMapModeViewModel data)
        {

            var byteList = new List<byte>();

            //Current
            foreach (var item in data.Levels)
            {
                byteList.Add(byte.Parse(item.Current));
            }

            //Speed 
            foreach (var item in data.Levels)
            {
                byteList.Add(byte.Parse(item.Speed));
            }

            return byteList.ToArray();
        }


        /// <summary>
        /// Each read clones the template with a freshly built frame, so the request reflects the
        /// current strings and throws on invalid ones.
        /// </summary>
        public RequestModel RequestRoadWrite => Request.AssistLevelsMapRoadWrite.Clone(getDataFrame(Road));
        public RequestModel RequestOffRoadWrite => Request.AssistLevelsMapOffRoadWrite.Clone(getDataFrame(OffRoad));

        public RequestModel[] GetRequestModels()
        {
            return new RequestModel[] { RequestRoadWrite, RequestOffRoadWrite };
        }

        public void StoreSettingsRoad()
        {
            // Stores the bare data frame, whereas AsiSettingsViewModel stores the full command.
            DBCache.SaveSettings(Utils.Texts.DBKey.ASSIST_LEVELS_MAP_ROAD, getDataFrame(Road));
        }
        public void StoreSettingsOffRoad()
        {
            DBCache.SaveSettings(Utils.Texts.DBKey.ASSIST_LEVELS_MAP_OFFROAD, getDataFrame(OffRoad));
        }

        public void StoreSettings()
        {
            StoreSettingsRoad();
            StoreSettingsOffRoad();
        }
    }
}
