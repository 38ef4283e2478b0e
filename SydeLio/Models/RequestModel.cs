/*
 * Describes one outgoing command frame and how its reply is to be read. Setting Command
 * immediately builds CommandCRC from the IsForward and AddCrc values in effect at that moment, so
 * both flags must be set before Command. Clone relies on object-initializer order for the same
 * reason. Setting ResponseOk also sets ReceiveLength to the size of the expected reply. Result and
 * Extractor hold the reply and the object that reads it.
 */
using SydeLio.MessageExtractors;
using SydeLio.Utils;
using SydeLio.Utils.Extensions;
using SydeLio.Utils.FrameHelpers;
using System;

namespace SydeLio.Models
{
    public class RequestModel
    {
        private byte[] command;
        private byte[] _responseOk;
        public int ReceiveTimeout { get; set; } = MySettings.COMMUNICATION_SETTINGS_RECEIVE_TIMEOUT;
        public int ReceiveLength { get; set; }
        public bool AddCrc { get; set; } = true;
        public Func<byte[],  int> DynamicLength { get; set; } = null;
        public string MessageType { get; set; }
        public bool IsForward { get; set; }
        public byte[] Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
                // calculate here the CRC
                byte[] inFrame = command;
                // The pass-through wrapping is applied before the CRC, so the checksum covers the
                // wrapped frame and not the bare command.
                if (IsForward)
                {
                    inFrame = FrameHelper.GetPassThroughFrame(command);
                }
                if (AddCrc)
                {
                    CommandCRC = FrameHelper.GetFrameWithCRC16(inFrame);
                }
                else
                {
                    CommandCRC = inFrame;
                }
            }
        }
        public byte[] CommandCRC { get; private set; }

        public byte[] ResponseOk { get => _responseOk; 
            set {
                // A null value is ignored, which leaves the previous expected reply and
                // ReceiveLength unchanged.
                if (value != null)
                {
                    _responseOk = value;
                    ReceiveLength = _responseOk.Length;
                } 
            }
        }

        public RequestResult Result { get; set; }
        public BaseExtractor Extractor { get; set; }

        public override string ToString()
        {
            return string.Concat(MessageType, " | Cmd=", CommandCRC?.HexStr(), " | Res=", Result?.ReceiveBytes?.HexStr());
        }

        /// <summary>
        /// frameData is appended after the current Command, and the CRC is recomputed over the
        /// combined bytes. AddCrc is assigned before Command in the initializer, so its value
        /// applies. IsForward, ResponseOk and DynamicLength are not carried over, but ReceiveLength
        /// is copied directly.
        /// </summary>
        public RequestModel Clone(byte[] frameData = null)
        {
            byte[] command = Command;
            if (frameData != null) 
            {
                command = Extension.ConcatArrays(Command, frameData);
            }
            return new RequestModel() { AddCrc = AddCrc, Command = command, ReceiveLength = ReceiveLength, MessageType = MessageType, ReceiveTimeout= ReceiveTimeout, Extractor = Extractor };
        }
    }

}
