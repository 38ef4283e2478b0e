/*
 * Wraps one received display-settings frame and exposes four views of it: settings and live
 * values, each for road and off-road. Each view is cut from Data using a slice defined in
 * Frame.LishuiDisplaySettings. It is then parsed by LishuiSettingsExtractor or
 * LishuiLiveExtractor. Every property read builds a new sub-extractor and reparses its slice, and
 * nothing is cached.
 */
using SydeLio.Utils.Extensions;
using SydeLio.Utils.Frames;
using SydeLio.Models;

namespace SydeLio.MessageExtractors
{
    public class LishuiDisplaySettingsExtractor : BaseExtractor
    {
        /// <summary>
        /// The base receives 2 as the offset at which Data starts in the frame.
        /// </summary>
        public LishuiDisplaySettingsExtractor(byte[] received) : base(received, 2)
        {
        }

        /// <summary>
        /// The sub-extractor gets a standalone slice, so its own offsets are relative to the slice
        /// start.
        /// </summary>
        public LishuiSettingsExtractor SettingsRoadExtractor { get => new LishuiSettingsExtractor(Data.GetSlice(Frame.LishuiDisplaySettings.SettingsRoad)); }
        public LishuiSettingsExtractor SettingsOffRoadExtractor { get => new LishuiSettingsExtractor(Data.GetSlice(Frame.LishuiDisplaySettings.SettingsOffRoad)); }

        public LishuiLiveExtractor LiveRoadExtractor { get => new LishuiLiveExtractor(Data.GetSlice(Frame.LishuiDisplaySettings.LiveRoad)); }
        public LishuiLiveExtractor LiveOffRoadExtractor { get => new LishuiLiveExtractor(Data.GetSlice(Frame.LishuiDisplaySettings.LiveOffRoad)); }


        public LishuiSettingsModel SettingsRoad => SettingsRoadExtractor.Extract;
        public LishuiSettingsModel SettingsOffRoad => SettingsOffRoadExtractor.Extract;

        public LishuiLiveModel LiveRoad => LiveRoadExtractor.Extract;
        public LishuiLiveModel LiveOffRoad => LiveOffRoadExtractor.Extract;
    }
}
