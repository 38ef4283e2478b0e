/*
 * Carries a LiveVehicleStatusModel. The extractor overload reads the extractor's Extract result
 * once and forwards it to the model constructor.
 */
using SydeLio.MessageExtractors;
using SydeLio.Models;

namespace SydeLio.Messages
{
    public class LiveVehicleStatusMessage
    {
        public LiveVehicleStatusModel Data { get; set; }

        public LiveVehicleStatusMessage(LiveVehicleStatusExtractor extractor)
            : this(extractor.Extract)
        {
        }

        public LiveVehicleStatusMessage(LiveVehicleStatusModel model)
        {
            Data = model;
        }
    }
}
