/*
 * Plain data shapes for a device activation exchange with a remote API. Activation carries the
 * request fields: os is read from the Xamarin.Forms runtime platform each time it is accessed, and
 * app_version is filled from BuildConfig when the object is created. The other three types hold
 * reply and status values.
 */
using Newtonsoft.Json;
using Xamarin.Forms;
using SydeLio.Utils;

namespace SydeLio.ModelsApi
{
    public class Activation
    {
        public string email { get; set; }
        public string shop_name { get; set; }
        public string order_id { get; set; }
        public string bike_name { get; set; }
        public string os => Device.RuntimePlatform;
        public string device_id { get; set; }
        public string device_name { get; set; }
        public string mac { get; set; }
        public ushort fw_version { get; set; }
        /// <summary>
        /// A public field rather than a property, so each instance starts with the build's version
        /// unless it is overwritten.
        /// </summary>
        public string app_version = BuildConfig.Version;
        public bool allow_tracking { get; set; }
    }
    
    public class ActivationResponse
    {
        public int id { get; set; }
        public string code { get; set; }
    }
    
    public class ActivationUpdateStatus
    {
        public int status { get; set; }
    }
    
    public class Confirmation
    {
        public string id { get; set; }
        public string status { get; set; }
    }
}
