/*
 * Wraps a torque live model in an object-typed Data property. The extractor constructor reads
 * TorqueLive once and passes it on.
 */
using SydeLio.MessageExtractors;
using SydeLio.Models;

namespace SydeLio.Messages
{
	public class BafangTorqueLiveMessage
	{
		public object Data { get; set; }

		public BafangTorqueLiveMessage(BafangMotorExtractor extractor)
            : this(extractor.TorqueLive)
        {
        }

        public BafangTorqueLiveMessage(BafangMotorTorqueLiveModel model)
        {
            Data = model;
        }
	}
}
