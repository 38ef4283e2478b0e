/*
 * Picks the list template for each log line from its Type string, falling back to InfoTemplate.
 */
using SydeLio.Messages;
using Xamarin.Forms;

namespace SydeLio
{
    internal class LogLineTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LiveTemplate { get; set; }
        public DataTemplate OnceTemplate { get; set; }
        public DataTemplate InfoTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var type = InfoTemplate;
            // The direct cast throws if the list holds anything other than LogMessage items. Type
            // is matched case-sensitively, so any other value, including null, keeps InfoTemplate.
            var logMessage = (LogMessage)item;
            if (logMessage.Type == "LiveData")
            {
                type = LiveTemplate;
            }
            else if (logMessage.Type == "OnceData")
            {
                type = OnceTemplate;
            }
            else if (logMessage.Type == "InfoData")
            {
                type = InfoTemplate;
            }
            return type;
        }
    }
}
