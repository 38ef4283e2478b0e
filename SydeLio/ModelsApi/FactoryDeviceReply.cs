/*
 * Two free-text strings, a property name and additional information, both null by default.
 */
namespace SydeLio.ModelsApi
{
    public class FactoryDeviceReply
    {
        public string PropertyWithBadValue { get; set; }
        public string AdditionalInformation { get; set; }
    }
}
