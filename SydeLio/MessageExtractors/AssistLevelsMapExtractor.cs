/*
 * Reads ten assist levels. A frame of exactly 20 bytes is taken as bare data, with 0 for both base
 * arguments. Any other frame uses 2 for both.
 */
using SydeLio.Models;
using SydeLio.Utils.Frames;

using static SydeLio.Utils.Extensions.Extension;

namespace SydeLio.MessageExtractors
{
    public class AssistLevelsMapExtractor : BaseExtractor
    {
        private const int ASSISTS_NR = 10;

        private static bool IsDataFrame(byte[] received)
            => (received is not null && received.Length == (ASSISTS_NR * 2));

        public AssistLevelsMapExtractor(byte[] received)
            : base((IsDataFrame(received) ? 0 : 2), received, (IsDataFrame(received) ? 0 : 2))
        {
        }

        public AssistLevelsMapModel Extract
        {
            get
            {
                var alvlm = new AssistLevelsMapModel();
                for (int i = 0; i < ASSISTS_NR; i++)
                {
                    // Level i pairs byte i with byte i + 10: for example, level 3 uses bytes 3 and
                    // 13.
                    var alvl = new AssistLevelModel(this.ExtractByte(i), this.ExtractByte(i + ASSISTS_NR));

                    alvlm.Levels.Add(alvl);
                }

                return alvlm;
            }
        }
    }
}
