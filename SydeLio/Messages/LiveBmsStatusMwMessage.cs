/*
 * Carries a LiveBmsStatusMwModel. The extractor constructor passes the extractor's Extract result
 * to the model constructor.
 */
using SydeLio.MessageExtractors;
using SydeLio.Models;

namespace SydeLio.Messages
{
	public class LiveBmsStatusMwMessage
	{
		public LiveBmsStatusMwModel Data { get; set; }

		public LiveBmsStatusMwMessage(LiveBmsStatusMwExtractor extractor)
			: this(extractor.Extract)
		{
		}

		public LiveBmsStatusMwMessage(LiveBmsStatusMwModel model)
		{
			Data = model;
		}
	}
}
