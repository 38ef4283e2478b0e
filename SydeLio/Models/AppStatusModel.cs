/*
 * Builds the byte frame that sends one app status change. getFrameData packs a single field into a
 * data byte plus a matching update-flag byte, and getWriteFrame lays those bytes over the command
 * prefix from Request.AppStatusV04. The RequestModel property wraps that frame with the receive
 * length and timeout, rebuilding it from the current property values on every read.
 */
using SydeLio.Utils.Frames;
using SydeLio.Utils.Requests;
using System;

namespace SydeLio.Models
{
    public class AppStatusModel
    {
        public byte? RoadMode { get; set; }
        public byte? Torch { get; set; }
        public byte? AssistLevel { get; set; }
        public byte? AssistLevelType { get; set; }
        public byte? SpeedLimit { get; set; }
        public string MessageType { get; set; }

        /// <summary>
        /// Only the first non-null of RoadMode, AssistLevel and Torch, checked in that order, is
        /// encoded; if all three are null the result is three zero bytes.
        /// </summary>
        public byte[] getFrameData()
        {
            byte appStatusData = 0;
            byte appStatusDataUpdateBit = 0;
            if (RoadMode != null)  // can only update one the code, as there are no status requests
            {
                appStatusData = MaskByte(RoadMode.Value, Frame.AppStatusId04V01.RoadMode);
                appStatusDataUpdateBit = MaskByte(1, Frame.AppStatusId04V01.RoadModeUB);
            }
            else if (AssistLevel != null) // can only update one the code, as there are no status requests
            {
                appStatusData = MaskByte(AssistLevel.Value, Frame.AppStatusId04V01.AssistLevel);
                appStatusDataUpdateBit = MaskByte(1, Frame.AppStatusId04V01.AssistLevelUB);
            }
            else if (Torch != null) // can only update one the code, as there are no status requests
            {
                appStatusData = MaskByte(Torch.Value, Frame.AppStatusId04V01.Torch);
                appStatusDataUpdateBit = MaskByte(1, Frame.AppStatusId04V01.TorchUB);
            }

            // The trailing byte is always zero, so the result is always three bytes long.
            byte[] arraRequestFrameData = new byte[] { appStatusData, appStatusDataUpdateBit, 0 };
            return arraRequestFrameData;            
        }

        public byte[] getWriteFrame()
        {
            byte[] frameCommand = Request.AppStatusV04.Command;
            byte[] frameData = getFrameData();
            byte[] arrayWriteFrame = new byte[frameCommand.Length + frameData.Length];
            Array.Copy(frameCommand, 0, arrayWriteFrame, 0, frameCommand.Length);
            // The data goes in at offset 2, not after the whole command; with a two-byte command
            // the five-byte result is the command followed by the three data bytes.
            Array.Copy(frameData, 0, arrayWriteFrame, 2, frameData.Length);
            return arrayWriteFrame;
        }

        /// <summary>
        /// Keeps only the bits allowed by MaskNew, moves them left by Shift and truncates to a
        /// byte; for example value 5 with mask 0x07 and shift 4 gives 0x50.
        /// </summary>
        private byte MaskByte(byte value, FrameItem frameItem)
        {
            return (byte)((value & frameItem.MaskNew) << frameItem.Shift);
        }
                
        public RequestModel RequestModel
        {
            get
            {
                RequestModel requestInfo = new RequestModel
                {
                    Command = getWriteFrame(),
                    MessageType = this.MessageType,
                    ReceiveLength = Request.AppStatusV04.ReceiveLength,
                    ReceiveTimeout = Utils.MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT,
                };
                return requestInfo;
            }
        }
    }
}
