/*
 * Exposes a motor's current and speed limits as editable strings, converted from the constructor's
 * bytes, and raises change notifications on every set.
 */
namespace SydeLio.ViewModels
{
    public class BafangAssistLimitViewModel:SimpleBaseViewModel
    {
        string currentLimit;
        string speedLimit;

        public BafangAssistLimitViewModel(byte current, byte speed)
        {
            CurrentLimit = current.ToString();
            SpeedLimit = speed.ToString();
        }

        public string CurrentLimit { get { return currentLimit; } set => SetProperty(ref currentLimit, value); }
        public string SpeedLimit { get { return speedLimit; } set => SetProperty(ref speedLimit, value); }
    }
}
