/*
 * Builds the app-side view of display settings from a DisplaySettingsFrameModel. It keeps the
 * protocol, mode labels, assist levels type and the three battery definitions, and exposes the
 * battery selected by BatteryUsedIndex.
 */
using SydeLio.Utils;
using System.Collections.Generic;

namespace SydeLio.Models
{
    public class DisplaySettingsModel
    {
        public int BatteryUsedIndex { get; set; }

        public byte ModeLabels { get; set; }

        public int AssistLevelsType { get; set; }

        public byte ProtocolCode { get; set; }

        public Dictionary<int, BatteryModel> Batteries { get; set; }

        /// <summary>
        /// This item is not populated by the display settings message - it's contained within persistent settings received earlier
        /// </summary>
        public DisplayIdentityModel DisplayIdentity { get; set; }

        public DisplaySettingsModel(DisplaySettingsFrameModel frameModel)
        {
            // Keys 0, 1 and 2 hold frame batteries 1, 2 and 3.
            Batteries = new Dictionary<int, BatteryModel>()
            {
                [0] = new BatteryModel(frameModel.LowLevelBattery1, frameModel.HighLevelBattery1, frameModel.CapacityBattery1),
                [1] = new BatteryModel(frameModel.LowLevelBattery2, frameModel.HighLevelBattery2, frameModel.CapacityBattery2),
                [2] = new BatteryModel(frameModel.LowLevelBattery3, frameModel.HighLevelBattery3, frameModel.CapacityBattery3)
            };
            ProtocolCode = frameModel.ProtocolType;
            ModeLabels = frameModel.ModeLabels;

            BatteryUsedIndex = frameModel.BatteryUsed; 
            AssistLevelsType = frameModel.AssistLevels; 
        }

        public BatteryModel BatteryUsed
        {
            get
            {
                // Indexes the dictionary directly, so a BatteryUsedIndex other than 0, 1 or 2
                // throws KeyNotFoundException.
                return Batteries[BatteryUsedIndex];
            }
        }

        public void SetRemainingCapacity(int capacityPercent)
        {
            // Writes into the selected BatteryModel object, so the value stays with that battery
            // if BatteryUsedIndex changes later.
            BatteryUsed.CapacityPercent = capacityPercent;
        } 
    }
}
