
/*
 * Pairs a display name with the RequestModel that a picker choice stands for.
 */
namespace SydeLio.Models
{
    public class PickerLogFrame
    {
        public string Name { get; set; }
        public RequestModel Request { get; set; }
        public PickerLogFrame(string name, RequestModel request)
        {
            Name = name;
            Request = request;
        }
    }
}
