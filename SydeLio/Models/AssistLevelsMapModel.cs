using System.Collections.Generic;

namespace SydeLio.Models
{
    public class AssistLevelsMapModel
    {
        public List<AssistLevelModel> Levels { get; set; } = new List<AssistLevelModel>();
    }

    /// <summary>
    /// One assist level: current and speed limits in percent.
    /// </summary>
    public class AssistLevelModel
    {
        public byte Current { get; set; }
        public byte Speed { get; set; }

        public AssistLevelModel(byte current, byte speed)
        {
            Current = current;
            Speed = speed;
        }
    }
}
