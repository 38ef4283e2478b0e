/*
 * Reads the display's MAC address and three version bytes from a frame whose data starts at byte 0
 * by default. When the static fakeValues flag is set, it returns a preset identity instead.
 */
using System;
using SydeLio.Models;
using SydeLio.Utils;
using SydeLio.Utils.Definitions;
using SydeLio.Utils.Frames;

namespace SydeLio.MessageExtractors
{
    public class DisplayIdentityExtractor : BaseExtractor
    {
        static bool fakeValues = false;
        public DisplayIdentityExtractor(byte[] received, int offset = 0) : base(received, offset)
        {

        }

        public DisplayIdentityModel Extract
        {
            get
            {
                if (fakeValues) return Defs.DisplayIdentityDefault;
                DisplayIdentityModel displayIdentity = null;
                // A frame too short for a byte field makes ExtractByte throw. The exception
                // message is logged and null is returned, so callers must handle null.
                try
                {
                    displayIdentity = new DisplayIdentityModel
                    {
                        MACAddress = ExtractBytes(Frame.DisplayIdentityId12V02.MACAddress),
                        VersionMid = ExtractByte(Frame.DisplayIdentityId12V02.VersionMid),
                        VersionMaj = ExtractByte(Frame.DisplayIdentityId12V02.VersionMaj),
                        Release = ExtractByte(Frame.DisplayIdentityId12V02.Release),
                    };
                }
                catch (Exception ex)
                {
                    Util.sendInfoLogMessage("DisplayIdentity extract fail: " + ex.Message);
                }

                return displayIdentity;
            }
        }

    }
}
