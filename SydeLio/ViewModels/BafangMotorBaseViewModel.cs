/*
 * Base for Bafang motor settings: subclasses supply TAG, the frames and validation, and this class
 * stores and sends the write frame. SaveSettings keeps the frame both in MySettings under mode and
 * TAG and in the settings database, and GetRequestModel wraps it in a pass-through frame.
 */
using SydeLio.Utils.FrameHelpers;
using SydeLio.Models;
using SydeLio.Messages;
using SydeLio.Utils;

namespace SydeLio.ViewModels
{
    public abstract class BafangMotorBaseViewModel : SimpleBaseViewModel, IBafangMotorBaseViewModel
    {
        public abstract string TAG { get; }

        public abstract bool IsEditable { get; set; }


        public BafangMotorBaseViewModel()
        {
        }
        public abstract byte[] getWriteFrame();
        public abstract byte[] getDataFrame();

        public void SaveSettings(string modeText)
        {
            var writeFrame = getWriteFrame();
            // The database id joins "Bafang", the mode text and TAG, so mode "Road" with TAG "X"
            // gives "BafangRoadX".
            var toStore = new SettingsBytesDB() { Id = "Bafang" + modeText + TAG, Value = getWriteFrame() };
            MySettings.Default.BafangSettings[modeText][TAG] = writeFrame;
            App.DB_Settings.SaveSettingBytes(toStore);
        }
        public abstract bool ValidInputs();

        /// <summary>
        /// Expects a 3-byte reply, uses the shared settings receive timeout, and embeds TAG in the
        /// message type.
        /// </summary>
        public RequestModel GetRequestModel()
        {
            RequestModel requestModel = new RequestModel();
            requestModel.Command = FrameHelper.GetPassThroughFrame(new byte[][] { getWriteFrame() });
            requestModel.ReceiveLength = 3;
            requestModel.MessageType = $"Bafang{TAG}Write";
            requestModel.ReceiveTimeout = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT;
            return requestModel;
        }
    }
}
