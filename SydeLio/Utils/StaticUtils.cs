/*
 * Converts between raw assist-level values and their positions in a level table picked by the
 * current motor protocol and assist-level count. It can also step a level up or down within that
 * table, clamped at both ends.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SydeLio.Utils.Definitions;
using SkiaSharp;
using Xamarin.Essentials;
using SydeLio.Utils.Extensions;

namespace SydeLio.Utils
{
    public static class StaticUtils
    {

        public static int GetAssistLevel(int assistLevel, int operation = 0)
        {
            if (assistLevel < 0)
            {
                return 0;
            }
            int[] m_localElementArray = GetLevelsArray();

            int ind = Array.IndexOf(m_localElementArray, assistLevel);

            // With no step, the position is returned rather than the level, and a value missing
            // from the table gives -1.
            if (operation == 0)
            {
                return ind;
            }
            // For example, with table {0,3,6,9}, level 6 and operation +1, index 2 becomes 3 and 9
            // is returned; operation -1 from index 0 clamps to 0.
            ind += operation;
            if (ind < 0)
                ind = 0;
            if (ind > m_localElementArray.Length - 1)
                ind = m_localElementArray.Length - 1;

            return m_localElementArray[ind];
        }


        /// <summary>
        /// Returns the level's position in the table, or -1 if it is absent.
        /// </summary>
        public static int GetDisplayedLevel(int assistLevel)
        {
            if (assistLevel < 0)
            {
                return 0;
            }
            List<int> levels = new List<int>(GetLevelsArray());
            int ind = levels.IndexOf(assistLevel);

            return ind;
        }



        public static int? GetAssistLevel(String assistLevelValue, int operation = 0)
        {
            int assistLevel = 0;

            try
            {
                // Null or non-numeric text yields null instead of a level.
                assistLevel = int.Parse(assistLevelValue);
            }
            catch (Exception)
            {
                return null;
            }

            return GetAssistLevel(assistLevel, operation);
        }



        public static int[] GetLevelsArray()
        {
            // A protocol missing from ProtocolLevelsMap falls back to LevelsJumpingMap, and the
            // result is then indexed by AssistLevels.
            return MySettings.ProtocolLevelsMap.GetValueOrDefault(MySettings.Default.MotorProtocol, MySettings.LevelsJumpingMap)[MySettings.Default.AssistLevels];
        }
    }
}
