/*
 * Request message that carries an event name and the raw reply bytes.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace SydeLio.Messages
{
    public class ByteArrayEventMessage : RequestMessage<string>
    {
        public string Event { get; }
        public byte[] ReadBytes { get; }

        public bool IsValidWrite
        {
            get
            {
                if (ReadBytes is null)
                    return false;

                // The save-to-flash event needs an 8-byte reply with 0x10 in byte 1. Every other
                // event needs a 4-byte reply that starts with 0. Null bytes are always invalid.
                if (Event == "ForwardAsiSaveToFlashWrite")
                    return ReadBytes.Length == 8 && ReadBytes[1] == 0x10;

                return ReadBytes.Length == 4 && ReadBytes[0] == 0;
            }
        }

        public ByteArrayEventMessage(string evt, byte[] bytes)
        {
            Event = evt;
            ReadBytes = bytes;
        }
    }
}
